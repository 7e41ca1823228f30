using System;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// A reference to another template (insert, assemble, clause, image) found while scanning a template.
	/// Two entries are equal when their type and reference text agree, wherever the reference was found.
	/// </summary>
	public class TmplRefListEntry : IEquatable<TmplRefListEntry>
	{
		public enum TmplRefType
		{
			refNoInsert,
			refTemplateInsert,
			refImageInsert,
			refClauseInsert,
			refClauseLibraryInsert,
			refVariableTemplateInsert,
			refVariableImageInsert,
			refVariableMissing,
			refAssemble
		}

		public enum TmplRefLocation
		{
			refInTemplate,
			refInComputedVariable
		}

		public TmplRefListEntry(TmplRefType refType, string refText, TmplRefLocation refLocation, string extraInfo)
		{
			RefType = refType;
			RefText = refText ?? string.Empty;
			RefLocation = refLocation;
			ExtraInfo = extraInfo;
		}

		public TmplRefType RefType { get; }
		public string RefText { get; }
		public TmplRefLocation RefLocation { get; }
		public string ExtraInfo { get; }

		public bool Equals(TmplRefListEntry other)
			=> other != null && RefType == other.RefType && string.Equals(RefText, other.RefText, StringComparison.OrdinalIgnoreCase);

		public override bool Equals(object obj) => Equals(obj as TmplRefListEntry);

		public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(RefText) ^ (int)RefType;

		public override string ToString() => $"{RefType} {RefText}";
	}
}
