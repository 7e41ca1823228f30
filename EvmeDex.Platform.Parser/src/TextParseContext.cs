using System;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// The TextParseContext class implements the ParseContext interface for current
	/// location data apparent in text. It specifically implements field counting.
	/// </summary>
	public class TextParseContext : ParseContext
	{
		/// <summary>
		/// Fields are counted only while this is true; SuspendFieldCounting clears it and
		/// ResumeFieldCounting sets it again.
		/// </summary>
		private bool _countingFields;
		/// <summary>
		/// One running field count per open repeat level, indexed by _repeatLevel. The array starts
		/// with four entries and PushRepeat grows it when repeats nest deeper.
		/// </summary>
		private int[] _repeatOffsets = new int[4];
		private int _fieldNumber;
		/// <summary>
		/// -1 means no open repeat, so fields are added straight to _fieldNumber.
		/// </summary>
		private int _repeatLevel;
		private bool _inScript;
		/// <summary>
		/// Created on the first OnBeginScript and reset, not replaced, on later ones; it is null
		/// until a script has begun.
		/// </summary>
		private ScriptParseContext _scriptParseContext;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="itemFilePath">path to file being parsed</param>
        /// <param name="cmpFilePath">path to component file being parsed</param>
		public TextParseContext(string itemFilePath, string cmpFilePath, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose) : base(itemFilePath, cmpFilePath, parsePurpose)
		{
			// In order to support current position information for text, we will
			// do some field counting as we parse.
			_scriptParseContext = null;
			// Starts with counting on, field zero, no open repeat and outside any script.
			ResetTextParseContext();
		}

		/// <summary>
		/// Copy-constructor
		/// </summary>
		/// <param name="textParseContext"></param>
		public TextParseContext(TextParseContext textParseContext, string newItemFilePath = null) :
			base(textParseContext, newItemFilePath)
		{
			// Make a copy of all our state
			_countingFields = textParseContext._countingFields;
			_fieldNumber = textParseContext._fieldNumber;
			FieldText = textParseContext.FieldText;
			_repeatLevel = textParseContext._repeatLevel;
			// Only levels 0 through _repeatLevel hold live counts, so deeper slots are left at
			// zero.
			_repeatOffsets = new int[textParseContext._repeatOffsets.Length];
			for (int i = 0; i <= _repeatLevel; i++)
				_repeatOffsets[i] = textParseContext._repeatOffsets[i];
			_inScript = textParseContext._inScript;
			// The nested script context is deep-copied too, so the copy and the original track
			// script positions independently.
			if (textParseContext._scriptParseContext == null)
				_scriptParseContext = null;
			else
				_scriptParseContext = new ScriptParseContext(textParseContext._scriptParseContext, newItemFilePath);
		}

		/// <summary>
		/// Returns the type of parse context
		/// </summary>
		public override ParseContextType ContextType { get { return ParseContextType.Text; } }

		/// <summary>
		/// This method is used to get a D.E.E.P. copy of this ParseContext instance
		/// </summary>
		/// <returns></returns>
		public override ParseContext DeepCopy(string newItemFilePath = null)
		{
			return new TextParseContext(this, newItemFilePath);
		}

		/// <summary>
		/// Returns a description of the parse location, used for debugging purposes.
		/// </summary>
		/// <returns>An empty string</returns>
		public override string GetDescription()
		{
			return String.Empty;
		}

		/// <summary>
		/// Implemented GetFieldLocationText virtual function in ParseContext
		/// </summary>
		/// <returns>A description of the parse location</returns>
		public override string GetFieldLocationText()
		{
			// Only the first two numbers of the context string are read: the text field number
			// and, when inside a script, the first script number after it.
			int[] contextArray = new int[2];

			GetTextContextArray(contextArray, 2);

			int fieldNumber = contextArray[0];
			int fieldPosition = contextArray[1];

			// Zero for both means no field has been counted yet, so no location is reported.
			if (fieldNumber == 0 && fieldPosition == 0)
				return string.Empty;
			else
				return String.Format("Field {0}, Position {1}", fieldNumber, fieldPosition);
		}

		/// <summary>
		/// Implemented SetScanPosition virtual function in ParseContext.
		/// </summary>
		/// <param name="scanPosition">The new scan position</param>
		public override void SetScanPosition(int scanPosition)
		{
			// Scan positions only matter inside a script, and only while this context is counting
			// fields.
			if (InScript() && _countingFields)
				_scriptParseContext.SetScanPosition(scanPosition);
		}

		/// <summary>
		/// Implemented SetLastCompScanPosition virtual function in ParseContext
		/// </summary>
		/// <param name="scanPosition">new component scan position</param>
		public override void SetLastCompScanPosition(int scanPosition)
		{
			if (InScript() && _countingFields)
				_scriptParseContext.SetLastCompScanPosition(scanPosition);
		}

		/// <summary>
		/// Implemented GetLastCompScanPosition virtual function in ParseContext
		/// </summary>
		/// <returns>last used component scan position</returns>
		public override int GetLastCompScanPosition()
		{
			// Inside a script, the nested script context owns the last component scan position.
			if (InScript())
				return _scriptParseContext.GetLastCompScanPosition();
			else
				return base.GetLastCompScanPosition();
		}

		/// <summary>
		/// Implemented OnBeginText virtual function in ParseContext.
		/// </summary>
		public override void OnBeginText()
		{
			if (InScript())
				_scriptParseContext.OnBeginText();
		}

		/// <summary>
		/// Implemented OnEndText virtual function in ParseContext.
		/// </summary>
		public override void OnEndText()
		{
			if (InScript())
				_scriptParseContext.OnEndText();
		}

		/// <summary>
		/// Implemented OnBeginScript virtual function in ParseContext.
		/// </summary>
		public override void OnBeginScript()
		{
			// Track text field information
			if (InScript())
			{
				// A script begin seen inside a script only matters when the script has reopened
				// text; otherwise it is ignored.
				if (_scriptParseContext.InText())
					_scriptParseContext.OnBeginScript();
			}
			else
			{
				// Reusing the existing script context keeps one instance for the life of this text
				// context.
				if (_scriptParseContext != null)
					_scriptParseContext.ResetScriptParseContext();
				else
					_scriptParseContext = new ScriptParseContext(ItemFilePath, CmpFilePath, GetParsePurposeType());

				if (_countingFields)
				{
					// A new script counts as one field, added to the innermost open repeat or,
					// outside any repeat, to the main count.
					if (_repeatLevel >= 0)
						_repeatOffsets[_repeatLevel]++;
					else
						_fieldNumber++;
				}
				_inScript = true;
			}
		}

		/// <summary>
		/// Implemented OnEndScript virtual function in ParseContext.
		/// </summary>
		public override void OnEndScript()
		{
			// When the script has reopened text, this end belongs to that nested text, not to our
			// own script.
			if (InScript() && _scriptParseContext.InText())
				_scriptParseContext.OnEndScript();
			else
				_inScript = false;
		}

		/// <summary>
		/// Implemented IsFieldCountingEnabled virtual function in ParseContext
		/// </summary>
		/// <returns>true if field counting enabled; false otherwise</returns>
		public override bool IsFieldCountingEnabled()
		{
			if (InScript() && _scriptParseContext.InText())
				return _scriptParseContext.IsFieldCountingEnabled();
			else
				return _countingFields;
		}

		/// <summary>
		/// Implemented SuspendFieldCounting virtual function in ParseContext.
		/// </summary>
		public override void SuspendFieldCounting()
		{
			if (InScript() && _scriptParseContext.InText())
				_scriptParseContext.SuspendFieldCounting();
			else
			{
				// Still flagged as in a script means OnBeginScript just ran. If counting was on
				// then, the field it counted is taken back here.
				if (InScript())
				{
					// We are at a script begin.  We didn't count the field in OnBeginScript() because
					// we weren't counting fields.  But now we see a request to suspend field counting
					// preceded by a begin script.  So we must undo the count, because we aren't starting
					// a script field after all.
					if (_repeatLevel >= 0)
						_repeatOffsets[_repeatLevel]--;
					else
						_fieldNumber--;
				}
				_countingFields = false;
			}
		}

		/// <summary>
		/// Implemented ResumeFieldCounting virtual function in ParseContext.
		/// </summary>
		public override void ResumeFieldCounting()
		{
			if (InScript() && _scriptParseContext.InText())
				_scriptParseContext.ResumeFieldCounting();
			else
				_countingFields = true;
		}

		/// <summary>
		/// Implemented PushRepeat virtual function in ParseContext.
		/// </summary>
		public override void PushRepeat()
		{
			// Inside a script's text, repeats are tracked by the nested context instead of this
			// one.
			if (InScript() && _scriptParseContext.InText())
				_scriptParseContext.PushRepeat();
			else if (_countingFields)
			{
				if (_repeatLevel + 1 >= _repeatOffsets.Length)
					Array.Resize(ref _repeatOffsets, _repeatOffsets.Length * 2);
				_repeatOffsets[++_repeatLevel] = 0;
			}
		}

		/// <summary>
		/// Implemented PopRepeat virtual function in ParseContext.
		/// </summary>
		public override void PopRepeat()
		{
			if (InScript() && _scriptParseContext.InText())
				_scriptParseContext.PopRepeat();
			else if (_countingFields)
			{
				// Closing a repeat folds its count into the enclosing level, or into _fieldNumber
				// at the outermost level. For example, with _fieldNumber 2 and offsets [3, 4], two
				// pops give 2 + 3 + 4 = 9.
				if (_repeatLevel == 0)
					_fieldNumber += _repeatOffsets[0];
				else
					_repeatOffsets[_repeatLevel - 1] += _repeatOffsets[_repeatLevel];
				_repeatLevel--;
			}
		}

		/// <summary>
		/// Implemented ResetTopRepeat virtual function in ParseContext.
		/// </summary>
		public override void ResetTopRepeat()
		{
			if (InScript() && _scriptParseContext.InText())
				_scriptParseContext.ResetTopRepeat();
			else if (_countingFields)
				_repeatOffsets[_repeatLevel] = 0;
		}

		/// <summary>
		/// Returns true if object is inside expression area
		/// </summary>
		/// <returns>true if object is inside expression area</returns>
		public bool InScript()
		{
			return _inScript;
		}

		/// <summary>
		/// Used internally to restore default FieldCounting values.
		/// </summary>
		public void ResetTextParseContext()
		{
			_countingFields = true;
			_fieldNumber = 0;
			// -1 marks that no repeat is open.
			_repeatLevel = -1;
			_inScript = false;
		}

		/// <summary>
		/// TextContextArray comes from GetTextContextArray. It consists of a single
		/// field number, followed by a back and forth conversational conjugated dialog
		/// between all script Begins ("|") and text field Begins (":"). For example:
		/// "2|5:43:22|5:43:0". Script Begins nest, resulting in a span in the TextContext
		/// string.
		/// </summary>
		/// <returns>the TextContext string</returns>
		public string GetTextContextString()
		{
			// The current field number is the main count plus every open repeat's count. For
			// example, _fieldNumber 2 with offsets [1, 2] gives 5.
			int text = _fieldNumber;
			for (int i = 0; i <= _repeatLevel; i++)
				text += _repeatOffsets[i];
			string textContext = text.ToString();
			if (InScript())
				textContext += "|" + _scriptParseContext.GetScriptContextString();

			return textContext;
		}

		/// <summary>
		/// Fills up to contextArraySize elements of contextArray with ints
		/// parsed from the TextContext string. Returns the number of elements
		/// actually placed in the array.
		/// </summary>
		/// <param name="contextArray">an array of ints</param>
		/// <param name="contextArraySize">the maximum number of elements of the array to fill</param>
		/// <returns>the actual number of elements placed in the array</returns>
		public int GetTextContextArray(int[] contextArray, int contextArraySize)
		{
			return GetContextArray(GetTextContextString(), contextArray, contextArraySize);
		}

		/// <summary>
		/// Sets _fieldNumber.
		/// </summary>
		/// <param name="fieldNumber">field number</param>
		public void SetFieldNumber(int fieldNumber)
		{
			_fieldNumber = fieldNumber;
		}

		public string FieldText
		{
			get;
			internal set;
		}

		/// <summary>
		/// Compares element by element; the same reference or both null count as equal.
		/// </summary>
		private static bool Equals(int[] a, int[] b)
		{
			if (a == b) return true;
			if (a == null || b == null || a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; ++i)
			{
				if (a[i] != b[i]) return false;
			}
			return true;
		}

		public override bool Equals(ParseContext other)
		{
			if (!base.Equals(other)) return false;
			TextParseContext that = (TextParseContext)other;
			// _scriptParseContext is compared by reference, so two copies that each hold their own
			// script context compare unequal.
			return this._countingFields == that._countingFields && this._fieldNumber == that._fieldNumber && this.FieldText == that.FieldText && this._repeatLevel == that._repeatLevel && Equals(this._repeatOffsets, that._repeatOffsets) && this._inScript == that._inScript && this._scriptParseContext == that._scriptParseContext;
		}
	} // class TextParseContext
}
