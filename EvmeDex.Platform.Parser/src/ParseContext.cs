using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using System;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// An argument passed into the various Parse functions to convey ParseItem and Parser position info.
	/// </summary>
	public abstract class ParseContext : System.IEquatable<ParseContext>
	{
		/// <summary>
		/// The full path to the item (Text template, clause, calc library, list library, or graphic template) that is to be parsed.
		/// </summary>
		protected readonly string _itemFilePath;

		/// <summary>
		/// The full path to the primary component file for the item (if the item contains a %%LIBFILE directive, this is the library to which we want to link)
		/// </summary>
		protected readonly string _cmpFilePath;

		/// <summary>
		/// The purpose for which the parsing is being performed.
		/// </summary>
		protected readonly ParsePurposeType _parsePurpose;

		/// <summary>
		/// The default language code and information.
		/// During component file parsing, we track settings in a field called "curLang." We keep track of the last
		/// non-explicitly-bracketed language we encountered in "dfltLang." After the component file has been parsed,
		/// the "dfltLang" setting is restored to "curLang" in case they don't match (if the last language encountered was explicitly bracketed).
		/// </summary>
		protected LangDesc _dfltLang;

		/// <summary>
		/// The current language code and information.
		/// </summary>
		protected LangDesc _curLang;

		/// <summary>
		/// Create a ParseContext instance from a String.
		/// </summary>
		/// <param name="itemFile">The full path to an item (template, link or file library).</param>
		/// <param name="cmpFile">The full path to a component file.</param>
		/// <param name="parsePurpose">The reason the parse is being done.</param>
		public ParseContext(string itemFilePath, string cmpFilePath, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			// The language descriptors keep their default values here. Callers set them through
			// SetDfltLang and SetCurLang before reading GetDfltLang or GetCurLang.
			_itemFilePath = itemFilePath;
			_cmpFilePath = cmpFilePath;
			_parsePurpose = parsePurpose;
			// Leave _dfltLang and _curLang unset/unknown, because we can't use our properties below yet
		}

		/// <summary>
		/// Create a clone of the specified parseContext with its item file path possibly replaced by an alternate item file path.
		/// </summary>
		/// <remarks>
		/// If newItemFilePath is null, the new clone will have the same item file path.
		/// If newItemFilePath is an absolute path, it will replace the original item file path.
		/// If newItemFilePath is a relative path and the original item file path had no path specified, the new clone will have newItemFilePath as its item file path.
		/// In any other case of newItemFilePath being relative, the original item file path will be tacked on to the end of newItemFilePath in the new clone.
		/// </remarks>
		/// <param name="parseContext">The original parse context.</param>
		/// <param name="newItemFilePath">The item file path to use as a basis for determining the item file path in the new clone.</param>
		public ParseContext(ParseContext parseContext, string newItemFilePath = null)
		{
			// A null newItemFilePath keeps the source's item path; any other value is stored
			// exactly as passed. Only the two paths and the purpose are copied, so the clone
			// starts with default language descriptors and the caller must set them again if they
			// matter.
			_itemFilePath = newItemFilePath ?? parseContext._itemFilePath;
			_cmpFilePath = parseContext._cmpFilePath;
			_parsePurpose = parseContext._parsePurpose;
			// Leave _dfltLang and _curLang unset/unknown, because we can't use our properties below yet
		}

		/// <summary>
		/// The full path to an item (template, link or file library).
		/// </summary>
		public string ItemFilePath
		{
			get
			{
				return _itemFilePath;
			}
		}

		/// <summary>
		/// The full path to a component file.
		/// </summary>
		public string CmpFilePath
		{
			get
			{
				return _cmpFilePath;
			}
		}

		/// <summary>
		/// The reason the parse is being done.
		/// </summary>
		public ParsePurposeType GetParsePurposeType()
		{
			return _parsePurpose;
		}

		/// <summary>
		/// Get the default language code and information.
		/// </summary>
		public LangDesc GetDfltLang()
		{
			return _dfltLang;
		}

		/// <summary>
		/// Set the default language code and information.
		/// </summary>
		public void SetDfltLang(LangDesc langDesc)
		{
			this._dfltLang = langDesc;
		}

		/// <summary>
		/// Set the default language code and information.
		/// </summary>
		public void SetDfltLang(LanguageCode languageCode, LangInfo langInfo = null, char chCustomThousandsSeparator = '\0', char chCustomDecimalSeparator = '\0')
		{
			// Every field is overwritten, so omitted arguments reset the language info to null and
			// both custom separators to '\0' rather than keeping earlier values. The fields are
			// assigned on the existing _dfltLang value instead of replacing it.
			_dfltLang._languageCode = languageCode;
			_dfltLang._langInfo = langInfo;
			_dfltLang._chCustomThousandsSeparator = chCustomThousandsSeparator;
			_dfltLang._chCustomDecimalSeparator = chCustomDecimalSeparator;
		}

		/// <summary>
		/// Get the current language code and information.
		/// </summary>
		public LangDesc GetCurLang()
		{
			return _curLang;
		}

		/// <summary>
		/// Set the current language code and information.
		/// </summary>
		public void SetCurLang(LangDesc langDesc)
		{
			this._curLang = langDesc;
		}

		/// <summary>
		/// Set the current language code and information.
		/// </summary>
		public void SetCurLang(LanguageCode languageCode, LangInfo langInfo = null, char chCustomThousandsSeparator = '\0', char chCustomDecimalSeparator = '\0')
		{
			// Same rule as SetDfltLang: each call overwrites all four fields, so separators that
			// are not passed fall back to '\0'.
			_curLang._languageCode = languageCode;
			_curLang._langInfo = langInfo;
			_curLang._chCustomThousandsSeparator = chCustomThousandsSeparator;
			_curLang._chCustomDecimalSeparator = chCustomDecimalSeparator;
		}

		/// <summary>
		/// Implement this method to produce a human-readable description of the parse context.
		/// </summary>
		public virtual string GetDescription()
		{
			// The base text is empty, as it is for GetLocationText and GetFieldLocationText, until
			// a subclass overrides them.
			return string.Empty;
		}

		/// <summary>
		/// Get the location text of a component.
		/// [context] refers to where the parsing is occurring (i.e. "In [item] (line 150)").
		/// [dataBase] refers to where the parsing is occurring with respect to a data base
		///   (i.e. "In [item] (the data base in <database file path>, line 150)").
		/// [item] refers the where item referenced in the command is (i.e. "In [database]
		///   (<database file path>), line 150").
		/// </summary>
		/// <param name="includeLocs">Types of locations to include.</param>
		/// <param name="multiLine">True if the location should span multiple lines.</param>
		/// <returns>Location text.</returns>
		public virtual string GetLocationText(ParseLocationType includeLocs, bool multiLine)
		{
			return string.Empty;
		}

		/// <summary>
		/// Return location string that uses appropriate text to indicate that we're reporting a problem with a field.
		/// </summary>
		public virtual string GetFieldLocationText()
		{
			return string.Empty;
		}

		/// <summary>
		/// Returns a string indicating the purpose for the parse.
		/// This always returns English text. Localization must be supplied by the client.
		/// To find out whether we are parsing the item being displayed or if we are parsing
		/// for the supporting database (to get query list info, for example), use <see cref="EvmeDex.Platform.Parser.CParser.ParsingCurrentItem"/>.
		/// </summary>
		public virtual string GetParsePurposeText()
		{
			// Any purpose without a case, including UndefinedPurpose, yields an empty string.
			// Several purposes share one text (TextFieldMerge and TextAsk, ScriptAsk and
			// ComputationScript, FilterAsk and FilterComputationScript, TemplateInsert and
			// ClauseInsert), so the text cannot be mapped back to a single purpose.
			string sPurpose = string.Empty;

			switch (_parsePurpose)
			{
			case ParsePurposeType.DocumentAssemble:
				sPurpose = "Assembling a document";
				break;
			case ParsePurposeType.FormFill:
				sPurpose = "Filling a form";
				break;
			case ParsePurposeType.IfFieldEvaluate:
				sPurpose = "Generating an interview for a conditional field";
				break;
			case ParsePurposeType.VariableEvaluate:
				sPurpose = "Generating an interview for a variable";
				break;
			case ParsePurposeType.InterviewBuild:
				sPurpose = "Generating an interview";
				break;
			case ParsePurposeType.AtComputeInterviewBuild:
				sPurpose = "Generating an interview for an @COMPUTE";
				break;
			case ParsePurposeType.EditRowInterviewBuild:
				sPurpose = "Generating an interview for editing a spreadsheet row";
				break;
			case ParsePurposeType.FieldWizardInterviewBuild:
				sPurpose = "Generating an interview for a field wizard";
				break;
			case ParsePurposeType.CurrentDialogUpdate:
				sPurpose = "Preparing to display";
				break;
			case ParsePurposeType.RepeatSeriesUpdate:
				sPurpose = "Updating a repeated series";
				break;
			case ParsePurposeType.UsageCollection:
				sPurpose = "Collecting variable usage information.";
				break;
			case ParsePurposeType.TextFieldMerge:
				sPurpose = "Merged into text";
				break;
			case ParsePurposeType.FormFieldMerge:
				sPurpose = "Used in field";
				break;
			case ParsePurposeType.TemplateInsert:
			case ParsePurposeType.ClauseInsert:
				sPurpose = "Inserted into a template";
				break;
			case ParsePurposeType.InsertIfAsk:
				sPurpose = "Used in an INSERT IF field";
				break;
			case ParsePurposeType.FunctionAsk:
				sPurpose = "Used as a function parameter";
				break;
			case ParsePurposeType.ScriptAsk:
				sPurpose = "Used in an expression";
				break;
			case ParsePurposeType.TextAsk:
				sPurpose = "Merged into text";
				break;
			case ParsePurposeType.FilterAsk:
				sPurpose = "Used as a REPEAT filter";
				break;
			case ParsePurposeType.RepeatAsk:
				sPurpose = "Used in a REPEAT";
				break;
			case ParsePurposeType.InstructionAsk:
				sPurpose = "Used in an ASK instruction";
				break;
			case ParsePurposeType.AnsweredStateDialogScript:
				sPurpose = "Determining max answers";
				break;
			case ParsePurposeType.ComputationScript:
				sPurpose = "Used in an expression";
				break;
			case ParsePurposeType.FilterComputationScript:
				sPurpose = "Used as a REPEAT filter";
				break;
			case ParsePurposeType.MultipleChoiceFormat:
				sPurpose = "Used as a format example";
				break;
			case ParsePurposeType.VariableTitle:
				sPurpose = "Processing title";
				break;
			case ParsePurposeType.VariablePrompt:
				sPurpose = "Processing prompt";
				break;
			case ParsePurposeType.VariableResource:
				sPurpose = "Processing resource";
				break;
			case ParsePurposeType.MultipleChoiceOptionPrompt:
				sPurpose = "Processing multiple choice option prompt";
				break;
			case ParsePurposeType.MultipleChoiceOptionResource:
				sPurpose = "Processing multiple choice option resource";
				break;
			case ParsePurposeType.MultipleChoiceFormatExample:
				sPurpose = "Processing multiple choice format";
				break;
			case ParsePurposeType.DatabaseCommand:
				sPurpose = "Processing database command";
				break;
			case ParsePurposeType.DialogRepeatTitle:
				sPurpose = "Processing dialog repeat title";
				break;
			case ParsePurposeType.DialogAddIterationButtonText:
				sPurpose = "Processing dialog add button text";
				break;
			case ParsePurposeType.RequiredDialogProcess:
				sPurpose = "Contents variable referenced";
				break;
			case ParsePurposeType.ChildDialogProcess:
				sPurpose = "Child dialog";
				break;
			}
			return sPurpose;
		}

		/// <summary>
		/// Determines whether this <see cref="ParseContext"/> specified
		/// is equal to the current <see cref="ParseContext"/>.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="ParseContext"/>.</param>
		public override bool Equals(object obj)
		{
			// Any argument that is not a ParseContext becomes null here and compares unequal.
			return Equals(obj as ParseContext);
		}

		/// <summary>
		/// Determines whether this <see cref="ParseContext"/> specified
		/// is equal to the current <see cref="ParseContext"/>.
		/// </summary>
		/// <param name="other"></param>
		public virtual bool Equals(ParseContext other)
		{
			// ReferenceEquals is used because == is overloaded on this type and would route back
			// through Equals, recursing without end.
			if (Object.ReferenceEquals(other, null))
				return false;

			if (Object.ReferenceEquals(this, other))
				return true;

			// Equality covers the context type and both paths, compared ordinally and
			// case-sensitively by string ==. Purpose and languages are ignored, so contexts that
			// differ only in those are equal.
			return this.ContextType == other.ContextType
				&& this._itemFilePath == other._itemFilePath
				&& this._cmpFilePath == other._cmpFilePath;
		}

		/// <summary>
		///
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Hashing uses only the lowered item path, so contexts that are equal under Equals
			// always hash alike. The item path must be non-null to be hashed, since ToLower is
			// called on it.
			return _itemFilePath.ToLower().GetHashCode();
		}

		/// <summary>
		/// Determines whether two <see cref="ParseContext"/> are considered equal.
		/// </summary>
		/// <param name="a">A <see cref="ParseContext"/> to compare.</param>
		/// <param name="b">A <see cref="ParseContext"/> to compare.</param>
		public static bool Equals(ParseContext a, ParseContext b)
		{
			// Two nulls are equal, and a null left with a non-null right are not. A non-null left
			// side decides through its virtual Equals, so a subclass override also governs == and
			// !=.
			if (!Object.ReferenceEquals(a, null))
				return a.Equals(b);

			return Object.ReferenceEquals(b, null);
		}

		/// <summary>
		/// Determines whether two <see cref="ParseContext"/> are considered equal.
		/// </summary>
		/// <param name="a">A <see cref="ParseContext"/> to compare.</param>
		/// <param name="b">A <see cref="ParseContext"/> to compare.</param>
		public static bool operator == (ParseContext a, ParseContext b)
		{
			return Equals(a, b);
		}

		/// <summary>
		/// Determines whether two <see cref="ParseContext"/> are inequal.
		/// </summary>
		/// <param name="a">A <see cref="ParseContext"/> to compare.</param>
		/// <param name="b">A <see cref="ParseContext"/> to compare.</param>
		public static bool operator != (ParseContext a, ParseContext b)
		{
			return !Equals(a, b);
		}

		/// <summary>
		/// Set <see cref="_scanPos"/>, the current starting character position in the parse source.
		/// Base-implementation is NOP; implement in Script and Text parse contexts.
		/// </summary>
		/// <param name="scanPosition">New scan position.</param>
		public virtual void SetScanPosition(int scanPosition)
		{
		}

		/// <summary>
		/// Set the last component scan position for a Text or Clause parse context.
		/// Base-implementation is NOP; implement in Text and Clause parse contexts.
		/// </summary>
		/// <param name="scanPosition"></param>
		public virtual void SetLastCompScanPosition(int scanPosition)
		{
		}

		/// <summary>
		/// Get the last component scan position for a Text or Clause parse context. Returns -1 for all other context types.
		/// Base-implementation is NOP; implement in Text and Clause parse contexts.
		/// </summary>
		public virtual int GetLastCompScanPosition()
		{
			// -1 signals that no component scan position is tracked.
			return -1;
		}

		/// <summary>
		/// Callback for the beginning of a text document context. A component parse may pass control to a CTextParser to parse text components.
		/// Base-implementation is NOP; implement in Text parse contexts.
		/// </summary>
		public virtual void OnBeginText()
		{
		}

		/// <summary>
		/// Callback for the end of a text document context.  A component parse may pass control to a CTextParser to parse text components.
		/// Base-implementation is NOP; implement in Text parse contexts.
		/// </summary>
		public virtual void OnEndText()
		{
		}

		/// <summary>
		/// Callback for the beginning of script context.
		/// Base-implementation is NOP; implement in Text parse contexts.
		/// </summary>
		public virtual void OnBeginScript()
		{
		}

		/// <summary>
		/// Callback for the end of script context.
		/// Base-implementation is NOP; implement in Text parse contexts.
		/// </summary>
		public virtual void OnEndScript()
		{
		}

		/// <summary>
		/// Specification of whether field counting is currently suspended not.  It is enabled by default.
		/// Base-implementation is NOP; implement in Text parse contexts.
		/// </summary>
		public virtual bool IsFieldCountingEnabled()
		{
			// The base never suspends counting, so this stays true and the suspend and resume
			// calls have no effect.
			return true;
		}

		/// <summary>
		/// Suspend field counting. Should be used when visiting contents of single-use text components.
		/// Base-implementation is NOP; implement in Text parse contexts.
		/// </summary>
		public virtual void SuspendFieldCounting()
		{
		}

		/// <summary>
		/// Resume field counting, which should have been suspended earlier with SuspendFieldCounting().
		/// Base-implementation is NOP; implement in Text parse contexts.
		/// </summary>
		public virtual void ResumeFieldCounting()
		{
		}

		/// <summary>
		/// Push a repeat onto the parse context's list of repeat contexts.
		/// Base-implementation is NOP; implement in Text parse contexts.
		/// </summary>
		public virtual void PushRepeat()
		{
		}

		/// <summary>
		/// Pop a repeat off of the parse context's list of repeat contexts.
		/// Base-implementation is NOP; implement in Text parse contexts.
		/// </summary>
		public virtual void PopRepeat()
		{
		}

		/// <summary>
		/// Reset the repeat iteration number of the parse context's top-level repeat context.
		/// Base-implementation is NOP; implement in Text parse contexts.
		/// </summary>
		public virtual void ResetTopRepeat()
		{
		}

		/// <summary>
		/// Determines if this is a script parse context of any kind.
		/// </summary>
		public bool IsScriptParseContext()
		{
			// Both classifiers read the abstract ContextType, so a context type listed in neither
			// switch is reported as neither script nor text.
			switch (this.ContextType)
			{
			case ParseContextType.Script:
			case ParseContextType.VariableList:
			case ParseContextType.ComponentScript:
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines if this is a text parse context of any kind.
		/// </summary>
		public bool IsTextParseContext()
		{
			switch (this.ContextType)
			{
			case ParseContextType.Text:
			case ParseContextType.ComponentText:
			case ParseContextType.TextTmpl:
			case ParseContextType.Clause:
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines if this is a form parse context.
		/// </summary>
		public bool IsFormParseContext()
		{
			return this.ContextType == ParseContextType.GraphicTmpl;
		}

		/// <summary>
		  /// Read the int values pipe-delimited within a passed string into an array,
		  /// stopping if/when the array is filled or we reach the end of the string.
		  /// Return the number of values read.
		  /// This function is used to unpack context info strings from srvText and srvFile
		  /// tags in the Text and Graphic templates.
		  /// </summary>
		protected int GetContextArray(string contextString, int[] contextArray, int contextArraySize)
		{
			// The whole of contextArray is zeroed, not just the first contextArraySize slots.
			// contextArraySize must not exceed contextArray.Length, or the loop indexes past its
			// end. A null contextString throws on Length, and an empty one leaves all zeros and
			// returns 0. Example: "3|5|7" with contextArraySize 4 fills [3, 5, 7, 0] and returns
			// 3.
			int curPos = 0;
			int bar;
			int contextSize = contextString.Length;
			int n;

			// Zero out the static array we will update to hold the appropriate values.
			for (n = 0; n < contextArray.Length; n++)
				contextArray[n] = 0;

			// Get up to [contextArraySize] positions from the context string.
			for (n = 0; n < contextArraySize && curPos < contextSize; n++)
			{
				// Each pass consumes one field up to the next bar. A trailing bar ends the loop
				// because curPos then reaches contextSize, so "5|" yields one value.
				bar = contextString.IndexOf("|", curPos);
				if (bar >= 0)
				{
					contextArray[n] = Util.StrToInt(contextString.Substring(curPos, bar - curPos), 0);
					curPos = bar + 1;
				}
				else
				{
					// The last field has no closing bar, so it runs to the end of the string.
					contextArray[n] = Util.StrToInt(contextString.Substring(curPos, contextSize - curPos), 0);
					curPos = contextSize;
				}
				// Any negative value, not only -1, is clamped to 0.
				if (contextArray[n] < 0)
					contextArray[n] = 0; // Clear -1 values (-1 = "use default")
			}
			// The count includes clamped fields and never exceeds contextArraySize. With "1|2|3|4"
			// and contextArraySize 2 it returns 2 and the rest of the string is ignored.
			return n;
		}

		/// <summary>
		/// What type of context we are in.
		/// </summary>
		public abstract ParseContextType ContextType { get;}

		/// <summary>
		/// Make a copy of "this" ParseContext with a possibly different item file path and return it to the caller.
		///
		/// We don't necessarily want a copy of "this" ParseContext with the same item file path
		/// because the interview-building code often "lends out" ParseContexts to other components.
		/// In that way, arbitrary code can borrow a ParseContext to do some work and not inadvertently
		/// change the "in-context destination" for subsequent work.
		///
		/// Forinstance:
		/// -> parseContext(item A)
		///    -> updateAnswerFile(), which would try to convert "Template B" in-memory, thanks to last-clean-desc logic
		///       -> We now have b parseContext(item B)
		///    -> Now BUILD screen data with /// parseContext(item B)... WRONG! We'd get YELLOW DQ records.
		///
		/// ParseContext::deepCopy() might be better named "modifyItemFilePath".
		///
		/// Subclasses must override this method.
		/// See ScriptParseContext::deepCopy() for an example of a child class override.
		/// </summary>
		public abstract ParseContext DeepCopy(string newItemFilePath = null);
	}
}
