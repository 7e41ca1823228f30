/*
 * Turns the text of one template field into a typed Field object. TryParseField converts the raw
 * text, removes a trailing pipe, builds a text scanner over what remains and dispatches on the
 * first token. Keywords and dot commands go to their own TryParse helpers. An identifier is looked
 * up in the component collection to pick a variable-specific parser, and anything else becomes an
 * ExpressionField. All helpers share one scanner through a FieldParserTools value and advance it
 * in order. Most of them finish in CompleteFieldParse, which reads a trailing comment, validates
 * the field against the collection and reports success when the field holds no error.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Text;

namespace EvmeDex.Platform.Parser.Fields
{
	/// <summary>
	/// This class is responsible for interpreting the contents of a field (its "field text") and creating
	/// a Field object based on that information. Each Field object knows how to render itself in the context
	/// of an assembly's output document(s). There are Field subclasses for all EvmeDex fields (EXPRESSION,
	/// IF, and TITLE_CAPS, for example).
	/// </summary>
	public class FieldReader : IFieldReader
	{
		/// <summary>
		/// Component collection used in two places: to resolve identifiers to variables or
		/// components, and by ValidateField in CompleteFieldParse.
		/// </summary>
		private IFieldComponentCollection _collection;

		/// <summary>
		/// The collection must be supplied here, because every lookup and every validation in this
		/// class goes through it.
		/// </summary>
		public FieldReader(IFieldComponentCollection collection)
		{
			_collection = collection;
		}

		/// <summary>
		/// Per-parse state handed by value to every helper. Copying the struct still shares the one
		/// scanner object, so a helper that advances _scanner moves the caller's position too; the
		/// other members are only read.
		/// </summary>
		protected struct FieldParserTools
		{
			public IScanner _scanner;
			/// <summary>
			/// Set when TryParseField removed a trailing pipe from the converted text;
			/// CompleteFieldParse copies it to Field.PreserveEmptyParagraph.
			/// </summary>
			public bool _preserveEmptyParagraph;
			/// <summary>
			/// The text exactly as passed in, before conversion and pipe removal.
			/// CompleteFieldParse hands it to SetInitialFieldText.
			/// </summary>
			public string _initialFieldText;
			/// <summary>
			/// Passed to the constructor of whichever Field subclass a helper creates.
			/// </summary>
			public string _fieldID;

			/// <summary>
			/// Leaves _scanner and _fieldID null. Callers must set at least _scanner before any
			/// helper runs, since every helper dereferences it.
			/// </summary>
			public FieldParserTools(string initialFieldText)
			{
				_scanner = null;
				_preserveEmptyParagraph = false;
				_initialFieldText = initialFieldText;
				_fieldID = null;
			}
		}

		/// <summary>
		/// Bits collected by ParseForInsertOptions_HD11. Image selects an image-insert field type,
		/// while Header and Footer become KeepHeader and KeepFooter on template, library and clause
		/// inserts.
		/// </summary>
		[Flags]
		private enum InsertOptions
		{
			Image = 1,
			Header = 2,
			Footer = 4,
		}

		/// <summary>
		/// This method is used to make a duplicate of an existing field.
		/// </summary>
		public void CopyField(Field source, Field destination)
		{
			// Delegates entirely to Field.Duplicate, so this reader's collection plays no part in
			// copying.
			Field.Duplicate(source, destination);
		}

		/// <summary>
		/// Reads the next token of a colon-separated format suffix. It passes ':' and the colon
		/// token as the stop set, so format text is split at colons rather than tokenized as an
		/// expression; every format helper below advances with this call.
		/// </summary>
		private static Token GetNextFormatToken(IScanner scanner)
		{
			Token[] stopTokens = { Token.colonTkn };
			return scanner.GetToken(":", stopTokens);
		}

		/// <summary>
		/// Gives the current token's text with format escapes removed by
		/// FormatUtil.UnescapeFormatString, as read by ParsePadInfo_HD11.
		/// </summary>
		private static string GetFormatTokenText(IScanner scanner)
		{
			return FormatUtil.UnescapeFormatString(scanner.GetTokenText());
		}

		/// <summary>
		/// Returns true if the input was a valid field.
		/// </summary>
		/// <param name="szField">The contents of the field to be parsed.</param>
		/// <param name="id">The identifier of the field.</param>
		/// <param name="field">Output: The field object initialized by the input text.</param>
		/// <returns>True if the input was a valid field.</returns>
		#region TryParseField
		public bool TryParseField(string szField, string id, out Field field)
		{
			// The unknown form-processing type is the only mode this reader passes to
			// Util.ConvertFieldText.
			FormProcType nFormProcType = FormProcType.UnknownFormProc;

			StringBuilder sb = new StringBuilder(
				Util.ConvertFieldText(szField, nFormProcType));

			// Newer data sets sometimes have the pipe
			bool bPreserveEmptyParagraph = false;
			// A trailing pipe is removed before scanning and remembered instead. For example,
			// converted text "Name|" is scanned as "Name" with the preserve flag set.
			if (sb.Length > 0 && sb[sb.Length - 1] == '|')
			{
				sb.Remove(sb.Length - 1, 1);
				bPreserveEmptyParagraph = true;
			}

			// Every offset taken later with GetTokenStart, GetTokenEnd or GetSourceText refers to
			// this converted, pipe-free text, not to szField.
			var scanner = ScannerFactory.CreateTextScanner(sb.ToString());

			// The tools keep the original szField for SetInitialFieldText, while the scanner holds
			// the converted text.
			FieldReader.FieldParserTools fieldParserTools = new FieldReader.FieldParserTools()
			{
				_scanner = scanner,
				_preserveEmptyParagraph = bPreserveEmptyParagraph,
				_initialFieldText = szField,
				_fieldID = id,
			};

			// Get the first token of the field.
			Token token = scanner.GetToken(true);

			// Each case returns, so only identifiers and tokens with no case here reach the
			// variable lookup and the expression fallback below.
			switch (token)
			{
				// Text that is empty or holds only a comment still yields a field: an empty
				// TextualVariableField that carries the comment.
				case Token.endOfSrcTkn:
				case Token.commentTkn:
					return TryParseEmptyField(out field, token, fieldParserTools);

				// '!' alone is the exclamation marker; followed by anything else it begins an
				// expression.
				case Token.notTkn:
					return TryParseExclamation_HD11(out field, fieldParserTools);

				case Token.ifTkn:
					return TryParseIf_HD11(out field, fieldParserTools);

				case Token.elseIfTkn:
					return TryParseElseIf_HD11(out field, fieldParserTools);

				case Token.elseTkn:
					return TryParseElse_HD11(out field, fieldParserTools);

				case Token.endIfTkn:
					return TryParseEndIf_HD11(out field, fieldParserTools);

				case Token.repeatTkn:
					return TryParseRepeat_HD11(out field, fieldParserTools);

				case Token.endRepeatTkn:
					return TryParseEndRepeat_HD11(out field, fieldParserTools);

				case Token.insertTkn:
					return TryParseInsert_HD11(out field, fieldParserTools);

				case Token.askTkn:
					return TryParseAsk_HD11(out field, fieldParserTools);

				// The keyword is expected to be followed by a table or fixed-table variable name;
				// otherwise the text is read as an expression.
				case Token.listTkn:
					return TryParseListVariable(out field, fieldParserTools);

				case Token.playTkn:
					return TryParsePlay_HD11(out field, fieldParserTools);

				case Token.assembleTkn:
					return TryParseAssemble_HD11(out field, fieldParserTools);

				case Token.spanTkn:
					return TryParseSpan_HD11(out field, fieldParserTools);

				case Token.endSpanTkn:
					return TryParseEndSpan_HD11(out field, fieldParserTools);

				case Token.debugTkn:
					return TryParseDebug_HD11(out field, fieldParserTools);

				case Token.languageTkn:
					return TryParseLanguage_HD11(out field, fieldParserTools);

				case Token.personalInfoPHolderTkn:
					return TryParsePersonalInfo_HD11(out field, fieldParserTools);

				// These tokens become a TokenField that stores the token itself, and they accept
				// the same colon-separated formats as a variable merge.
				case Token.todayTkn:
				case Token.counterTkn:
				case Token.answerFileTkn:
					return TryParseToken_HD11(out field, fieldParserTools, token);

				// These keywords become an OtherInstructionField whose Instruction is the source
				// text up to the first colon, comment or end, keyword included.
				case Token.setTkn:
				case Token.defaultTkn:
				case Token.requireTkn:
				case Token.hideTkn:
				case Token.showTkn:
				case Token.clearTkn:
					return TryParseInstruction_HD11(out field, fieldParserTools, token);

				// All nine paragraph-number tokens share one parser, which takes the level from
				// the token's text rather than from the token value.
				case Token.paraNum1Tkn:
				case Token.paraNum2Tkn:
				case Token.paraNum3Tkn:
				case Token.paraNum4Tkn:
				case Token.paraNum5Tkn:
				case Token.paraNum6Tkn:
				case Token.paraNum7Tkn:
				case Token.paraNum8Tkn:
				case Token.paraNum9Tkn:
					return TryParseParagraphNumber_HD11(out field, fieldParserTools, token);

				// Stand-alone punctuation tokens produce a MarkerField of the matching FieldType,
				// with nothing else read but a comment.
				case Token.periodTkn:
					return TryParseMarkerField_HD11(out field, FieldType.Period, fieldParserTools);

				case Token.commaTkn:
					return TryParseMarkerField_HD11(out field, FieldType.Comma, fieldParserTools);

				case Token.semiColonTkn:
					return TryParseMarkerField_HD11(out field, FieldType.Semicolon, fieldParserTools);

				case Token.colonTkn:
					return TryParseMarkerField_HD11(out field, FieldType.Colon, fieldParserTools);

				case Token.questionMarkTkn:
					return TryParseMarkerField_HD11(out field, FieldType.QuestionMark, fieldParserTools);

				// A boolean literal begins an expression. The token goes in by reference so
				// expression scanning continues from it.
				case Token.trueTkn:
				case Token.falseTkn:
					return TryParseExpression_HD11(out field, ref token, fieldParserTools);

				// The list-punctuation begin token takes an optional text format; without one it
				// becomes a plain delimiter marker.
				case Token.punctBeginDotCmdTkn:
					return TryParseListPunctMarkerField_HD11(out field, fieldParserTools);
				case Token.punctEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.EndListPunctuation, fieldParserTools);
				case Token.allCapsBeginDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.AllCapsBegin, fieldParserTools);
				case Token.allCapsEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.AllCapsEnd, fieldParserTools);
				case Token.boldBeginDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.BoldBegin, fieldParserTools);
				case Token.boldEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.BoldEnd, fieldParserTools);
				// Font name, font size and web link begin markers each require an argument and
				// report an error on the field when it is absent.
				case Token.fontBeginDotCmdTkn:
					return TryParseFontNameMarkerField_HD11(out field, fieldParserTools);
				case Token.fontEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.FontNameEnd, fieldParserTools);
				case Token.hiddenBeginDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.HiddenBegin, fieldParserTools);
				case Token.hiddenEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.HiddenEnd, fieldParserTools);
				case Token.imageDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.Image, fieldParserTools);
				case Token.italicsBeginDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.ItalicsBegin, fieldParserTools);
				case Token.italicsEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.ItalicsEnd, fieldParserTools);
				case Token.smallCapsBeginDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.SmallCapsBegin, fieldParserTools);
				case Token.smallCapsEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.SmallCapsEnd, fieldParserTools);
				case Token.underlineBeginDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.UnderlineBegin, fieldParserTools);
				case Token.underlineEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.UnderlineEnd, fieldParserTools);
				case Token.webLinkBeginDotCmdTkn:
					return TryParseWebLinkMarkerField_HD11(out field, fieldParserTools);
				case Token.webLinkEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.WebLinkEnd, fieldParserTools);
				case Token.strikeBeginDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.StrikeBegin, fieldParserTools);
				case Token.strikeEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.StrikeEnd, fieldParserTools);
				case Token.fontSizeBeginDotCmdTkn:
					return TryParseFontSizeMarkerField_HD11(out field, fieldParserTools);
				case Token.fontSizeEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.FontSizeEnd, fieldParserTools);
				case Token.firstCapDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.FirstCap, fieldParserTools);
				case Token.leadCapBeginDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.LeadCapsBegin, fieldParserTools);
				case Token.leadCapEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.LeadCapsEnd, fieldParserTools);
				case Token.titleCapBeginDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.TitleCapsBegin, fieldParserTools);
				case Token.titleCapEndDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.TitleCapsEnd, fieldParserTools);
				case Token.leftApostropheDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.LeftApost, fieldParserTools);
				case Token.rightApostropheDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.RightApost, fieldParserTools);
				case Token.leftQuoteDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.LeftQuote, fieldParserTools);
				case Token.rightQuoteDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.RightQuote, fieldParserTools);
				case Token.lineBreakDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.LineBreak, fieldParserTools);
				case Token.nonBreakHyphenDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.NonBreakHyphen, fieldParserTools);
				case Token.nonBreakSpaceDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.NonBreakSpace, fieldParserTools);
				case Token.pageBreakDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.PageBreak, fieldParserTools);
				case Token.optionalHyphenDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.OptionalHyphen, fieldParserTools);
				case Token.paragraphCharDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.Pilcrow, fieldParserTools);
				case Token.paragraphMarkDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.NewParagraph, fieldParserTools);
				case Token.sectionCharDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.SectionChar, fieldParserTools);
				case Token.tabCharDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.Tab, fieldParserTools);
				case Token.anDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.An, fieldParserTools);
				case Token.mergeParagraphDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.MergeParagraph, fieldParserTools);
				case Token.mergeParagraphReverseDotCmdTkn:
					return TryParseMarkerField_HD11(out field, FieldType.MergeParagraphReverse, fieldParserTools);

				// Tokens with no case fall through to the identifier handling and, failing that,
				// to the expression fallback.
				default:
					break;
			}

			// We could be on a field name
			if (token == Token.identTkn || token == Token.identTkn)
			{
				// The name is captured before advancing, because the next GetToken replaces the
				// scanner's current token text.
				string varName = scanner.GetTokenText();
				token = scanner.GetToken(true);

				// Make an exact search since the other searches could return a field.
				var varLookup = (_collection.FindComponent(varName, CompMask.M_ALL_COMPONENTS) as Variable);
				// After a multi-select variable, '.' introduces a column name. A dot-command token
				// in the range is taken to be that period and column scanned as one token. If
				// TryParseSelectionVariable returns false, parsing continues with the checks below
				// using the token it left.
				if ((varLookup != null) && (varLookup.CompType == CompType.multiSelectVarType))
				{
					if ((token == Token.periodTkn) || (token >= Token.punctBeginDotCmdTkn && token <= Token.mergeParagraphReverseDotCmdTkn))
					{
						if (TryParseSelectionVariable(out field, varLookup, ref token, fieldParserTools))
							return true;
					}
				}

				// A computed variable followed by '(' is a call with arguments, such as Total(a,
				// b), and is parsed as a ComputationField.
				if (token == Token.leftParenTkn && varLookup != null && varLookup.CompType == CompType.compVarType)
				{
					return TryParseCompVariable_HD11(out field, varName, ref token, fieldParserTools, varLookup as ComputedVariable, scanner);
				}

				// A variable merge is recognised only when the name is followed by a colon, a
				// comment, the end, or a period. Text such as "A + B" skips this block and becomes
				// an expression.
				if (token == Token.colonTkn || token == Token.endOfSrcTkn || token == Token.commentTkn || token == Token.periodTkn)
				{
					if (varLookup != null)
					{
						switch (varLookup.CompType)
						{
							// A multiple-choice variable with a colon suffix or nothing after it
							// becomes a MultipleChoiceField. With a period after the name it is
							// treated as an expression instead.
							case CompType.multChoiceVarType:
								if (token != Token.periodTkn)
									return TryParseMCVariable_HD11(out field, varName, ref token, fieldParserTools);
								return TryParseExpression_HD11(out field, ref token, fieldParserTools);

							case CompType.multiSelectVarType:
								return TryParseSelectionVariable(out field, varLookup, ref token, fieldParserTools);

							// Table and fixed-table variables named directly become expressions
							// here; they are parsed as table fields only after the list keyword.
							case CompType.tableVarType:
							case CompType.fixedTableType:
								return TryParseExpression_HD11(out field, ref token, fieldParserTools);

							case CompType.compVarType:
								return TryParseCompVariable_HD11(out field, varName, ref token, fieldParserTools, varLookup as ComputedVariable, scanner);

							case CompType.imageVarType:
								return TryParseImageVariable(out field, varName, fieldParserTools);

							// Any other variable type merges as a TextualVariableField.
							default:
								return TryParseRegVariable_HD11(out field, varName, varLookup.CompType, ref token, fieldParserTools);
						}
					}

					// A name not found in the collection is still accepted, as an expression.
					return TryParseExpression_HD11(out field, ref token, fieldParserTools);
				}
			}

			// Resets the scanner to its original position.
			scanner.SetScanPosition(0);
			// The scanner rewinds to offset 0 and reads the first token again. This matters less
			// for the statement text, which always starts at offset 0; it makes colon scanning
			// begin from the first token rather than from past the identifier.
			token = scanner.GetToken(true);

			return TryParseExpression_HD11(out field, ref token, fieldParserTools);
		}

		/// <summary>
		/// Parses the text after the list keyword. A table variable becomes a SelectionField and a
		/// fixed table becomes a TableVariableField. Anything else becomes an expression whose
		/// statement, cut from offset 0, still contains the keyword.
		/// </summary>
		private bool TryParseListVariable(out Field field, FieldReader.FieldParserTools fieldParserTools)
		{
			field = null;
			IScanner scanner = fieldParserTools._scanner;
			Token token = scanner.GetToken(true);

			// Only an identifier can name the table. The token after the name is read before
			// delegating, so the delegate sees a period, a column token or the end.
			if (token == Token.identTkn || token == Token.identTkn)
			{
				var varLookup = (_collection.FindComponent(scanner.GetTokenText(), CompMask.M_ALL_COMPONENTS) as Variable);
				if ((varLookup != null) && (varLookup.CompType == CompType.tableVarType))
				{
					token = scanner.GetToken(true);
					return TryParseSelectionVariable(out field, varLookup, ref token, fieldParserTools);
				}
				else if ((varLookup != null) && (varLookup.CompType == CompType.fixedTableType))
				{
					token = scanner.GetToken(true);
					return TryParseTableVariable(out field, varLookup, ref token, fieldParserTools);
				}
			}
			// The token passed on is whatever follows the keyword, but the statement text starts
			// at offset 0.
			return TryParseExpression_HD11(out field, ref token, fieldParserTools);
		}

		/// <summary>
		/// Looks one token past '!', then rewinds to offset 0 and rereads '!'. Text "!" alone
		/// yields the Exclamation marker. Text such as "!Flag" becomes an expression whose current
		/// token is the leading '!'.
		/// </summary>
		private bool TryParseExclamation_HD11(out Field field, FieldReader.FieldParserTools fieldParserTools)
		{
			IScanner scanner = fieldParserTools._scanner;
			Token token = scanner.GetToken(true);
			scanner.SetScanPosition(0);
			var secondToken = scanner.GetToken(true);
			if (token == Token.endOfSrcTkn)
			{
				return TryParseMarkerField_HD11(out field, FieldType.Exclamation, fieldParserTools);
			}
			return TryParseExpression_HD11(out field, ref secondToken, fieldParserTools);
		}

		/// <summary>
		/// The token passed in is the keyword, and scanning stops at the first colon, comment or
		/// end.
		/// </summary>
		private bool TryParseInstruction_HD11(out Field field, FieldReader.FieldParserTools tools, Token token)
		{
			var exprStart = ParseToColonOrEnd(ref token, tools._scanner);

			var ourField = new OtherInstructionField(tools._fieldID);
			field = ourField;

			// The instruction is everything before that stop point, trimmed, keyword included. Any
			// text after a colon is passed over by the comment search in CompleteFieldParse.
			ourField.Instruction = tools._scanner.GetSourceText()
				.Substring(0, exprStart).Trim();
			
			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// Skips keyword and variable dispatch, so any text is parsed as an expression after the
		/// same conversion and trailing-pipe handling as TryParseField.
		/// </summary>
		public bool TryParseFieldAsExpression(string szField, string id, out ExpressionField expressionField)
		{
			FormProcType nFormProcType = FormProcType.UnknownFormProc;

			StringBuilder sb = new StringBuilder(
				Util.ConvertFieldText(szField, nFormProcType));

			// Newer data sets sometimes have the pipe
			bool bPreserveEmptyParagraph = false;
			if (sb.Length > 0 && sb[sb.Length - 1] == '|')
			{
				sb.Remove(sb.Length - 1, 1);
				bPreserveEmptyParagraph = true;
			}

			var scanner = ScannerFactory.CreateTextScanner(sb.ToString());
		

			FieldReader.FieldParserTools fieldParserTools = new FieldReader.FieldParserTools()
			{
				_scanner = scanner,
				_preserveEmptyParagraph = bPreserveEmptyParagraph,
				_initialFieldText = szField,
				_fieldID = id,
			};

			Token token = scanner.GetToken(true);

			var succeeded = TryParseExpression_HD11(out var field, ref token, fieldParserTools);
			// The parsed field comes from TryParseExpression_HD11 and is cast here, while the
			// success flag is returned unchanged.
			expressionField = field as ExpressionField;
			return succeeded;
		}

		/// <summary>
		/// The token is already the end or a comment, so CompleteMergeFieldParse_HD11 parses no
		/// format and only records the comment.
		/// </summary>
		private bool TryParseEmptyField(out Field field, Token token, FieldReader.FieldParserTools tools)
		{
			field = new TextualVariableField(tools._fieldID);

			return CompleteMergeFieldParse_HD11(field as TextualField, ref token, tools);
		}

		/// <summary>
		/// Splits a repeat suffix at its first colon. The left part is the repeat format, unescaped
		/// and written back through szFormat; the right part holds optional sort fields, filter and
		/// sort-first letter. Example: "F:&gt;A:&lt;B:C:S" gives format "F", ascending A,
		/// descending B, filter "C" and sortFirst true. "F:::C" gives filter "C" with no sort
		/// fields.
		/// </summary>
		private void GetRepeatFieldProperties(ref string szFormat,
			out bool ascending1, out string sortVariable1,
			out bool ascending2, out string sortVariable2,
			out string filterByComputation, out bool sortFirst)
		{
			//* Repeat Format
			//* [ '>' | '<' ]
			//* [ SortField [ '>' | '<' ] ]
			//* ':' 
			//* [ FilterForComputation ]		  ::= A literal or user-defined function
			//* ':'
			//* <sortFirst>					  ::= [S]|[F]

			// Set "ascending" defaults
			ascending1 = true;
			// Both directions default to ascending. Absent sort fields and filter come back as
			// empty strings, never null.
			ascending2 = true;
			sortFirst = false;

			sortVariable1 = "";
			sortVariable2 = "";
			filterByComputation = "";

			// Assume the input is valid
			bool bValid = true;
			bool bProcessingForSortFields = true;
			bool bProcessingForFilterField = true;

			// Look for the format separator
			int separatorPos = szFormat.IndexOf(':');
			// With no colon, the whole text is the format and every sort and filter output keeps
			// its default.
			if (separatorPos == -1)
			{
				szFormat = FormatUtil.UnescapeFormatString(szFormat);
				return;
			}

			// Everything after the first colon is the sort and filter specification, and szFormat
			// keeps only the part before it.
			string sortAndFilterPrefix = szFormat.Substring(separatorPos + 1);
			szFormat = FormatUtil.UnescapeFormatString(szFormat.Substring(0, separatorPos));

			// Strip off the arrows and the separator
			if (sortAndFilterPrefix[0] == '>')
				ascending1 = true;
			else if (sortAndFilterPrefix[0] == '<')
				ascending1 = false;
			else if (sortAndFilterPrefix[0] == ':')
			{
				// A colon where the first arrow would be means there are no sort fields, so the
				// filter comes next.
				bProcessingForSortFields = false;
				bProcessingForFilterField = false;
			}
			else
				bValid = false;

			if (bValid)
			{
				// Drops the arrow, or the colon that stood in for it.
				sortAndFilterPrefix = sortAndFilterPrefix.Substring(1);
				separatorPos = sortAndFilterPrefix.IndexOf(':');

				// With no further colon, the rest is taken as the first sort field. For example,
				// "F:>A" gives sortVariable1 "A", ascending, and an empty filter.
				if (separatorPos == -1)
				{
					sortVariable1 = FormatUtil.UnescapeFormatString(sortAndFilterPrefix);
					sortAndFilterPrefix = "";
				}
				else if (bProcessingForSortFields)
				{
					// Grab the sort field
					sortVariable1 = FormatUtil.UnescapeFormatString(sortAndFilterPrefix.Substring(0, separatorPos));
					// The text after the first sort field's colon starts with the second field's
					// direction, or with a colon when there is no second field.
					sortAndFilterPrefix = sortAndFilterPrefix.Substring(separatorPos + 1);

					if (sortAndFilterPrefix[0] == '>')
						ascending2 = true;
					else if (sortAndFilterPrefix[0] == '<')
						ascending2 = false;
					else if (sortAndFilterPrefix[0] == ':')
						bProcessingForFilterField = false;
					else
						bValid = false;

					if (bValid)
					{
						// Drops the second arrow, or the colon that stood in for it.
						sortAndFilterPrefix = sortAndFilterPrefix.Substring(1);

						if (bProcessingForFilterField)
						{
							// Grab the second SortField
							separatorPos = sortAndFilterPrefix.IndexOf(':');
							// The second sort field runs to the next colon, or to the end if there
							// is none.
							if (separatorPos == -1)
							{
								sortVariable2 = FormatUtil.UnescapeFormatString(sortAndFilterPrefix);
								sortAndFilterPrefix = "";
							}
							else
							{
								sortVariable2 = FormatUtil.UnescapeFormatString(sortAndFilterPrefix.Substring(0, separatorPos));
								sortAndFilterPrefix = sortAndFilterPrefix.Substring(separatorPos + 1);
							}

							bValid = sortVariable2.Length > 0;
						}
					}

					// Validity is decided by the first sort field being non-empty. If it is empty,
					// the branch below clears every sort and filter output.
					bValid = sortVariable1.Length > 0;

				}
				else if (separatorPos == 0)
				{
					// With no sort fields the spec starts "::", so this skips the second colon to
					// reach the filter.
					sortAndFilterPrefix = sortAndFilterPrefix.Substring(1);
				}
				else
					bValid = false;

				if (bValid)
				{
					// Get the filter and the sort-first indicator
					separatorPos = sortAndFilterPrefix.IndexOf(':');
					if (separatorPos == -1)
					{
						filterByComputation = FormatUtil.UnescapeFormatString(sortAndFilterPrefix);
						sortAndFilterPrefix = "";

						sortFirst = false;
					}
					else
					{
						filterByComputation = FormatUtil.UnescapeFormatString(sortAndFilterPrefix.Substring(0, separatorPos));
						sortAndFilterPrefix = sortAndFilterPrefix.Substring(separatorPos + 1);
						// The whole remainder is compared with "S" ignoring case, so "s" sets
						// sortFirst while "F" or "SX" do not.
						sortFirst = string.Compare(FormatUtil.UnescapeFormatString(sortAndFilterPrefix), "S", true) == 0;
						sortAndFilterPrefix = sortAndFilterPrefix.Length > 0 ? sortAndFilterPrefix.Substring(1) : "";
					}
				}
				else
				{
					// An invalid spec clears the sort and filter outputs, but szFormat keeps the
					// format part already split off.
					sortVariable1 = "";
					sortVariable2 = "";
					filterByComputation = "";
				}

			}
		}

		/// <summary>
		/// This method parses the ASK field's text.
		/// </summary>
		private bool TryParseAsk_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			// Reads the token after ASK: either a mode keyword or the component name.
			var frstToken = tools._scanner.GetToken(true);
			// ALL, UNANSWERED and NONE select the matching ask modes (as FieldWriter writes them). DEFAULT resets the mode.
			if (frstToken == Token.allTkn || frstToken == Token.unansweredTkn || frstToken == Token.noneTkn || frstToken == Token.defaultTkn)
			{
				field = new AskModeField(tools._fieldID)
				{
					AskMode = frstToken == Token.allTkn ? FieldAskMode.All :
						frstToken == Token.unansweredTkn ? FieldAskMode.Unanswered :
						frstToken == Token.noneTkn ? FieldAskMode.None :
						FieldAskMode.Default
				};
			}
			else
			{
				// Whatever token follows the keyword supplies ComponentName through its text,
				// whatever its token kind.
				var askField = new AskField(tools._fieldID);
				field = askField;
				askField.ComponentName = tools._scanner.GetTokenText();

				// An ALWAYS token directly after the name sets AskAlways; any other token is left
				// for the comment search.
				frstToken = tools._scanner.GetToken(true);
				if (frstToken == Token.alwaysTkn)
				{
					askField.AskAlways = true;
				}
			}

			// Comment scanning starts at the mode keyword, or at the token after the name.
			return CompleteFieldParse(field, tools, ref frstToken);
		}

		/// <summary>
		/// Shared tail of almost every parse path. It searches from the current token onward for a
		/// comment, skipping any other tokens, then copies the preserve flag and validates the
		/// field. It returns false when the field reports an error, whether set earlier with
		/// SetLastError or during validation.
		/// </summary>
		private bool CompleteFieldParse(Field field, FieldReader.FieldParserTools tools, ref Token token)
		{
			int commentPos;
			field.Comment = ParseForComments_HD11(tools._scanner,
				ref token, out commentPos);

			field.PreserveEmptyParagraph = tools._preserveEmptyParagraph;
			// Validation runs after the comment and flag are stored and needs the collection to
			// check names against components.
			field.ValidateField(_collection);

			// The stored text is the caller's original, not the converted scanner text.
			field.SetInitialFieldText(tools._initialFieldText);

			return !field.HasError;

		}

		/// <summary>
		/// The text of the token after the keyword becomes the spanned component's name, whatever
		/// its token kind.
		/// </summary>
		private bool TryParseSpan_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			var spanField = new SpanField(tools._fieldID);
			field = spanField;

			Token token = tools._scanner.GetToken(true);

			spanField.ComponentName = tools._scanner.GetTokenText();

			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// Parses an optional old-style two-character number style, then a language given as a
		/// known language token, free text or DEFAULT. When nothing matches, LanguageCode is left
		/// empty.
		/// </summary>
		private bool TryParseLanguage_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			var langField = new LanguageField(tools._fieldID);
			field = langField;
			Token token = tools._scanner.GetToken(true);
			bool bOldStyleLangField = false;

			// Look for the optional NumberStyle specification
			if (token == Token.textTkn)
			{
				var text = tools._scanner.GetTokenText();
				if (text.Length == 2)
				{
					// Two characters are read as separators only if at least one is not an ASCII
					// letter. For example, ".," sets thousands '.' and decimal ','; "EN" stays a
					// candidate language code.
					if (!Util.IsAsciiLetter(text[0]) || !Util.IsAsciiLetter(text[1]))
					{
						langField.ThousandsSeparator = text[0];
						langField.DecimalSeparator = text[1];
						bOldStyleLangField = true;
						token = tools._scanner.GetToken(true);
					}
				}
			}

			// Only the token value is replaced. The scanner's token text is still "ENU", and that
			// text is what Lang.GetLanguage receives below.
			if (token == Token.identTkn)
			{
				// Handle special inconsistent .NET name.
				if (tools._scanner.GetTokenText() == "ENU")
				{
					token = Token.engTkn;
				}
			}

			// Tokens in the range firstLanguageTkn..zhhTkn are language keywords. Their text is
			// mapped to a language, then to an ID string.
			if (token >= Token.firstLanguageTkn && token <= Token.zhhTkn)
			{
				var languageCode = Lang.GetLanguage(tools._scanner.GetTokenText());
				langField.LanguageCode = Lang.GetLangID(languageCode);
				token = tools._scanner.GetToken(true);
			}
			else if (token == Token.textTkn && !bOldStyleLangField)
			{
				langField.LanguageCode = tools._scanner.GetTokenText();
				token = tools._scanner.GetToken(true);
			}
			else if (token == Token.defaultTkn && !bOldStyleLangField)
			{
				// DEFAULT stores the keyword's own token text as the code.
				langField.LanguageCode = tools._scanner.GetTokenText();
				token = tools._scanner.GetToken(true);
			}
			else
			{
				// With no recognizable language, the code is empty and the current token is left
				// for the comment search.
				langField.LanguageCode = String.Empty;
			}

			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// A PLAY field needs a text token naming the macro. The same token is then handed to the
		/// comment search either way.
		/// </summary>
		private bool TryParsePlay_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			PlayField playField = new PlayField(tools._fieldID);
			field = playField;
			Token token = tools._scanner.GetToken(true);
			if (token == Token.textTkn)
			{
				playField.MacroName = tools._scanner.GetTokenText();
			}
			else
			{
				playField.SetLastError("A PLAY field requires a macro name.");
			}

			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// The token is read with GetToken(false), unlike the true passed elsewhere.
		/// </summary>
		private bool TryParseAssemble_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			AssembleField assembleField = new AssembleField(tools._fieldID);
			field = assembleField;
			Token token = tools._scanner.GetToken(false);
			if (token == Token.textTkn)
			{
				// CommandSwitchParser separates the target file name from its switches, and the
				// NoInterview and RepeatContext switches become booleans on the field.
				CommandSwitchParser parser = new CommandSwitchParser(CommandSwitchParserType.TemplateSwitchParser, tools._scanner.GetTokenText());
				assembleField.FileName = parser.CommandTarget;
				assembleField.SuppressInterview = parser.Switches.GetBooleanValue(TemplateSwitchEnum.NoInterview);
				assembleField.KeepRepeatContext = parser.Switches.GetBooleanValue(TemplateSwitchEnum.RepeatContext);
			}
			else
			{
				assembleField.SetLastError("An ASSEMBLE field requires a file name.");
			}
			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// This method parses the IF field's text.  Flow control via parsing.
		/// </summary>
		private bool TryParseIf_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			field = new IfExpressionField(tools._fieldID);
			var exprField = field as IfExpressionField;

			return ParseToBranchExpressionEnd_HD11(exprField, tools);
		}

		/// <summary>
		/// This method parses the ELSEIF field's text. Flow control via parsing.
		/// </summary>
		private bool TryParseElseIf_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			// Creates an ElseIfExpressionField and shares the IF parsing path, so both keywords
			// accept the same condition syntax.
			field = new ElseIfExpressionField(tools._fieldID);
			var exprField = field as ElseIfExpressionField;

			return ParseToBranchExpressionEnd_HD11(exprField, tools);
		}

		/// <summary>
		/// Takes the condition from the start of the first token after the keyword to the end of
		/// the last token before a comment or the end. For example, "IF A = 1 // note" gives "A =
		/// 1". Unlike expressions, colons are kept as part of the condition. An empty condition
		/// makes the parse fail even if validation passes.
		/// </summary>
		private bool ParseToBranchExpressionEnd_HD11(BranchExpressionField field, FieldReader.FieldParserTools tools)
		{
			field.Expression = "";
			Token token = tools._scanner.GetToken(true);
			switch (token)
			{
				case Token.endOfSrcTkn:
				case Token.commentTkn:
					break;
				default:
					int startPos = tools._scanner.GetTokenStart();
					int endPos = tools._scanner.GetTokenEnd();
					token = tools._scanner.GetToken(true);
					// endPos follows the last token seen, so whitespace before a comment is left
					// out of the condition.
					while (token != Token.endOfSrcTkn && token != Token.commentTkn)
					{
						endPos = tools._scanner.GetTokenEnd();
						token = tools._scanner.GetToken(true);
					}
					field.Expression = tools._scanner.GetSourceText().Substring(startPos, endPos - startPos);
					break;
			}

			return CompleteFieldParse(field, tools, ref token) && field.Expression != "";
		}

		/// <summary>
		/// ELSE, END IF, END REPEAT, END SPAN and DEBUG take no argument. Tokens after the keyword
		/// are passed over while searching for a comment.
		/// </summary>
		private bool TryParseElse_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			field = new ElseField(tools._fieldID);
			Token token = tools._scanner.GetToken(true);

			return CompleteFieldParse(field, tools, ref token);
		}

		private bool TryParseEndIf_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			field = new EndIfField(tools._fieldID);
			Token token = tools._scanner.GetToken(true);

			return CompleteFieldParse(field, tools, ref token);
		}

		private bool TryParseEndRepeat_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			field = new EndRepeatField(tools._fieldID);
			Token token = tools._scanner.GetToken(true);

			return CompleteFieldParse(field, tools, ref token);
		}

		private bool TryParseEndSpan_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			field = new EndSpanField(tools._fieldID);
			Token token = tools._scanner.GetToken(true);

			return CompleteFieldParse(field, tools, ref token);
		}

		private bool TryParseDebug_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			field = new DebugField(tools._fieldID);
			Token token = tools._scanner.GetToken(true);

			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// The keyword token is stored on the field. The next token can open a colon format handled
		/// as for any merge field.
		/// </summary>
		private bool TryParseToken_HD11(out Field field, FieldReader.FieldParserTools tools, Token localToken)
		{
			field = new TokenField(tools._fieldID) { Token = localToken};
			Token token = tools._scanner.GetToken(true);
			return CompleteMergeFieldParse_HD11(field as TokenField, ref token, tools);
		}

		/// <summary>
		/// The marker carries only its type. Any other tokens before a comment are ignored.
		/// </summary>
		private bool TryParseMarkerField_HD11(out Field field, FieldType fieldType, FieldReader.FieldParserTools tools)
		{
			field = new MarkerField(tools._fieldID, fieldType);
			Token token = tools._scanner.GetToken(true);
			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// Requires a text token with the font name; without one the field carries an error and the
		/// parse returns false.
		/// </summary>
		private bool TryParseFontNameMarkerField_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			var fontNameBeginMarkerField = new FontNameBeginMarkerField(tools._fieldID);
			field = fontNameBeginMarkerField;

			var token = tools._scanner.GetToken(true);
			if (token == Token.textTkn)
			{
				fontNameBeginMarkerField.FontName = tools._scanner.GetTokenText();
			}
			else
			{
				fontNameBeginMarkerField.SetLastError("A font name is required.");
			}

			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// Requires a sign and then a number. For example, "+ 20" gives direction Increase and
		/// FontSizePercentChange 20, read by DotCodeParser.GetNumberLiteral. A missing sign or
		/// number records an error.
		/// </summary>
		private bool TryParseFontSizeMarkerField_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			var fontSizeBeginMarkerField = new FontSizeBeginMarkerField(tools._fieldID);
			field = fontSizeBeginMarkerField;

			var token = tools._scanner.GetToken(true);
			if (token == Token.plusTkn || token == Token.minusTkn)
			{
				var fontSizeChangeDirection = token == Token.plusTkn
					? FontSizeChangeDirection.Increase
					: FontSizeChangeDirection.Decrease;
				// The token after the sign must be an integer or decimal literal.
				token = tools._scanner.GetToken(true);
				if (token == Token.integerTkn || token == Token.decimalTkn)
				{
					fontSizeBeginMarkerField.FontSizeChangeDirection = fontSizeChangeDirection;
					fontSizeBeginMarkerField.FontSizePercentChange = DotCodeParser.GetNumberLiteral(tools._scanner, token);
				}
				else
				{
					fontSizeBeginMarkerField.SetLastError("The font size is not correctly specified.");
				}
			}
			else
			{
				fontSizeBeginMarkerField.SetLastError("A plus or minus sign is required for font scaling.");
			}

			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// Requires a text token holding the link; otherwise an error is recorded on the field.
		/// </summary>
		private bool TryParseWebLinkMarkerField_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			var webLinkBeginMarkerField = new WebLinkBeginMarkerField(tools._fieldID);
			field = webLinkBeginMarkerField;

			var token = tools._scanner.GetToken(true);
			if (token == Token.textTkn)
			{
				webLinkBeginMarkerField.Link = tools._scanner.GetTokenText();
			}
			else
			{
				webLinkBeginMarkerField.SetLastError("A hyperlink URL is required.");
			}

			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// A text token after the keyword becomes the begin marker's Format. Otherwise a plain
		/// ListPunctuationDelimiter marker is made, and the token just read goes to the comment
		/// search.
		/// </summary>
		private bool TryParseListPunctMarkerField_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			var token = tools._scanner.GetToken(true);
			if (token == Token.textTkn)
			{
				var beginListPunctMarkerField = new BeginListPunctMarkerField(tools._fieldID);
				field = beginListPunctMarkerField;
				beginListPunctMarkerField.Format = tools._scanner.GetTokenText();
			}
			else
			{
				field = new MarkerField(tools._fieldID, FieldType.ListPunctuationDelimiter);
			}

			return CompleteFieldParse(field, tools, ref token);
		}

		private bool TryParseParagraphNumber_HD11(out Field field, FieldReader.FieldParserTools tools, Token token)
		{
			var paragraphNumberField = new ParagraphNumberField(tools._fieldID);
			field = paragraphNumberField;

			// The level comes from the token text after its first two characters, so "pn3" gives
			// Level 3. Text of two characters or fewer, or a non-numeric tail, records an error.
			var text = tools._scanner.GetTokenText();
			// specifically, this text will be formatted like pn0, pn1, pn2,..
			if (text.Length > 2 && int.TryParse(text.Substring(2, text.Length - 2), out int level))
			{
				paragraphNumberField.Level = level;
			}
			else
			{
				paragraphNumberField.SetLastError("Incorrect paragraph number field.");
			}

			// Look ahead to see if we have a format.
			token = GetNextFormatToken(tools._scanner);
			if (token == Token.colonTkn)
			{
				// The format runs from the scan position to a comment or the end. A trailing '*'
				// marks it as nonbreaking.
				ParseFormat_HD11(tools._scanner, ref token, out string format, out bool isNonbreaking);
				paragraphNumberField.FormatName = format;
				paragraphNumberField.IsNonbreaking = isNonbreaking;
			}

			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// Reads tokens up to a comment or the end. IMAGE sets the Image bit, and KEEP followed by
		/// any run of HEADER and FOOTER sets those bits. The token that ends a KEEP run is checked
		/// again by the outer loop, so "KEEP HEADER IMAGE" sets both Header and Image. Other tokens
		/// are ignored.
		/// </summary>
		private void ParseForInsertOptions_HD11(IScanner scanner, ref Token token, out InsertOptions insertOptions)
		{
			token = scanner.GetToken(true);
			insertOptions = default(InsertOptions);
			while (token != Token.endOfSrcTkn && token != Token.commentTkn)
			{
				var skipToken = false;
				if (token == Token.imageTkn)
				{
					insertOptions |= InsertOptions.Image;
				}
				else if (token == Token.keepTkn)
				{
					do
					{
						token = scanner.GetToken(true);
						if (token == Token.headerTkn)
						{
							insertOptions |= InsertOptions.Header;
						}
						else if (token == Token.footerTkn)
						{
							insertOptions |= InsertOptions.Footer;
						}
					}
					while (token == Token.headerTkn || token == Token.footerTkn);
					skipToken = true;
				}
				if (!skipToken)
				{
					token = scanner.GetToken(true);
				}
			}
		}

		/// <summary>
		/// A text token names a file. The IMAGE option makes it an image insert, a library file
		/// type makes it a clause-library insert, and anything else makes it a template insert.
		/// Otherwise an optional IF and a component name follow, and the component's type picks the
		/// field.
		/// </summary>
		private bool TryParseInsert_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			Token token = tools._scanner.GetToken(false);
			if (token == Token.textTkn)
			{
				var fileName = tools._scanner.GetTokenText();
				// The file type comes from the name alone, through Util.GetFileType.
				var fileType = Util.GetFileType(fileName);
				ParseForInsertOptions_HD11(tools._scanner, ref token, out InsertOptions insertOptions);
				if (insertOptions.HasFlag(InsertOptions.Image))
				{
					var insertFileImageField = new InsertFileImageField(tools._fieldID);
					field = insertFileImageField;
					insertFileImageField.FileName = fileName;
				}
				else if (fileType == FileType.LibraryFile)
				{
					var insertClauseLibraryField = new InsertClauseLibraryField(tools._fieldID);
					field = insertClauseLibraryField;
					insertClauseLibraryField.FileName = fileName;
					insertClauseLibraryField.KeepHeader = insertOptions.HasFlag(InsertOptions.Header);
					insertClauseLibraryField.KeepFooter = insertOptions.HasFlag(InsertOptions.Footer);
				}
				else
				{
					var insertTemplateField = new InsertTemplateField(tools._fieldID);
					field = insertTemplateField;
					insertTemplateField.FileName = fileName;
					insertTemplateField.KeepHeader = insertOptions.HasFlag(InsertOptions.Header);
					insertTemplateField.KeepFooter = insertOptions.HasFlag(InsertOptions.Footer);
				}
				
			}
			else
			{
				// The IF prefix is recorded but used only by clause inserts, as InsertIf.
				var insertIfTrue = false;
				if (token == Token.ifTkn)
				{
					insertIfTrue = true;
					token = tools._scanner.GetToken(true);
				}
				if (token == Token.identTkn)
				{
					// Unlike the merge lookup, this searches with CompMask.M_ALL_COMPONENTS.
					var component = _collection.FindComponent(tools._scanner.GetTokenText(), CompMask.M_ALL_COMPONENTS);
					// Options are read after the name is captured, because scanning them moves the
					// current token to the comment or the end.
					ParseForInsertOptions_HD11(tools._scanner, ref token, out InsertOptions insertOptions);
					if (component == null)
					{
						// An unknown name still produces a field: an UnknownField that keeps the
						// whole source text and an error.
						var unknownField = new UnknownField(tools._fieldID);
						field = unknownField;
						unknownField.FieldContent = tools._scanner.GetSourceText();
						unknownField.SetLastError("The component does not exist.");
					}
					else if (insertOptions.HasFlag(InsertOptions.Image))
					{
						// Only text, multiple-choice and computation variables may supply an
						// image; other types become an UnknownField with an error.
						if (component.CompType == CompType.textVarType ||
							component.CompType == CompType.multChoiceVarType ||
							component.CompType == CompType.compVarType)
						{
							var insertVariableImageField = new InsertVariableImageField(tools._fieldID);
							field = insertVariableImageField;
							insertVariableImageField.VariableName = component.Name;
						}
						else
						{
							var unknownField = new UnknownField(tools._fieldID);
							field = unknownField;
							unknownField.FieldContent = tools._scanner.GetSourceText();
							unknownField.SetLastError("The component must be a text, multiple choice, or computation variable.");
						}
					}
					else if (component.CompType == CompType.clauseVarType)
					{
						var insertClauseField = new InsertClauseField(tools._fieldID);
						field = insertClauseField;
						insertClauseField.InsertIf = insertIfTrue;
						insertClauseField.ClauseName = component.Name;
						insertClauseField.KeepHeader = insertOptions.HasFlag(InsertOptions.Header);
						insertClauseField.KeepFooter = insertOptions.HasFlag(InsertOptions.Footer);
					}
					else if (component.CompType == CompType.textVarType ||
						component.CompType == CompType.multChoiceVarType ||
						component.CompType == CompType.compVarType)
					{
						var insertVariableTemplateField = new InsertVariableTemplateField(tools._fieldID);
						field = insertVariableTemplateField;
						insertVariableTemplateField.VariableName = component.Name;
						insertVariableTemplateField.KeepHeader = insertOptions.HasFlag(InsertOptions.Header);
						insertVariableTemplateField.KeepFooter = insertOptions.HasFlag(InsertOptions.Footer);
					}
					else
					{
						var unknownField = new UnknownField(tools._fieldID);
						field = unknownField;
						unknownField.FieldContent = tools._scanner.GetSourceText();
						unknownField.SetLastError("An INSERT field requires a file name or a clause, or a text, multiple choice, or computation variable.");

					}
				}
				else
				{
					// Reached when, after any IF, the token is not an identifier. The whole source
					// text is kept on an UnknownField.
					var unknownField = new UnknownField(tools._fieldID);
					field = unknownField;
					unknownField.FieldContent = tools._scanner.GetSourceText();
					unknownField.SetLastError("Unexpected INSERT option.");
				}
			}
			// Every branch above assigns field, and after option scanning the token is at a
			// comment or the end.
			return CompleteFieldParse(field, tools, ref token);
		}
		/// <summary>
		/// Advances from the current token until a comment or the end. It returns the comment's
		/// text with a leading "//" removed and trimmed, or "" when there is none. commentPos gets
		/// the comment's start offset, or -1 when none is found. The token is left on the comment
		/// itself. For example, "// note" gives "note"; a bare "//" has under three characters and
		/// is returned as is.
		/// </summary>
		private string ParseForComments_HD11(IScanner scanner, ref Token token, out int commentPos)
		{
			commentPos = -1;
			while (token != Token.endOfSrcTkn)
			{
				if (token == Token.commentTkn)
				{
					commentPos = scanner.GetTokenStart();
					string comment = scanner.GetTokenText();
					if (comment.Length >= 3 && comment.Substring(0, 2) == "//")
					{
						comment = comment.Substring(2);
					}

					return comment.Trim();
				}

				token = scanner.GetToken(true);
			}
			return "";
		}

		/// <summary>
		/// The statement is always cut from offset 0 up to the first colon, comment or end, then
		/// trimmed. It therefore includes any tokens the caller read before. For example, "A + B :
		/// fmt" gives statement "A + B", and format parsing starts at the colon.
		/// </summary>
		private bool TryParseExpression_HD11(out Field field, ref Token token, FieldReader.FieldParserTools tools)
		{
			var exprStart = ParseToColonOrEnd(ref token, tools._scanner);

			var exprField = new ExpressionField(tools._fieldID);
			field = exprField;

			exprField.Statement = tools._scanner.GetSourceText()
				.Substring(0, exprStart).Trim();

			return CompleteMergeFieldParse_HD11(exprField, ref token, tools);
		}

		/// <summary>
		/// Returns the start offset of the colon or comment that stops the scan, or the source
		/// length at the end. If the current token is already a stop token, nothing is read.
		/// </summary>
		private int ParseToColonOrEnd(ref Token token, IScanner scanner)
		{
			while (token != Token.colonTkn && token != Token.endOfSrcTkn && token != Token.commentTkn)
			{
				token = scanner.GetToken(true);
			}
			if (token != Token.endOfSrcTkn)
			{
				return scanner.GetTokenStart();
			}
			return scanner.GetSourceText().Length;
		}

		/// <summary>
		/// Without a colon the field gets only the variable name. With one, the remaining segments
		/// supply pad info, member text and format.
		/// </summary>
		private bool TryParseMCVariable_HD11(out Field field, string variableName, ref Token token, FieldReader.FieldParserTools tools)
		{
			MultipleChoiceField mcField = new MultipleChoiceField(tools._fieldID);
			field = mcField;

			mcField.VariableName = variableName;

			if (token == Token.colonTkn)
			{
				ParseMultipleChoiceFieldParms_HD11(tools._scanner, ref token, mcField);
			}

			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// Without a '(' the field gets only its name. With one, the parenthesized text is
		/// captured, split into top-level arguments and padded to the declared count. The token
		/// then left is the one after ')', so a colon format such as "Total(a, b):fmt" is still
		/// parsed.
		/// </summary>
		private bool TryParseCompVariable_HD11(out Field field, string variableName, ref Token token, FieldReader.FieldParserTools tools, ComputedVariable compVar, IScanner scanner)
		{
			ComputationField compField = new ComputationField(tools._fieldID);

			compField.VariableName = variableName;
			string localCommentFragment = string.Empty;
			List<string> parameterList = new List<string>();
			if (token == Token.leftParenTkn)
			{
				localCommentFragment = GetParameters(scanner, ref token);
				SplitParameterList(parameterList, compVar, localCommentFragment);
				UpdateFieldParameterList(compField, parameterList, compVar.Parameters);
			}

			field = compField;
			return CompleteMergeFieldParse_HD11(compField, ref token, tools);
		}

		/// <summary>
		/// The field name must be an identifier; otherwise an error is recorded. One further token
		/// is read in both cases, so a following colon can start a format.
		/// </summary>
		private bool TryParsePersonalInfo_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			PersonalInfoField personalInfoField = new PersonalInfoField(tools._fieldID);
			field = personalInfoField;
			Token token = tools._scanner.GetToken(true);
			if (token != Token.identTkn)
			{
				personalInfoField.SetLastError("Incorrect syntax for a personal information field.");
			}
			else
			{
				personalInfoField.Name = tools._scanner.GetTokenText();
			}

			token = tools._scanner.GetToken(true);
			return CompleteMergeFieldParse_HD11(personalInfoField, ref token, tools);
		}

		/// <summary>
		/// Unlike the other parsers, it does not call CompleteFieldParse. The field gets no
		/// comment, validation or initial text here, and the result is always true.
		/// </summary>
		private bool TryParseImageVariable(out Field field, string variableName, FieldReader.FieldParserTools tools)
		{
			var imageVariableField = new ImageVariableField(tools._fieldID);
			imageVariableField.VariableName = variableName;
			field = imageVariableField;
			return true;
		}

		/// <summary>
		/// Used for variable types that TryParseField's switch does not name. The field carries
		/// only the variable name plus any colon format.
		/// </summary>
		private bool TryParseRegVariable_HD11(out Field field, string variableName, CompType varType, ref Token token, FieldReader.FieldParserTools tools)
		{
			TextualVariableField tvField = new TextualVariableField(tools._fieldID);
			tvField.VariableName = variableName;
			field = tvField;

			return CompleteMergeFieldParse_HD11(tvField, ref token, tools);
		}

		/// <summary>
		/// Builds a MultiSelectField for a MultiSelectVariable and a SelectionField otherwise. A
		/// column may follow as '.' plus an identifier, for example "Parties.Name" gives column
		/// "Name". Anything other than a colon, comment or end after that gives a null field and
		/// false, and the caller decides what to try next.
		/// </summary>
		private bool TryParseSelectionVariable(out Field field, Variable variable, ref Token token, FieldReader.FieldParserTools tools)
		{
			SelectionField sField = variable is MultiSelectVariable
				? new MultiSelectField(tools._fieldID) : new SelectionField(tools._fieldID);

			var variableName = variable.Name;

			sField.VariableName = variableName;

			if (token == Token.periodTkn)
			{
				token = tools._scanner.GetToken(true);
				if (token != Token.identTkn)
				{
					sField.SetLastError("Incorrect syntax for Selection ColumnName field.");
				}
				else
				{
					sField.MergeSelectionColumnName = tools._scanner.GetTokenText();
				}
				token = tools._scanner.GetToken(true);
			}
			else if (token >= Token.punctBeginDotCmdTkn && token <= Token.mergeParagraphReverseDotCmdTkn)
			{
				// The dot-command token is the period and column scanned together, so its first
				// character is dropped. For example, a five-character token starting at offset 10
				// gives the four characters at offsets 11 to 14.
				sField.MergeSelectionColumnName = tools._scanner.GetSourceText().Substring(tools._scanner.GetTokenStart() + 1, tools._scanner.GetTokenText().Length - 1);
				token = tools._scanner.GetToken(true);
			}

			if (token != Token.endOfSrcTkn && token != Token.commentTkn && token != Token.colonTkn)
			{
				// This field could have really been an expression (mistyped, for example):
				field = null;
				return false;
			}

			field = sField;
			// Multi-select fields take pad info plus up to two formats; single selections use the
			// ordinary merge format path.
			return variable is MultiSelectVariable ? CompleteMultiSelectField(sField as MultiSelectField, ref token, tools) : CompleteMergeFieldParse_HD11(sField, ref token, tools);
		}

		/// <summary>
		/// After a colon, the method saves the scan position and tries pad info; without pad info
		/// it rewinds so the same segment is read again as a format. Formats are parsed only when
		/// present. It then rewinds to the start of the format section and reads one ordinary
		/// token, so that the comment search rescans that text with the normal tokenizer.
		/// </summary>
		private bool CompleteMultiSelectField(MultiSelectField msField, ref Token token, FieldReader.FieldParserTools tools)
		{
			if (token == Token.colonTkn)
			{
				int backup = tools._scanner.GetScanPosition();
				token = GetNextFormatToken(tools._scanner);
				bool bHasFormat;
				if (!ParsePadInfo_HD11(tools._scanner, ref token, msField, out bHasFormat))
				{
					tools._scanner.SetScanPosition(backup);
				}

				if (bHasFormat)
				{
					backup = tools._scanner.GetScanPosition();
					ParseMultiSelectFormats(tools._scanner, ref token, msField);
				}

				tools._scanner.SetScanPosition(backup);
				token = tools._scanner.GetToken(true);
			}

			return CompleteFieldParse(msField, tools, ref token);
		}

		/// <summary>
		/// Mirrors TryParseSelectionVariable for fixed tables, storing the column in
		/// MergeColumnName and always producing a TableVariableField.
		/// </summary>
		private bool TryParseTableVariable(out Field field, Variable variable, ref Token token, FieldReader.FieldParserTools tools)
		{
			var variableName = variable.Name;

			TableVariableField tblField = new TableVariableField(tools._fieldID);

			tblField.VariableName = variableName;

			if (token == Token.periodTkn)
			{
				token = tools._scanner.GetToken(true);
				if (token != Token.identTkn)
				{
					tblField.SetLastError("Incorrect syntax for Selection ColumnName field.");
				}
				else
				{
					tblField.MergeColumnName = tools._scanner.GetTokenText();
				}
				token = tools._scanner.GetToken(true);
			}
			else if (token >= Token.punctBeginDotCmdTkn && token <= Token.mergeParagraphReverseDotCmdTkn)
			{
				// As for selections, the first character of the dot-command token is dropped to
				// give the column name.
				tblField.MergeColumnName = tools._scanner.GetSourceText().Substring(tools._scanner.GetTokenStart() + 1, tools._scanner.GetTokenText().Length - 1);
				token = tools._scanner.GetToken(true);
			}

			if (token != Token.endOfSrcTkn && token != Token.commentTkn && token != Token.colonTkn)
			{
				// This field could have really been an expression (mistyped, for example):
				field = null;
				return false;
			}

			field = tblField;
			return CompleteTableVariableField(tblField, ref token, tools);
		}

		/// <summary>
		/// Uses the same save, try pad info, rewind sequence as CompleteMultiSelectField, with list
		/// formats stored on the table field.
		/// </summary>
		private bool CompleteTableVariableField(TableVariableField tblField, ref Token token, FieldReader.FieldParserTools tools)
		{
			if (token == Token.colonTkn)
			{
				int backup = tools._scanner.GetScanPosition();
				token = GetNextFormatToken(tools._scanner);
				bool bHasFormat;
				if (!ParsePadInfo_HD11(tools._scanner, ref token, tblField, out bHasFormat))
				{
					tools._scanner.SetScanPosition(backup);
				}

				if (bHasFormat)
				{
					backup = tools._scanner.GetScanPosition();
					ParseTableVariableFormats(tools._scanner, ref token, tblField);
				}

				tools._scanner.SetScanPosition(backup);
				token = tools._scanner.GetToken(true);
			}

			return CompleteFieldParse(tblField, tools, ref token);
		}

		/// <summary>
		/// Only a colon starts format parsing, and every textual merge field goes through this path
		/// before CompleteFieldParse.
		/// </summary>
		private bool CompleteMergeFieldParse_HD11(TextualField mergeField, ref Token token, FieldReader.FieldParserTools tools)
		{
			if (token == Token.colonTkn)
			{
				ParseFieldParms_HD11(tools._scanner, ref token, mergeField);
			}

			return CompleteFieldParse(mergeField, tools, ref token);
		}

		/// <summary>
		/// The name comes from the token after the keyword. If a colon follows, the raw text from
		/// just after it to a comment, or to the end, is trimmed and becomes the repeat suffix. For
		/// example, ":F:&gt;A // c" gives "F:&gt;A", which GetRepeatFieldProperties then splits.
		/// </summary>
		private bool TryParseRepeat_HD11(out Field field, FieldReader.FieldParserTools tools)
		{
			Field returnedField = null;
			var repeatField = new RepeatField(tools._fieldID);
			returnedField = repeatField;

			Token token = tools._scanner.GetToken(true);
			var variableName = tools._scanner.GetTokenText();

			token = tools._scanner.GetToken(true);

			string szFormat = "";

			if (token == Token.colonTkn)
			{
				// Offsets are taken from the raw source so that colons inside the suffix survive
				// for GetRepeatFieldProperties to split.
				int iFormatBegin = tools._scanner.GetScanPosition();
				int iFormatEnd = 0;
				token = tools._scanner.GetToken(true);

				while (token != Token.endOfSrcTkn)
				{
					if (token == Token.commentTkn)
					{
						iFormatEnd = tools._scanner.GetTokenStart();
						break;
					}

					token = tools._scanner.GetToken(true);
				}

				string szSourceText = tools._scanner.GetSourceText();
				// An iFormatEnd of 0 means no comment was found, so the suffix runs to the end of
				// the text.
				if (iFormatEnd > 0)
				{
					szFormat = szSourceText.Substring(iFormatBegin, iFormatEnd - iFormatBegin);
				}
				else
				{
					szFormat = szSourceText.Substring(iFormatBegin);
				}

				szFormat = szFormat.Trim();
			}

			GetRepeatFieldProperties(ref szFormat, out bool ascending1,
				out string sortVariable1, out bool ascending2, out string sortVariable2,
				out string filterByComputation, out bool sortFirst);

			repeatField.ComponentName = variableName;
			repeatField.RepeatFormat = szFormat;
			repeatField.SortByComponentName1 = sortVariable1;
			repeatField.SortByComponentName2 = sortVariable2;
			repeatField.Ascending1 = ascending1;
			repeatField.Ascending2 = ascending2;
			repeatField.FilterByComponentName = filterByComputation;
			repeatField.SortFirst = sortFirst;

			field = returnedField;
			return CompleteFieldParse(field, tools, ref token);
		}

		/// <summary>
		/// The first colon segment is tried as pad info. On failure the scanner rewinds so the
		/// segment is read again as the format. A format is parsed only when pad info was absent or
		/// was followed by another colon.
		/// </summary>
		private void ParseFieldParms_HD11(IScanner scanner, ref Token token, TextualField mergeField)
		{
			int backup = scanner.GetScanPosition();
			token = GetNextFormatToken(scanner);
			bool bHasFormat;
			if (!ParsePadInfo_HD11(scanner, ref token, mergeField, out bHasFormat))
			{
				scanner.SetScanPosition(backup);
			}

			if (bHasFormat)
			{
				ParseFormat_HD11(scanner, ref token, mergeField);
			}
		}

		private void ParseFormat_HD11(IScanner scanner, ref Token token, TextualField mergeField)
		{
			ParseFormat_HD11(scanner, ref token, out string format, out bool isNonbreaking);
			mergeField.FormatName = format;
			mergeField.IsNonbreaking = isNonbreaking;
		}

		/// <summary>
		/// FormatUtil.GetPadInfo decides whether the unescaped segment is pad info. On success, a
		/// space fill is stored as '\0', a true align becomes Right, and the next format token is
		/// read; bHasFormat then says whether another colon follows. Unlike ExtractPadParameters,
		/// this path maps a space fill to '\0'.
		/// </summary>
		private bool ParsePadInfo_HD11(IScanner scanner, ref Token token, TextualField mergeField, out bool bHasFormat)
		{
			bHasFormat = true;
			if (FormatUtil.GetPadInfo(GetFormatTokenText(scanner), out char fillChar, out int width, out bool align, out string unansweredText, out string fontName))
			{
				mergeField.FontName = fontName;
				mergeField.FillCharacter = fillChar == ' ' ? '\0' : fillChar;
				mergeField.Alignment = align ? TextualField.Align.Right : TextualField.Align.Left;
				mergeField.UnansweredText = unansweredText;
				mergeField.FieldWidth = width;
				token = GetNextFormatToken(scanner);
				bHasFormat = token == Token.colonTkn;
				return true;
			}

			return false;

		}

		/// <summary>
		/// The format is the raw source from the scan position before the next token up to a
		/// comment or the end, trimmed and unescaped. For example, a remainder " fmt* // c" gives
		/// "fmt*" with isNonbreaking true. The star is kept in the returned string.
		/// </summary>
		private void ParseFormat_HD11(IScanner scanner, ref Token token, out string format, out bool isNonbreaking)
		{
			isNonbreaking = false;
			var backup = scanner.GetScanPosition();
			var formatEnd = 0;
			token = scanner.GetToken(true);
			// A comment search bounds the format, and a comment at offset 0 is treated the same as
			// no comment.
			ParseForComments_HD11(scanner, ref token, out int commentPos);
			if (commentPos > 0)
			{
				formatEnd = commentPos;
			}
			var text = scanner.GetSourceText();
			if (formatEnd > 0)
			{
				format = text.Substring(backup, formatEnd - backup);
			}
			else
			{
				format = text.Substring(backup);
			}

			format = format.Trim();

			format = FormatUtil.UnescapeFormatString(format);

			if (format.Length > 0 && format[format.Length - 1] == '*')
			{
				isNonbreaking = true;
			}
		}

		/// <summary>
		/// The first segment becomes FormatName. If a colon follows it, the next segment becomes
		/// MergeSelectionListFormat. For example, "X:Y" gives "X" and "Y".
		/// </summary>
		private void ParseMultiSelectFormats(IScanner scanner, ref Token token, MultiSelectField msField)
		{
			token = GetNextFormatToken(scanner);

			bool bHasMore = ParseSingleFormat_HD11(scanner, ref token, out string format, out bool isNonbreaking);
			msField.FormatName = FormatUtil.UnescapeFormatString(format.Trim());
			msField.IsNonbreaking = isNonbreaking;
			if (bHasMore)
			{
				ParseSingleFormat_HD11(scanner, ref token, out format, out isNonbreaking);
				msField.MergeSelectionListFormat = FormatUtil.UnescapeFormatString(format.Trim());
			}
		}

		/// <summary>
		/// Same layout as the multi-select formats, storing the second segment in MergeListFormat.
		/// </summary>
		private void ParseTableVariableFormats(IScanner scanner, ref Token token, TableVariableField field)
		{
			token = GetNextFormatToken(scanner);

			bool morePresent = ParseSingleFormat_HD11(scanner, ref token, out string format, out bool isNonbreaking);
			field.FormatName = FormatUtil.UnescapeFormatString(format.Trim());
			field.IsNonbreaking = isNonbreaking;
			if (morePresent)
			{
				ParseSingleFormat_HD11(scanner, ref token, out format, out isNonbreaking);
				field.MergeListFormat = FormatUtil.UnescapeFormatString(format.Trim());
			}
		}

		/// <summary>
		/// A colon as the current token means an empty segment: the format is "", the scanner moves
		/// past the colon and the result is true. Otherwise the method takes the token text and
		/// returns true only when a colon follows it, stepping past that colon. In that case a
		/// trailing '*' sets isNonbreaking.
		/// </summary>
		private bool ParseSingleFormat_HD11(IScanner scanner, ref Token token, out string format, out bool isNonbreaking)
		{
			isNonbreaking = false;
			if (token == Token.colonTkn)
			{
				format = "";
				token = GetNextFormatToken(scanner);
				return true;
			}

			format = scanner.GetTokenText();
			token = GetNextFormatToken(scanner);
			if (token == Token.colonTkn)
			{
				token = GetNextFormatToken(scanner);

				if (format.Length > 0 && format[format.Length - 1] == '*')
				{
					isNonbreaking = true;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Collects every colon-separated segment as raw source text. Each segment runs from the
		/// end of the previous token to the end of an identifier token, the end of the source, or
		/// the start of any other token, and is then unescaped. The first segment counts as pad
		/// info only if FormatUtil accepts it. The next is the member text and the one after is the
		/// format. For example, ["Text", "Fmt*"] without pad info gives member "Text", format "Fmt"
		/// and nonbreaking.
		/// </summary>
		private void ParseMultipleChoiceFieldParms_HD11(IScanner scanner, ref Token token, MultipleChoiceField mergeField)
		{
			List<string> textExpressionList = new List<string>();

			do
			{
				int start = scanner.GetTokenEnd();
				token = GetNextFormatToken(scanner);
				int end;
				if (token == Token.identTkn || token == Token.identTkn)
				{
					end = scanner.GetTokenEnd();
				}
				else if (token == Token.endOfSrcTkn)
				{
					end = scanner.GetSourceText().Length;
				}
				else
				{
					end = scanner.GetTokenStart();
				}
				var textExpression = scanner.GetSourceText().Substring(start, end - start);
				textExpression = FormatUtil.UnescapeFormatString(textExpression);
				textExpressionList.Add(textExpression);

				// Skip the rest of the tokens.
				while (token != Token.colonTkn && token != Token.endOfSrcTkn && token != Token.commentTkn)
				{
					token = GetNextFormatToken(scanner);
				}
			}
			while (token != Token.endOfSrcTkn && token != Token.commentTkn);

			// The first parm might be a pad info set.

			int i = textExpressionList.Count > 0 && ExtractPadParameters(textExpressionList[0], mergeField) ? 1 : 0;

			// Get the member text and format in their intended order.
			string memberTextExpression = string.Empty;
			// Segments beyond pad info, member text and format are ignored.
			string formatExpression = string.Empty;
			if (textExpressionList.Count > i)
			{
				memberTextExpression = textExpressionList[i++];
			}
			if (textExpressionList.Count > i)
			{
				formatExpression = textExpressionList[i];
			}

			mergeField.MergeTextComponentName = memberTextExpression;
			bool isNonbreaking = false;
			// Unlike ParseFormat_HD11, this removes the trailing '*' from the stored format after
			// noting it.
			if (formatExpression.Length > 0 && formatExpression[formatExpression.Length - 1] == '*')
			{
				isNonbreaking = true;
				formatExpression = formatExpression.Substring(0, formatExpression.Length - 1);
			}
			mergeField.FormatName = formatExpression;
			mergeField.IsNonbreaking = isNonbreaking;
		}

		/// <summary>
		/// Same as the pad handling in ParsePadInfo_HD11, but the fill character is stored exactly
		/// as returned, and the result says whether the text was pad info.
		/// </summary>
		private bool ExtractPadParameters(string padInfo, TextualVariableField mergeField)
		{
			string unansweredText = string.Empty, fontName = string.Empty;
			bool succeeded = FormatUtil.GetPadInfo(padInfo, out char fillChar, out int width,
				out bool align, out unansweredText, out fontName);
			if (succeeded)
			{
				mergeField.FontName = fontName;
				mergeField.FillCharacter = fillChar;
				mergeField.Alignment = align ? TextualField.Align.Right : TextualField.Align.Left;
				mergeField.UnansweredText = unansweredText;
				mergeField.FieldWidth = width;
			}
			return succeeded;
		}

		/// <summary>
		/// Returns the raw parenthesized text, parentheses included, and leaves the token after the
		/// closing parenthesis.
		/// </summary>
		private string GetParameters(IScanner scanner, ref Token token)
		{
			return GetBlock(scanner, ref token, Token.leftParenTkn, Token.rightParenTkn);
		}

		/// <summary>
		/// Fills one slot per argument or per declared parameter, whichever count is larger, with
		/// missing arguments set to "". For example, 3 declared and 1 given gives [a, "", ""],
		/// while 1 declared and 2 given keeps both.
		/// </summary>
		private void UpdateFieldParameterList(ComputationField field, List<string> parameterList, CompParametersDef compParametersDefs)
		{
			field.Parameters.Clear();
			var count = Math.Max(compParametersDefs.Count, parameterList.Count);

			for (int i = 0; i < count; i++)
			{
				field.Parameters.Add(i < parameterList.Count ? parameterList[i] : string.Empty);
			}
		}

		/// <summary>
		/// Rescans the block text with a new scanner and cuts arguments at commas at paren depth 1
		/// and at the closing parenthesis, trimming each with Util.TrimExpression. For example,
		/// "(a, f(b, c))" gives "a" and "f(b, c)". Empty "()" gives one empty argument. Text not
		/// starting with '(' gives none.
		/// </summary>
		private void SplitParameterList(List<string> parameterList, ComputedVariable compVar, string parametersAsString)
		{
			int parenCount, tokenStart;
			string source, arg;
			int paramCount;
			Token token;
			IScanner parserScanner = null;

			parameterList.Clear();

			if (!string.IsNullOrEmpty(parametersAsString))
			{
				source = parametersAsString;
				paramCount = 0;

				if (compVar != null && compVar.HasParameters())
				{
					// We don't do anything with the number of expected parameters.
					compVar.GetParamsCount();
				}

				parserScanner = ScannerFactory.CreateTextScanner(source);
				token = parserScanner.GetToken(true);

				if (token == Token.leftParenTkn)
				{
					parenCount = 1;
					tokenStart = parserScanner.GetTokenStart() + 1;
					token = parserScanner.GetToken(true);
					// Stops at the end of the text or once the outer parenthesis closes, so
					// anything after the matching ')' is ignored.
					while (token != Token.endOfSrcTkn && (parenCount > 0 && paramCount < Int32.MaxValue))
					{
						if (token == Token.leftParenTkn)
						{
							parenCount++;
						}
						else if (token == Token.rightParenTkn)
						{
							parenCount--;
						}
						if ((token == Token.commaTkn && parenCount == 1) ||
							(token == Token.rightParenTkn && parenCount == 0))
						{
							arg = source.Substring(tokenStart, parserScanner.GetTokenStart() - tokenStart);
							arg = Util.TrimExpression(arg);
							parameterList.Add(arg);
							paramCount++;
							// The next argument starts one character past the separating comma.
							tokenStart = parserScanner.GetTokenStart() + 1;
						}

						token = parserScanner.GetToken(true);
					}
				}
			}
		}

		/// <summary>
		/// Starting on an opening delimiter, counts nesting and returns the source text from that
		/// delimiter through its match, leaving the token after it. For example, "F(a(b))x" gives
		/// "(a(b))" with the token on x. An unclosed block runs to the end of the text.
		/// </summary>
		private string GetBlock(IScanner scanner, ref Token token, Token leftTkn, Token rightTkn)
		{
			var count = 1;
			var blockStart = scanner.GetTokenStart();
			int end;
			var block = "";
			token = scanner.GetToken(true);

			while (token != Token.endOfSrcTkn)
			{
				if (token == leftTkn)
				{
					count++;
				}
				else if (token == rightTkn)
				{
					count--;
				}
				token = scanner.GetToken(true);
				if (count == 0 || token == Token.endOfSrcTkn)
				{
					block = scanner.GetSourceText();
					// Cutting at the next token's start keeps the closing delimiter and any
					// whitespace after it.
					end = token == Token.endOfSrcTkn ? block.Length : scanner.GetTokenStart();
					block = block.Substring(blockStart, end - blockStart);
					break;
				}
			}

			return block;
		}
		#endregion
	}
}
