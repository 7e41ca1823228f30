using System;
using System.Diagnostics;

using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// A variable a template depends on: its name and answer type, as listed in the template manifest.
	/// </summary>
	[DebuggerDisplay("{Name}, {Type}")]
	public sealed class VariableDependency : IEquatable<VariableDependency>
	{
		public VariableDependency(string name, ValType type)
		{
			Name = name;
			Type = type;
		}

		public VariableDependency(string name, IVarCollection.AnswerTypeID answerTypeID)
			: this(name, AnswerTypeIDToValType(answerTypeID))
		{
		}

		public string Name { get; }
		public ValType Type { get; }

		public bool Equals(VariableDependency other) => other != null && Type == other.Type && string.Equals(Name, other.Name, StringComparison.Ordinal);

		public override bool Equals(object obj) => Equals(obj as VariableDependency);

		public override int GetHashCode() => ((Name ?? string.Empty).GetHashCode() * 397) ^ Type.GetHashCode();

		public override string ToString() => $"{Name}:{Type}";

		// The reverse of TranslationParser.ValTypeToAnswerTypeID.
		private static ValType AnswerTypeIDToValType(IVarCollection.AnswerTypeID answerTypeID)
		{
			switch (answerTypeID)
			{
				case IVarCollection.AnswerTypeID.TEXT_TYPE: return ValType.Text;
				case IVarCollection.AnswerTypeID.NUMBER_TYPE: return ValType.Number;
				case IVarCollection.AnswerTypeID.DATE_TYPE: return ValType.Date;
				case IVarCollection.AnswerTypeID.IMAGE_TYPE: return ValType.Image;
				case IVarCollection.AnswerTypeID.TRUE_FALSE_TYPE: return ValType.TrueFalse;
				case IVarCollection.AnswerTypeID.MULTCHOICE_TYPE: return ValType.MultipleChoice;
				case IVarCollection.AnswerTypeID.RECORD_TYPE: return ValType.Record;
				case IVarCollection.AnswerTypeID.TEXT_LIST_TYPE: return ValType.TextList;
				case IVarCollection.AnswerTypeID.NUMBER_LIST_TYPE: return ValType.NumberList;
				case IVarCollection.AnswerTypeID.DATE_LIST_TYPE: return ValType.DateList;
				case IVarCollection.AnswerTypeID.TRUE_FALSE_LIST_TYPE: return ValType.TrueFalseList;
				case IVarCollection.AnswerTypeID.RECORD_LIST_TYPE: return ValType.RecordList;
				default: return ValType.None;
			}
		}
	}
}
