/*
 * Writes text and fields into the form being assembled, rewrites newlines inside merge text, and
 * reads cells from table-like components (fixed tables, table variables and repeated dialogs) to
 * look up keys and detect duplicate keys. Fixed-table cell text is parsed by the same parser: each
 * cell parse saves the scanner, current token and component context, parses the cell, then
 * restores them so the enclosing parse can resume. GetTableCell and GetTableRowCount are the
 * common way ValidateKey reads every table kind, while GetKeyFields and GetTableVarKeyRecords
 * supply HasNoIndexConflicts. The repeat-index helpers turn the active repeat levels into a
 * RepeatPtrStack used to address repeated answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvmeDex.Core.Assembler.Exceptions;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Parsers
{
	internal abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
	{
		private static void InsertFormText(IFormProc formProc, string text, bool bInsBefEOP = false, string fontName = null)
		{
			// Graphic form procs take the text unchanged; only text form procs get the period
			// merging below.
			if (formProc.GetClass() == FORMPROC_CLASS.FC_GRAPHIC)
			{
				formProc.Insert(text);
			}
			else
			{
				var textFormProc = (ITextFormProc)formProc;
				int nLen = text.Length;
				// A trailing period is dropped when the form already has a period next, so a
				// single period remains. For example, inserting "etc." in front of "." inserts
				// "etc" and then reads past the existing period. A lone "." (length 1) is never
				// trimmed.
				if ((nLen > 1) && (text[nLen - 1] == '.'))
				{
					char ch;
					if ((textFormProc.PeekAtNextCode(out ch) == TEXT_CODE._ASC) && (ch == '.'))
					{
						textFormProc.Insert(text.Substring(0, nLen - 1), bInsBefEOP, fontName);
						// Advancing past the existing period leaves the insertion point after it,
						// as it would be after a normal insert.
						textFormProc.ReadNextCode();
						return;
					}
				}
				textFormProc.Insert(text, bInsBefEOP, fontName);
			}
		}


		/// <summary>
		/// Rebuilds indices from scratch: it finds the deepest repeat level whose variable list
		/// contains the variable, then pushes one index per level from 0 up to that level. For
		/// example, with levels 0..2 and the variable found at level 1, it pushes the current
		/// indices of levels 0 and 1. If no level contains it, indices is left empty.
		/// </summary>
		private void GetRepeatIndices(Variable variable, RepeatDataStack repeatDataStack, RepeatPtrStack indices)
		{
			// empty the stack
			while (indices.Pop())
			{
			}

			// find the first level where var is repeated
			int i;
			// Scanning from the top of the stack downward means the innermost matching level
			// decides how many indices are pushed.
			for (i = repeatDataStack.GetTopOfStack(); i >= 0; i -= 1)
			{
				REPEAT_DATA_STRUCT rData = repeatDataStack.GetLevelData(i);
				if (rData._repeatVarList != null && HasVar(rData._repeatVarList, variable, true))
					break;
			}
			if (i != -1)
			{
				// push index records
				for (int j = 0; j <= i; j += 1)
				{
					indices.Push();
					indices.SetTopRepeatPtr(repeatDataStack.GetLevelNdx(j));
				}
			}
		}


		/// <summary>
		/// When no indices are supplied, those of the current repeat context are computed first, so
		/// callers only pass indices to address a specific instance.
		/// </summary>
		private AnsweredStatus Answered(Variable comp, RepeatPtrStack indexInfo = null, string recordFieldName = null, BoolRef pbEmptyDlg = null, bool bForMaxAnswer = false)
		{
			var curIndices = new RepeatPtrStack();
			if (indexInfo == null)
			{
				// get answer indices
				GetRepeatIndices(comp, curIndices);
				// check answer
				indexInfo = curIndices;
			}

			return Answered(comp, indexInfo, recordFieldName, _ansSet, this, false, pbEmptyDlg, bForMaxAnswer);
		}

		/// <summary>
		/// Parses the merge text into a temporary text form proc, marks each lone newline (one not
		/// followed by another) as a single newline unless it sits on a field holding a dot command
		/// that produces no output, and, if anything changed, writes the stripped form text back
		/// into mergeText.
		/// </summary>
		private void ScrubMergeText(ref string mergeText)
		{
			_textResolved = false;
			if (_formProcFactory == null)
			{
				_formProcFactory = CFormProcFactory.CreateFormProcFactory();
			}
			if (_formProcFactory != null)
			{
				ITextFormProc formProc = _formProcFactory.CreateFormProcFromString(mergeText, false);
				if (formProc != null)
				{
					// save scan position (use this to parse SINGLE_NEWLINE dot command in mergeText)
					IScanner scanner = _scanner;
					// The scanner and token are saved because dot-command parsing below overwrites
					// both; they are restored before the form proc is freed.
					Token token = _token;
					// Clearing the scanner makes the text scanner get created lazily, only when a
					// field is actually met.
					_scanner = null;
					bool textModified = false;

					char ch;
					var fc = formProc.ReadNextCode(out ch);
					while (fc != TEXT_CODE._EOF)
					{
						if (fc == TEXT_CODE._HRT)
						{
							// For two or more newlines in a row, the next one is consumed here, so
							// only a newline standing alone gets transformed.
							if (formProc.PeekAtNextCode() == TEXT_CODE._HRT)
							{
								// this handles case where CH_SINGLE_NEWLINE occurs two or more times in a row
								fc = formProc.ReadNextCode(out ch);
							}
							else
							{
								// Stepping back puts the form proc on the newline so IsField and
								// GetFieldText examine the code at that position.
								formProc.ReadPrevCode();
								bool bInserted = true;
								string fieldText;
								if (formProc.IsField() && formProc.GetFieldText(out fieldText))
								{
									if (_scanner == null)
									{
										_scanner = ScannerFactory.CreateTextScanner("");
									}
									if (_scanner != null)
									{
										SetScanSourceText(fieldText);
										GetNextToken(true);
										string newFieldText;
										if (IsTokenDotCmd() && ParseDotCommand(out newFieldText))
										{
											// A dot command that leaves the scanner at end of
											// source or on whitespace produced nothing; the field
											// is skipped and the newline stays as a normal one.
											if ((_token == Token.endOfSrcTkn) ||
												(_token == Token.whiteSpaceTkn))
											{
												// if it is one of these dot commands we would have done nothing; treat these as a normal CR
												formProc.MoveToFieldEnd();
												bInserted = false;
											}
										}
									}
								}
								if (bInserted)
								{
									formProc.ReadNextCode(out ch);

									// transform newline char to WP_SINGLE_NEWLINE char
									formProc.Insert(TEXT_CODE._HRT);
									textModified = true;
								}
							}
						}
						fc = formProc.ReadNextCode(out ch);
					}

					if (textModified)
					{
						// get modified text
						var textBuffer = new StringBuilder();
						// The text is read back from the start by repeated StripFile calls until
						// one returns 0, appending each chunk.
						formProc.Reset();
						while (true)
						{
							string text;
							int contStripping = formProc.StripFile(out text);
							if (contStripping == 0)
							{
								break;
							}
							else
							{
								textBuffer.Append(text);
							}
						}
						mergeText = textBuffer.ToString();
					}

					// restore scan position
					_scanner = scanner;
					_token = token;

					_formProcFactory.FreeFormProc(formProc);
				}
			}
		}

		private void InsertFormText(string text, bool bInsBefEOP = false, string fontName = null)
		{
			// After inserting, hidden-field insert mode gets an empty hidden field, so each
			// inserted text piece is followed by one.
			Logger.Log.InsertFormText(text);
			InsertFormText(_formProc, text, bInsBefEOP, fontName);
			if (InHiddenFieldInsertMode())
			{
				InsertHiddenFormField(string.Empty);
			}
		}

		private void InsertFormField(string text, bool insertHardReturn = false)
		{
			InsertFormField((ITextFormProc)_formProc, text, insertHardReturn);
		}

		private void InsertHiddenFormField(string text)
		{
			((ITextFormProc)_formProc).InsertHiddenField(text);
		}

		/// <summary>
		/// Prefixes each character found in szCharsToEsc, and the escape character itself, with
		/// cEscChar. For example, with "{}" and '\', "a{b\" becomes "a\{b\\". Escaping the escape
		/// character keeps the result unambiguous.
		/// </summary>
		private static void EscapeChars(ref string psText, string szCharsToEsc, char cEscChar)
		{
			var szNew = new StringBuilder();
			for (int i = 0; i < psText.Length; i += 1)
			{
				int nCharsToEscNdx = 0;
				while (nCharsToEscNdx < szCharsToEsc.Length && szCharsToEsc[nCharsToEscNdx] != psText[i])
				{
					nCharsToEscNdx += 1;
				}
				if (nCharsToEscNdx < szCharsToEsc.Length || psText[i] == cEscChar)
				{
					szNew.Append(cEscChar);
				}
				szNew.Append(psText[i]);
			}
			psText = szNew.ToString();
		}

		private Value ParseStaticTextDataCell(string cellText, RecordFieldDef fieldDef)
		{
			return new TextValue(cellText);
		}

		/// <summary>
		/// Cell text containing fields is parsed as text markup; null is returned when that parse
		/// stops the overall parse.
		/// </summary>
		private Value ParseDynamicTextDataCell(string cellText, RecordFieldDef fieldDef)
		{
			string text = ParseText(cellText, null, true);
			if (ContParsing() == false)
			{
				return null;
			}
			else
			{
				return new TextValue(text);
			}
		}

		/// <summary>
		/// Key cells of non-text type must hold exactly one literal of the field's type. A blank
		/// cell is unanswered; on any error SetError is called and null is returned, because value
		/// stays null.
		/// </summary>
		private Value ParseNonTextKeyDataCell(string cellText, RecordFieldDef fieldDef)
		{
			Value value = null;
			// The error message follows the field type: Number and Date get their own messages,
			// and any other type gets the true/false message.
			string error = fieldDef.Type == ValType.Number ? Resources.LITERAL_NUMBER_EXPECTED :
				fieldDef.Type == ValType.Date ? Resources.LITERAL_DATE_EXPECTED : Resources.LITERAL_TRUEFALSE_EXPECTED;
			if (string.IsNullOrWhiteSpace(cellText))
			{
				value = new UnansweredValue();
				return value;
			}
			Value tValue = null;
			// get rid of the old scanner and store the current token
			IScanner tScanner = _scanner;
			Token tToken = _token;

			// reset current scanner
			_scanner = ScannerFactory.CreateTextScanner(cellText);

			LocalValues tLocalVals = _localVals;
			IScriptComponent tScriptComp = _scriptComp;
			IOptionSourceComponent tOptSrcComp = _optSrcComp;
			Component[] tOptSrcCompLocation = _optSrcCompLocation;
			HashSet<int> tOptSrcCompColumns = _optSrcCompColumns;
			Value tCompVarResult = _compVarResult;
			ValType tCompVarType = _compVarType;
			// The local-value and option-source context is cleared so the cell is parsed without
			// the surrounding component's context, and the result type is set to the field's type.
			_localVals = null;
			_scriptComp = null;
			_optSrcComp = null;
			_optSrcCompLocation = null;
			_optSrcCompColumns = null;
			_compVarResult = new UnansweredValue();
			_compVarType = fieldDef.Type;
			GetNextToken(true);
			ScriptRange fileRange = GetTokenRange();
			switch (_token)
			{
				case Token.decimalTkn:
					tValue = DecimalLitOperand();
					if (tValue != null)
					{
						// Literal type must equal field type exactly, so an integer literal such
						// as 12 in a Date field gives the type error.
						if (tValue.Type() != fieldDef.Type)
						{
							SetError(error, fileRange);
						}
						else
						{
							value = tValue;
						}
					}
					break;

				case Token.integerTkn:
					tValue = IntegerLitOperand();
					if (tValue != null)
					{
						if (tValue.Type() != fieldDef.Type)
						{
							SetError(error, fileRange);
						}
						else
						{
							value = tValue;
						}
					}
					break;

				case Token.trueTkn:
				case Token.falseTkn:
					tValue = BooleanLitOperand();
					if (tValue != null)
					{
						if (tValue.Type() != fieldDef.Type)
						{
							SetError(error, fileRange);
						}
						else
						{
							value = tValue;
						}
					}
					break;

				// Any other first token, such as an identifier or a quoted string, is rejected for
				// a non-text key.
				default:
					SetError(error, fileRange);
					break;
			}

			// Anything left after the literal, as in "12 3", gives the single-literal error, even
			// if an error was already set.
			if (_token != Token.endOfSrcTkn)
			{
				SetError(Resources.LITERAL_SINGLE_EXPECTED, GetTokenRange());
			}

			// Restoration happens on every path, including errors, so the outer parse continues
			// with its own scanner and context.
			_localVals = tLocalVals;
			_scriptComp = tScriptComp;
			_optSrcComp = tOptSrcComp;
			_optSrcCompLocation = tOptSrcCompLocation;
			_optSrcCompColumns = tOptSrcCompColumns;
			_compVarResult = tCompVarResult;
			_compVarType = tCompVarType;

			// destroy the old scanner and restore
			_scanner = tScanner;
			_token = tToken;

			return value;
		}

		/// <summary>
		/// Non-key cells of non-text type may hold a full expression evaluated against the field's
		/// type, with the same save, clear and restore of parser state as key cells.
		/// </summary>
		private Value ParseNonTextExpressionDataCell(string cellText, RecordFieldDef fieldDef)
		{
			if (string.IsNullOrWhiteSpace(cellText))
			{
				return new UnansweredValue();
			}
			Value cellValue = null;
			// get rid of the old scanner and store the current token
			IScanner tScanner = _scanner;
			Token tToken = _token;

			// reset current scanner
			_scanner = ScannerFactory.CreateTextScanner(cellText);

			LocalValues tLocalVals = _localVals;
			IScriptComponent tScriptComp = _scriptComp;
			IOptionSourceComponent tOptSrcComp = _optSrcComp;
			Component[] tOptSrcCompLocation = _optSrcCompLocation;
			HashSet<int> tOptSrcCompColumns = _optSrcCompColumns;
			Value tCompVarResult = _compVarResult;
			ValType tCompVarType = _compVarType;
			_localVals = null;
			_scriptComp = null;
			_optSrcComp = null;
			_optSrcCompLocation = null;
			_optSrcCompColumns = null;
			_compVarResult = new UnansweredValue();
			_compVarType = fieldDef.Type;
			GetNextToken(true);
			GetTokenRange();
			cellValue = Expression(fieldDef.Type);
			// Trailing whitespace is allowed; any other token left after the expression is a
			// syntax error.
			while (ContParsing() && _token == Token.whiteSpaceTkn)
			{
				GetNextToken(true);
			}

			if (ContParsing() && _token != Token.endOfSrcTkn)
			{
				SetSyntaxError(Resources.DA_EXPECT_SCRIPT_END);
			}

			_localVals = tLocalVals;
			_scriptComp = tScriptComp;
			_optSrcComp = tOptSrcComp;
			_optSrcCompLocation = tOptSrcCompLocation;
			_optSrcCompColumns = tOptSrcCompColumns;
			_compVarResult = tCompVarResult;
			_compVarType = tCompVarType;

			// destroy the old scanner and restore
			_scanner = tScanner;
			_token = tToken;

			return cellValue;
		}

		/// <summary>
		/// Chooses how a fixed-table cell is parsed from whether its field is a key and its type.
		/// Blank key cells and key cells containing fields are errors that return null.
		/// </summary>
		private Value ParseFixedTableDataCell(string cellText, RecordFieldDef fieldDef)
		{
			Value value = null;
			if (fieldDef.IsKey && string.IsNullOrWhiteSpace(cellText))
			{
				SetError(Resources.KEY_EMPTY, NO_SCANNER_POS);
				return value;
			}
			if (fieldDef.Type == ValType.Text)
			{
				// The guillemet marks embedded fields, which need dynamic parsing; keys must be
				// fixed text, so they reject it.
				if (cellText.IndexOf('»') >= 0)
				{
					if (fieldDef.IsKey)
					{
						SetError(Resources.NO_FIELDS_IN_KEY, NO_SCANNER_POS);
						return value;
					}
					value = ParseDynamicTextDataCell(cellText, fieldDef);
				}
				else
				{
					// no guillemet => literal text
					value = ParseStaticTextDataCell(cellText, fieldDef);
				}
			}
			else
			{
				if (fieldDef.IsKey)
				{
					// non-text literal
					value = ParseNonTextKeyDataCell(cellText, fieldDef);
				}
				else
				{
					// non-text expression
					value = ParseNonTextExpressionDataCell(cellText, fieldDef);
				}
			}
			return value;
		}

		private void UpdateErrorText(string prefixMsg)
		{
			// The prefix is added only once the parse has stopped with error text, and never
			// twice, so an error passed back through more than one cell still reads with a single
			// location prefix.
			if (ContParsing() == false && string.IsNullOrEmpty(GetParseErrorText()) == false && GetParseErrorText().StartsWith(prefixMsg) == false)
			{
				SetParseErrorText(prefixMsg + GetParseErrorText());
			}
		}

		/// <summary>
		/// Parses one fixed-table cell inside its own parse context and prefixes any resulting
		/// error with the cell location. Nothing is parsed once parsing has stopped, and null is
		/// returned then.
		/// </summary>
		private Value ParseFixedTableDataCell(FixedTable fixedTable, Component[] location, int row, int col)
		{
			RecordFieldDef recordFieldDef = fixedTable.Fields[col];
			string cellText = fixedTable.GetCell(row, col);

			Value value = null;

			if (ContParsing())
			{
				if (PushFixedTableDataCellParseContext(fixedTable, location, row, col))
				{
					// NOTE: displayed row/col data is 1-based
					string prefixMsg = string.Format("Row {0}, Column '{1}': ", row + 1, fixedTable.Fields[col].Name);
					value = ParseFixedTableDataCell(cellText, recordFieldDef);
					// The context is popped before the error text is updated, so each successful
					// push is paired with one pop.
					PopParseContext();
					UpdateErrorText(prefixMsg);
				}
			}

			// return the parsed value
			return value;
		}

		/// <summary>
		/// Returns the named field of the record at the given row. A non-list value, an
		/// out-of-range row, a non-record entry or a missing field all give an unanswered value.
		/// </summary>
		private Value GetTableVariableCell(TableVariable tableVar, Value tableVal, int row, int col)
		{

			if (tableVal != null && tableVal.Type() == ValType.RecordList)
			{
				var recordListValue = (RecordListValue)tableVal;
				if (0 <= row && row < recordListValue.Count)
				{
					var recordValue = recordListValue[row] as RecordValue;
					if (recordValue != null)
					{
						string fieldName = tableVar.Fields[col].Name;
						RecordFieldValue recordFieldValue = null;
						if (recordValue.TryGetFieldRecordValue(fieldName, out recordFieldValue))
						{
							return recordFieldValue.Value.ValueCopy();
						}
					}
				}
			}

			return new UnansweredValue();
		}

		/// <summary>
		/// A repeated dialog's column is one of its variables and its row is an index within that
		/// variable's repeat. The row index is pushed on top of the indices of the enclosing repeat
		/// levels, and the answer is read as tested and referenced.
		/// </summary>
		private Value GetRepeatedDialogCell(Dialog dialog, int row, int col)
		{
			// Columns whose local type is not a valid column type read as unanswered.
			if (Value.IsValidColumnType(GetLocalType(dialog, col)) == false)
			{
				return new UnansweredValue();
			}
			var variable = GetVar(dialog, col) as Variable;
			if (variable == null)
			{
				return new UnansweredValue();
			}
			var repeatPtrStack = new RepeatPtrStack();
			GetRepeatIndices(variable, repeatPtrStack);
			if (repeatPtrStack.GetTopOfStack() >= 3)
			{
				return new UnansweredValue();
			}
			repeatPtrStack.Push();
			repeatPtrStack.SetTopRepeatPtr(row);
			Value value = GetValueCopy(variable, repeatPtrStack, AnswerUsage.Tested | AnswerUsage.Referenced);
			if (value == null)
			{
				value = new UnansweredValue();
			}
			return value;
		}

		/// <summary>
		/// Dispatches on the component type so key lookup can read fixed tables, table variables
		/// and repeated dialogs the same way; any other type yields unanswered.
		/// </summary>
		private Value GetTableCell(Component tableComp, Component[] location, Value tableVal, int row, int col)
		{
			if (tableComp.CompType == CompType.fixedTableType)
			{
				return ParseFixedTableDataCell((FixedTable)tableComp, location, row, col);
			}
			if (tableComp.CompType == CompType.tableVarType)
			{
				return GetTableVariableCell((TableVariable)tableComp, tableVal, row, col);
			}
			if (tableComp.CompType == CompType.variableListType)
			{
				return GetRepeatedDialogCell((Dialog)tableComp, row, col);
			}
			return new UnansweredValue();
		}

		/// <summary>
		/// Returns the row count used when scanning a table: the fixed table's precomputed count,
		/// the record list length of a table variable, or the highest answer count of a repeated
		/// dialog. Other types return 0.
		/// </summary>
		private int GetTableRowCount(Component tableComp, Value tableVal)
		{
			if (tableComp.CompType == CompType.fixedTableType)
			{
				//this value is already properly calculated upon inflation
				return ((FixedTable)tableComp).ActualRowCount;
			}
			if (tableComp.CompType == CompType.tableVarType)
			{
				return (tableVal == null || tableVal.Type() != ValType.RecordList) ? 0 : ((RecordListValue)tableVal).Count;
			}
			if (tableComp.CompType == CompType.variableListType)
			{
				var dialog = (Dialog)tableComp;
				var repeatPtrStack = new RepeatPtrStack();
				if (GetCountIndex(dialog, repeatPtrStack))
				{
					int topOfStack = repeatPtrStack.GetTopOfStack();
					bool repeated = false;
					// When the dialog's count index is deeper than the current repeat context, the
					// dialog's own repeat is pushed for the count and popped again afterwards,
					// keeping the repeat stack balanced.
					if (topOfStack > _pRptDataStack.GetTopOfStack())
					{
						PushUnscriptedRepeat(dialog);
						repeated = true;
					}
					int maxAnswerForCOUNT = GetMaxAnswerForCOUNT(dialog, repeatPtrStack);
					if (repeated)
					{
						PopUnscriptedRepeat();
					}
					return maxAnswerForCOUNT;
				}
				// Without a count index, the count is always taken inside the dialog's own repeat.
				PushUnscriptedRepeat(dialog);
				int maxAnswerInOwnRepeat = GetMaxAnswerForCOUNT(dialog, repeatPtrStack);
				PopUnscriptedRepeat();
				return maxAnswerInOwnRepeat;
			}
			return 0;
		}

		private Value ValidateKey(Component tableComp, Component[] location, Value tableVal, Value keyValue)
		{
			int keyRow;
			return ValidateKey(tableComp, location, tableVal, keyValue, out keyRow);
		}

		/// <summary>
		/// Searches the table for the row whose key columns equal keyValue. It returns the matched
		/// key and sets keyRow to that row, or returns unanswered with keyRow at -1. The first
		/// matching row wins. Scanning stops as soon as a cell parse halts parsing.
		/// </summary>
		private Value ValidateKey(Component tableComp, Component[] location, Value tableVal, Value keyValue, out int keyRow)
		{
			keyRow = -1;
			// The component must be an option source and the key must have a value of a valid key
			// type; the table must have fields, at least one key column and at least one row.
			if (!(tableComp is IOptionSourceComponent componentOptionSource) || (keyValue.Type() == ValType.None))
			{
				return new UnansweredValue();
			}
			if (!Value.IsValidKeyType(keyValue.Type()))
			{
				return new UnansweredValue();
			}
			if ((componentOptionSource.FieldsCount <= 0))
			{
				return new UnansweredValue();
			}
			if (!componentOptionSource.HasAnyKey)
			{
				return new UnansweredValue();
			}


			int rowCount = GetTableRowCount(tableComp, tableVal);
			if ((rowCount <= 0))
			{
				return new UnansweredValue();
			}

			var localNames = new HashSet<string>();
			var keyIndices = new List<int>();
			// Compound keys are matched by column local name, so two key columns sharing a name
			// make the lookup ambiguous and it gives up.
			foreach (int keyIndex in componentOptionSource.KeyIndices)
			{
				string localName = componentOptionSource.GetLocalName(keyIndex);
				if (localNames.Contains(localName))
				{
					//duplicate local names not allowed
					return new UnansweredValue();
				}
				localNames.Add(localName);
				keyIndices.Add(keyIndex);
			}


			// compound key
			if (keyIndices.Count > 1)
			{
				// A compound key is given as a record whose field names are the key columns' local
				// names.
				if (keyValue.Type() != ValType.Record)
				{
					return new UnansweredValue();
				}
				var recordValueTemplate = (RecordValue)keyValue;

				var matchKeyParts = new List<Tuple<string, Value>>();
				for (int r = 0; ContParsing() && r < rowCount; r++)
				{
					bool match = true;
					for (int i = 0; ContParsing() && match && i < keyIndices.Count; i++)
					{
						int col = keyIndices[i];

						//get column's local name and local type
						string localName = componentOptionSource.GetLocalName(col);
						ValType localType = GetLocalType(componentOptionSource, col);
						bool isOptional = GetLocalIsOptional(componentOptionSource, col);
						if (!Value.IsValidColumnType(localType))
						{
							return new UnansweredValue();
						}

						Value cellValue = GetTableCell(tableComp, location, tableVal, r, col);
						if (cellValue != null)
						{
							//does the local value match what's in the cell?
							RecordFieldValue recordFieldTemplate;
							// A template field that is absent or has no value matches an optional
							// column only when the cell is empty as well; for a required column
							// the whole lookup fails.
							if (!recordValueTemplate.TryGetFieldRecordValue(localName, out recordFieldTemplate) ||
								recordFieldTemplate.FieldType == ValType.None ||
								recordFieldTemplate.Value.Type() == ValType.None)
							{
								//field is missing in template value or has no value; if optional, we have a match if no value in cell
								if (isOptional)
								{
									match = cellValue.Type() == ValType.None;
								}
								else
								{
									//key must be specified and must have a value
									return new UnansweredValue();
								}
							}
							else
							{
								// A present template field must have the column's exact type;
								// otherwise the whole lookup fails rather than only this row.
								if (localType != recordFieldTemplate.Value.Type())
								{
									return new UnansweredValue();
								}
								Value equals = recordFieldTemplate.Value.Equal(cellValue);
								match = equals != null && equals.Type() == ValType.TrueFalse && ((TrueFalseValue)equals).GetBool();
							}
							if (match)
							{
								// The returned record is built from the cell values in key-column
								// order. For example, template {Id:5} against a row with Id 5 and
								// an empty optional Region returns {Id:5, Region:<empty>}.
								matchKeyParts.Add(Tuple.Create(localName, cellValue));
							}
						}
						else
						{
							// A null cell rules out the row, and the remaining key columns of that
							// row are not checked.
							match = false;
						}
					}
					if (match)
					{
						keyRow = r;
						return new RecordValue(matchKeyParts);
					}
					matchKeyParts.Clear();
				}
			}
			// non-compound key
			else if (keyIndices.Count == 1)
			{
				int col = keyIndices[0];

				//get column localtype
				ValType localType = GetLocalType(componentOptionSource, col);
				if (!Value.IsValidColumnType(localType))
				{
					return new UnansweredValue();
				}
				// A single key must have exactly the column's local type, and on a match the given
				// key value itself is returned.
				if (localType != keyValue.Type())
				{
					return new UnansweredValue();
				}

				for (int r = 0; ContParsing() && r < rowCount; r++)
				{
					Value cellValue = GetTableCell(tableComp, location, tableVal, r, col);
					if (cellValue != null)
					{
						//does the cell's value match the provided key value?
						Value equals = keyValue.Equal(cellValue);
						if (equals != null && equals.Type() == ValType.TrueFalse && ((TrueFalseValue)equals).GetBool())
						{
							keyRow = r;
							return keyValue;
						}
					}
				}
			}

			return new UnansweredValue();
		}

		/// <summary>
		/// Reports whether adding recordVal would repeat a key already in the table variable.
		/// Tables without key columns never conflict. Only key fields present in recordVal form the
		/// candidate, compared by the set's equality for RecordValue. A null key-record set counts
		/// as no conflict.
		/// </summary>
		private bool HasNoIndexConflicts(TableVariable recordVar, Value curTableValue, RecordValue recordVal)
		{
			var keyFields = GetKeyFields(recordVar);
			if (keyFields.Count == 0)
			{
				//no key
				return true;
			}

			HashSet<RecordValue> tableKeyRecords = GetTableVarKeyRecords(recordVar, curTableValue, keyFields);
			var recordKeyFields = new List<Tuple<string, Value>>();
			for (int i = 0; i < keyFields.Count; i += 1)
			{
				string keyName = keyFields[i].Item1;
				if (recordVal.FieldNames.Contains(keyName))
				{
					recordKeyFields.Add(Tuple.Create(keyName, recordVal[keyFields[i].Item1]));
				}
			}
			var tableKeyRecord = new RecordValue(recordKeyFields);

			if (tableKeyRecords != null && tableKeyRecords.Contains(tableKeyRecord))
			{
				//duplicate key!
				return false;
			}

			return true;
		}

		/// <summary>
		/// Collects the key columns as (name, column index, type) tuples in column order. For
		/// example, fields [Id key, Name, Code key] give (Id,0,…) and (Code,2,…). A null variable,
		/// no fields or a repeated key name throw.
		/// </summary>
		private List<Tuple<string, int, ValType>> GetKeyFields(TableVariable tableVar)
		{
			var keyFields = new List<Tuple<string, int, ValType>>();
			if (tableVar == null)
			{
				throw new ArgumentNullException("tableVar");
			}
			int fieldCount = tableVar.FieldsCount;
			if (fieldCount <= 0)
			{
				throw new FailedAssemblyException("Invalid TableVariable Definition: No Fields defined");
			}
			else
			{
				var keyNames = new HashSet<string>();
				for (int i = 0; i < fieldCount; i += 1)
				{
					if (tableVar.Fields[i].IsKey)
					{
						string keyName = tableVar.Fields[i].Name;
						ValType keyType = tableVar.Fields[i].Type;
						if (keyNames.Contains(keyName))
						{
							throw new FailedAssemblyException("Invalid TableVariable Definition: Duplicate keys fields defined");
						}
						keyNames.Add(keyName);
						keyFields.Add(Tuple.Create(keyName, i, keyType));
					}
				}
			}
			return keyFields;
		}

		/// <summary>
		/// Builds one key record per row from the key columns of the table variable. No rows gives
		/// an empty set; a key cell with no value, or one whose type differs from the declared key
		/// type, makes the result null.
		/// </summary>
		private HashSet<RecordValue> GetTableVarKeyRecords(TableVariable tableVar, Value tableVal, List<Tuple<string, int, ValType>> keyFields)
		{
			if (tableVar == null)
			{
				throw new ArgumentNullException("tableVar");
			}
			int fieldCount = tableVar.FieldsCount;
			if (fieldCount <= 0)
			{
				throw new FailedAssemblyException("Invalid TableVariable Definition: No Fields defined");
			}

			int rowCount = GetTableRowCount(tableVar, tableVal);
			var tableKeyRecords = new HashSet<RecordValue>();
			if (rowCount <= 0)
			{
				//no rows to search!
				return tableKeyRecords;
			}
			else
			{
				for (int r = 0; r < rowCount; r += 1)
				{
					var tableKeyFields = new List<Tuple<string, Value>>();
					for (int i = 0; i < keyFields.Count; i += 1)
					{
						int col = keyFields[i].Item2;
						string keyName = keyFields[i].Item1;
						ValType keyType = keyFields[i].Item3;
						Value cellValue = GetTableVariableCell(tableVar, tableVal, r, col);
						// A null cell is left out of that row's key record instead of failing the
						// row.
						if (cellValue != null)
						{
							if (cellValue.Type() == ValType.None)
							{
								//keys cannot be NONE
								return null;
							}
							if (keyType != cellValue.Type())
							{
								//table value's key has changed type
								return null;
							}
							if (tableKeyRecords.Contains<Value>(cellValue))
							{
								//duplicate key!
								return null;
							}
							tableKeyFields.Add(Tuple.Create(keyName, cellValue));
						}
					}
					tableKeyRecords.Add(new RecordValue(tableKeyFields));
				}
			}

			return tableKeyRecords;
		}
	}
}
