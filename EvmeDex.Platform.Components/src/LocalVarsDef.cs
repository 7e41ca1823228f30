using System;
using System.Collections.Generic;

using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// An undoable collection of LocalVarDef items; when owned by a Variable, any change also
	/// clears that variable's local map.
	/// </summary>
	public class LocalVarsDef : UndoableCollection<LocalVarDef>
	{
		/// <summary>
		/// Shared read-only instance; never add to it, since every holder sees the same object.
		/// </summary>
		public static readonly LocalVarsDef Empty = new LocalVarsDef(true);

		public LocalVarsDef() { }
		public LocalVarsDef(bool readOnly) : base(readOnly) { }
		public LocalVarsDef(IEnumerable<LocalVarDef> vars) : base(vars) { }
		public LocalVarsDef(List<LocalVarDef> vars) : base(vars) { }
		public LocalVarsDef(LocalVarsDef other, bool readOnly = false) : base(other, readOnly) { }

		public LocalVarsDef DeepCopy(bool readOnly = false)
		{
			return new LocalVarsDef(this, readOnly);
		}

		public override IUndoable DeepCopyIUndoable(bool readOnly = false)
		{
			return DeepCopy(readOnly);
		}

		/// <summary>
		/// A read-only instance is returned as is; otherwise one read-only deep copy is made and
		/// cached in _snapshot, so repeated calls return the same copy until the base class clears
		/// it.
		/// </summary>
		public LocalVarsDef Snapshot()
		{
			if (_isReadOnly) return this;

			if (_snapshot == null) _snapshot = DeepCopy(true);

			return _snapshot as LocalVarsDef;
		}

		#region accessors
		public int NumVars()
		{
			return this.Count;
		}

		public LocalVarDef GetVar(int i)
		{
			return this[i];
		}

		/// <summary>
		/// The owner's local map is cleared before the event goes up the chain, so handlers further
		/// up never see a stale map.
		/// </summary>
		public override void Invalidate(object obj, bool isPropChange)
		{
			// Owner may be something other than a Variable; then only the base invalidation runs.
			Variable vr = this.Owner as Variable;
			if (vr != null) vr.InvalidateLocalMap();

			base.Invalidate(obj, isPropChange);
		}
		#endregion
	}

	/// Holds information that is used when a Field component
	/// is executed during a merge.
	public class MergeFormat
	{
		/// Construct a new MergeFormat object
		/// <param name="fieldWidth">The number of spaces to which answer
		/// text should be formatted during a Doc Spec merge</param>
		/// <param name="fillChar">If answer text is shorter than the
		/// required field width, this is the character that will be used
		/// to pad the the answer text</param>
		/// <param name="alignment">Describes how the answer text should
		/// be aligned within the allotted field width</param>
		/// <param name="unansText">This text is substituted for the answer
		/// text in the case where an interview is executed without an
		/// answer to the specified variable</param>
		/// <param name="fontName">If EvmeDex generates RTF as output, this
		/// name specifies the font to use for the output</param>
		/// <param name="format">Data about the formatting to use for the
		/// specified interview question type</param>
		public MergeFormat(int fieldWidth, char fillChar,
			MergeAlignment alignment, string unansText,
			string fontName, string[] format)
		{
			_fieldWidth = fieldWidth;
			_fillChar = fillChar;
			_alignment = alignment;
			_unansText = unansText;
			_fontName = fontName;
			_format = format;
		}

		/// MergeFormat copy constructor
		/// <param name="other">MergeFormat instance to be copied</param>
		public MergeFormat(MergeFormat other)
		{
			// A null source throws instead of leaving a half-built format.
			if (other == null)
				throw new ArgumentNullException("other");
			else
			{
				//copy all instance members from the other
				_fieldWidth = other._fieldWidth;
				_fillChar = other._fillChar;
				_alignment = other._alignment;
				_unansText = other._unansText;
				_fontName = other._fontName;
				// The format array is cloned so that changes to one copy's entries never show in
				// the other; a null array stays null.
				if (other._format != null)
					_format = (string[])other._format.Clone();
			}
		}

		#region instance members
		private int _fieldWidth;
		/// <summary>
		/// Gets the character field width to be used when rendering the field in
		/// most ASCII types of output file.
		/// </summary>
		public int FieldWidth => _fieldWidth;

		private char _fillChar;
		/// <summary>
		/// Gets the character used to pad the resultant field to end of the field width.
		/// </summary>
		public char FillChar => _fillChar;

		private MergeAlignment _alignment;
		/// <summary>
		/// Gets the <c>MergeAlignment</c> to use when the rendered field is smaller than the field width.
		/// </summary>
		public MergeAlignment Alignment => _alignment;

		private string _unansText;
		/// <summary>
		/// Gets the text to use in place of the field if the associated variable is unanswered.
		/// </summary>
		public string UnansText => _unansText;

		private string _fontName;
		/// <summary>
		/// Gets the name of the font to use when rendering the field in an RTF output file.
		/// </summary>
		public string FontName => _fontName;

		private string[] _format;
		/// <summary>
		/// Gets the string array with type information to use when rendering the field in an output file.
		/// </summary>
		public string[] Format => _format;
		#endregion
	}
}
