/*
 * Emits a merge field's value into the form being built and resolves fields of record, table and
 * selection variables. InsertFormattedMergeText reads an optional colon clause of pad and format
 * info, then either hands the merge to markup generation or formats the value into text with
 * padding, default unanswered text and scrubbing, optionally wrapped in a span item that records
 * the variable, format, language and repeat indexes. The Parse*Field methods read a field name
 * from the token stream and delegate to the Get*Field methods, which check the field's declared
 * type and copy matching stored values, falling back to UnansweredValue. The Validate* methods
 * reconcile record, record-list and key values with their variable's declared field types or
 * option source, and GetRecordFieldType reports the type a field reference yields.
 */
using EvmeDex.Core.Assembler;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
namespace EvmeDex.Core.Assembler.Parsers
{
	internal abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
	{
		/// <summary>
		/// Token order matters: the optional colon clause is consumed before anything is inserted,
		/// so the parser leaves this method past the merge's format. Output is produced only for
		/// DOCX form processors or in template-assembly or preview mode. In every other case just
		/// multiple-choice values are run through FormatValue, and no text is inserted.
		/// </summary>
		void InsertFormattedMergeText(Value val, Variable variable, String recordFieldName, ValType valType, RepeatPtrStack indexInfo, bool manuallyIndexed)
		{
			Logger.Log.InsertFormattedMergeText(variable?.Name, val == null ? null : val.ToString());
			char fillChar = ' ';
			int fieldWidth = 0;
			bool alignRight = false;
			string defUnansText = String.Empty;
			string keyValueAnswerIndicator = String.Empty;
			HDStringTable fmt = new HDStringTable();
			bool foundPadInfo = false;
			bool gotFmt = false;
			// Saved so that, when the text after the colon is not pad info, the scanner can be
			// rewound and ParseFormat still sees the colon.
			int tokenPos = GetScanPosition();
			if (_token == Token.colonTkn)
			{
				GetNextFormatToken();
				if (FormatUtil.GetPadInfo(GetFormatTokenText(), out fillChar, out fieldWidth, out alignRight, out defUnansText, out keyValueAnswerIndicator))
				{
					foundPadInfo = true;
					GetNextToken();
				}
				else
				{
					SetScanPosition(tokenPos);
					_token = Token.colonTkn;
				}
				// The format is parsed against the value's own type. For an unanswered value it
				// uses the variable's type instead, or valType when there is no variable. A failed
				// parse returns before anything is inserted.
				if (!ParseFormat((val.Type() != ValType.Unanswered) ? val.Type() : ((variable == null) ? valType : variable.ValType), fmt, out gotFmt))
				{
					return;
				}
			}
			if (_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_DOCX || (GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY) || (GetFormProcMode() == FormProcMode.Preview))
			{
				String mergeText = String.Empty;
				// When markup is inserted, the formatted merge text is never built; the markup
				// generator receives the format pieces instead.
				Boolean insertMarkup = InMarkupInsertMode() || (val.Type() == ValType.Unanswered && CanInsertMarkup());
				if (val.Type() == ValType.Unanswered)
				{
					// Unanswered merges inside component text are counted on that parse context.
					ParseContext pc = GetTopParseContext();
					if (pc != null && pc.ContextType == ParseContextType.ComponentText)
					{
						((CompTextParseContext)pc).IncrementUnansMergeCount();
					}
				}
				if (!insertMarkup)
				{
					// The variable's defaults apply only when the source gave neither pad info nor
					// a format. Pad and unanswered-text defaults are skipped for record fields,
					// but format defaults still apply. For multiple-choice variables the default
					// merge list goes in first, so it sits in slot 0 ahead of DefFormat.
					if (!foundPadInfo && !gotFmt && variable != null)
					{
						if (recordFieldName == null)
						{
							defUnansText = variable.DefUnansText;
							fillChar = variable.DefFillChar;
							fieldWidth = variable.DefFieldWidth;
							alignRight = variable.DefAlignment != MergeAlignment.Left;
						}
						fmt.ClearEntries();
						if (variable.CompType == CompType.multChoiceVarType)
						{
							fmt.AppendString(((MultipleChoiceVariable)variable).DefaultMergeList);
						}
						fmt.AppendString(variable.DefFormat);
					}
					if (val.Type() == ValType.Unanswered)
					{
						// An explicit default unanswered text wins. Otherwise, for text form
						// processors, the scanner's source text up to its first colon, trimmed of
						// spaces, replaces slot 0 of fmt and is formatted as the unanswered value.
						// Other processor classes leave the merge text empty.
						if (!String.IsNullOrEmpty(defUnansText))
						{
							mergeText = defUnansText;
						}
						else if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
						{
							var text = _scanner.GetSourceText();
							int i = text.IndexOf(':');
							if (i != -1)
							{
								text = text.Substring(0, i);
							}
							text = text.Trim(' ');
							fmt[0] = text;
							mergeText = FormatValue(val, fmt, null, null);
						}
					}
					else
					{
						String noneOfTheAboveText = String.Empty;
						// For list values under a text form processor, the none-of-the-above text
						// is built the same way, but a leading "LIST" is stripped first. It is
						// then passed to FormatValue along with the real value.
						if (Value.IsListType(val.Type()))
						{
							if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
							{
								string srcText = _scanner.GetSourceText();
								if (srcText.StartsWith("LIST"))
								{
									srcText = srcText.Substring("LIST".Length);
								}
								int separatorPos = srcText.IndexOf(':');
								if (separatorPos != -1)
								{
									srcText = srcText.Substring(0, separatorPos);
								}
								srcText = srcText.Trim(' ');
								HDStringTable noneOfTheAbovePadInfo = new HDStringTable();
								noneOfTheAbovePadInfo[0] = srcText;
								noneOfTheAboveText = FormatValue(new UnansweredValue(), noneOfTheAbovePadInfo, null, null);
							}
						}
						mergeText = FormatValue(val, fmt, variable, noneOfTheAboveText);
						int mergeLength = mergeText.Length;
						// Padding never truncates. For example, with width 8, text "abc", fill '*'
						// and left alignment, five '*' are appended, giving "abc*****". A zero
						// fill char is treated as a space.
						if (fieldWidth > mergeLength)
						{
							if (fillChar == 0)
							{
								fillChar = ' ';
							}
							string fillString = new String(fillChar, fieldWidth - mergeLength);
							if (alignRight)
							{
								mergeText = fillString + mergeText;
							}
							else
							{
								mergeText += fillString;
							}
						}
						if (val.Type() == ValType.TextList || val.Type() == ValType.Text)
						{
							// Only text values containing '«' are scrubbed. For text form
							// processors, dot commands in the scrubbed text are then parsed, and
							// the summary text is discarded.
							if (mergeText.IndexOf('«') != -1)
							{
								ScrubMergeText(ref mergeText);
								if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
								{
									string summaryText;
									ParseTextDotCmds(ref mergeText, out summaryText);
								}
							}
						}
					}
				}
				ISpanItem spanItem = null;
				// A span is opened only outside markup insert mode and only when something will be
				// inserted. It also needs a text form processor, a known variable and a processor
				// able to create span items.
				if (CreateMergeSpans() && !InMarkupInsertMode())
				{
					if (insertMarkup || (!String.IsNullOrEmpty(mergeText)))
					{
						if ((_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT) && (variable != null) && ((ITextFormProc)_formProc).CanCreateSpanItem())
						{
							spanItem = ((ITextFormProc)_formProc).CreateSpanItem(variable.Name, !String.IsNullOrEmpty(_parseItem.PrimaryCmpFilePath) ? _parseItem.PrimaryCmpFilePath : _parseItem.PointedToCmpFilePath, STMT_TYPE.STMT_MERGE);
							if (spanItem != null)
							{
								string fmtStr = String.Empty;
								string text = _scanner.GetSourceText();
								// The span's format is everything after the first colon, trimmed.
								// A colon at position 0 or at the very end leaves the format
								// empty. For example, "Name: x " gives "x".
								int i = text.IndexOf(':');
								if (i > 0 && i < (text.Length - 1))
								{
									int len = text.Length - i - 1;
									fmtStr = text.Substring(i + 1, len);
									fmtStr = fmtStr.Trim(' ');
								}
								spanItem.SetFmt(fmtStr);
								spanItem.SetValType((int)variable.ValType);
								spanItem.SetFieldNum(_fieldNumber);
								LangDesc pd = GetCurLang();
								SSpanLangInfo pLangInfo;
								pLangInfo._lang = (UInt16)pd._languageCode;
								pLangInfo._cDecimalSep = pd._chCustomDecimalSeparator;
								pLangInfo._cThousandsSep = pd._chCustomThousandsSeparator;
								spanItem.SetLangInfo(pLangInfo);
								spanItem.SetAnsd(val.Type() != ValType.Unanswered);
								// Repeat indexes are recorded only inside a repeat, and only when
								// the merge is manually indexed or its index stack is as deep as
								// the current repeat data stack. For example, a top of 1 fills
								// levels[0] and levels[1].
								if (indexInfo.GetTopOfStack() >= 0)
								{
									if (manuallyIndexed || (indexInfo.GetTopOfStack() == _pRptDataStack.GetTopOfStack()))
									{
										int[] levels = new int[(int)RepeatConstants.MAX_RPT_NEST_LEVEL];
										int level;
										// level ends one past the top of the stack, so it is passed
										// on as the number of levels that were filled.
										for (level = 0; level <= indexInfo.GetTopOfStack(); level++)
										{
											levels[level] = indexInfo.GetRepeatPtr(level);
										}
										spanItem.SetRptNdxs(levels, level);
										if (!manuallyIndexed)
										{
											// Dialog names come from the repeat data stack, one
											// per level, and are recorded only for automatically
											// indexed merges.
											string[] dlgNames = new String[(int)RepeatConstants.MAX_RPT_NEST_LEVEL];
											for (level = 0; level <= _pRptDataStack.GetTopOfStack(); level++)
											{
												REPEAT_DATA_STRUCT rds = _pRptDataStack.GetLevelData(level);
												dlgNames[level] = rds._repeatVarList.Name;
											}
											spanItem.SetDlgList(dlgNames, level);
										}
									}
								}
								((ITextFormProc)_formProc).BeginMark(spanItem);
							}
						}
					}
				}
				if (insertMarkup)
				{
					String formatText = String.Empty;
					// The format text handed to the markup generator is the current token's text,
					// and only when that token is a format token.
					if (_token == Token.formatTkn)
					{
						formatText = GetTokenText();
					}
					if (variable != null)
					{
						MultipleChoiceFormat compFormat = null;
						string formatToken = String.Empty;
						if (variable.CompType == CompType.multChoiceVarType)
						{
							// For multiple choice, the format component is named by fmt[0] when
							// present, otherwise by the variable's default merge list.
							formatToken = ((fmt.NumEntries() > 0) && (!String.IsNullOrEmpty(fmt[0]))) ? fmt[0] : ((MultipleChoiceVariable)variable).DefaultMergeList;
							compFormat = (MultipleChoiceFormat)GetComponent(formatToken, CompMask.M_MULT_CHOICE_FORMAT);
						}
						if (AssembleUsingMarkup())
						{
							_markupGenerator.GenerateMergeVarMarkup(variable, compFormat, formatToken, formatText, defUnansText);
						}
						if (InHiddenFieldInsertMode())
						{
							InsertHiddenFormField(String.Empty);
						}
					}
					else
					{
						// Markup for a merge with no variable is inserted generically.
						InsertGenericMarkup();
					}
				}
				else
				{
					// The merge text may be empty here, for example for an unanswered value with
					// no default text under a non-text processor.
					InsertFormText(mergeText, false, keyValueAnswerIndicator);
				}
				// EndMark comes after the insertion, so the span encloses the inserted text.
				if (spanItem != null)
				{
					((ITextFormProc)_formProc).EndMark(spanItem);
				}
			}
			else
			{
				if (variable != null && variable.CompType == CompType.multChoiceVarType)
				{
					if (!InMarkupInsertMode() && !(val.Type() == ValType.Unanswered && CanInsertMarkup()))
					{
						if (!foundPadInfo && !gotFmt && variable != null)
						{
							fmt.ClearEntries();
							if (variable.CompType == CompType.multChoiceVarType)
							{
								fmt.AppendString(((MultipleChoiceVariable)variable).DefaultMergeList);
							}
							fmt.AppendString(variable.DefFormat);
						}
						if (val.Type() != ValType.Unanswered)
						{
							FormatValue(val, fmt, variable, null);
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns null when the parsed component is not a Variable; the logged name is then null
		/// too.
		/// </summary>
		Variable ParseVariableName(CompMask compMask)
		{
			var c = ParseComponent(compMask) as Variable;
			Logger.Log.ParseVariableName(c?.Name);
			return c;
		}
		/// <summary>
		/// An undeclared field sets an error and returns null. Otherwise a copy of the stored value
		/// is returned when its stored type equals the declared type or is None. A missing field, a
		/// type mismatch, an invalid column type or a non-record value all give UnansweredValue.
		/// </summary>
		Value GetRecordVariableField(RecordVariable recordVariable, Value recordValue, String fieldName)
		{
			Value scriptVal = null;
			int index;
			if (!recordVariable.IsLocalName(fieldName, out index))
			{
				SetError(Resources.DA_RECORD_FIELD_NOT_FOUND, GetTokenRange(), new object[] {
					fieldName
				});
				return null;
			}
			ValType recordFieldType = recordVariable.GetLocalType(index);
			if (recordValue != null && recordValue.Type() == ValType.Record && Value.IsValidColumnType(recordFieldType))
			{
				RecordValue recordVal = (RecordValue)recordValue;
				if (recordVal.HasField(fieldName))
				{
					ValType newType = recordVal.GetFieldType(fieldName);
					if (recordFieldType == newType || newType == ValType.None)
					{
						scriptVal = recordVal[fieldName].ValueCopy();
					}
					else
					{
						scriptVal = new UnansweredValue();
					}
				}
				else
				{
					scriptVal = new UnansweredValue();
				}
			}
			else
			{
				scriptVal = new UnansweredValue();
			}
			return scriptVal;
		}
		/// <summary>
		/// Accepts either a separate period token followed by an identifier or quoted name, or a
		/// single token that begins with the dot. A missing name sets a syntax error and returns
		/// null without advancing. Otherwise the token after the name is read even if the lookup
		/// fails.
		/// </summary>
		Value ParseRecordVariableField(RecordVariable recordVariable, Value recordValue, out String fieldName)
		{
			fieldName = null;
			if (_token == Token.periodTkn)
			{
				GetNextToken();
				if ((_token != Token.identTkn && _token != Token.quotedCompNameTkn))
				{
					SetSyntaxError(Resources.DA_EXPECT_RECORD_FIELD_NAME);
					return null;
				}
				fieldName = GetTokenText();
			}
			else
			{
				// Slices the token text after its leading dot; for example, a token ".Amount"
				// yields "Amount".
				fieldName = _scanner.GetSourceText().Substring(this._scanner.GetTokenStart() + 1, (GetTokenText().Length - 1)); // remove the dot
			}
			Value scriptVal = GetRecordVariableField(recordVariable, recordValue, fieldName);
			GetNextToken();  // step over the record variable's field name
			return scriptVal;
		}
		/// <summary>
		/// Produces one entry per row, using UnansweredValue where a row lacks the field or holds
		/// another type, so the list's count matches the row count. For example, three rows with
		/// one mismatch give two copies and one unanswered. The column's declared type picks the
		/// list class, and any other type gives UnansweredValue.
		/// </summary>
		Value GetTableVariableField(TableVariable tableVariable, Value recordListValue, String fieldName)
		{
			Value tableFieldValue = null;
			int index;
			if (!tableVariable.IsLocalName(fieldName, out index))
			{
				SetError(Resources.DA_COLUMN_NOT_FOUND, GetTokenRange(), new object[] {
					fieldName
				});
				return null;
			}
			ValType tableColumnType = tableVariable.GetLocalType(index);
			if (recordListValue != null && recordListValue.Type() == ValType.RecordList && Value.IsValidColumnType(tableColumnType))
			{
				RecordListValue recordListVal = (RecordListValue)recordListValue;
				List<Value> outValues = new List<Value>();
				foreach (Value val in recordListVal)
				{
					RecordValue recVal = val as RecordValue;
					if (recVal != null && recVal.HasField(fieldName))
					{
						ValType newType = recVal.GetFieldType(fieldName);
						if (tableColumnType == newType || newType == ValType.None)
						{
							Value cvtVal = recVal[fieldName].ValueCopy();
							outValues.Add(cvtVal);
						}
						else
						{
							outValues.Add(new UnansweredValue());
						}
					}
					else
					{
						outValues.Add(new UnansweredValue());
					}
				}
				switch (tableColumnType)
				{
					case ValType.Text:
						tableFieldValue = new TextListValue(outValues);
						break;
					case ValType.Number:
						tableFieldValue = new NumberListValue(outValues);
						break;
					case ValType.Date:
						tableFieldValue = new DateListValue(outValues);
						break;
					case ValType.TrueFalse:
						tableFieldValue = new TrueFalseListValue(outValues);
						break;
					default:
						tableFieldValue = new UnansweredValue();
						break;
				}
			}
			else
			{
				tableFieldValue = new UnansweredValue();
			}
			return tableFieldValue;
		}
		/// <summary>
		/// Mirrors ParseRecordVariableField, except that errors name a column rather than a record
		/// field.
		/// </summary>
		Value ParseTableVariableField(TableVariable tableVariable, Value recordListValue, out String fieldName)
		{
			fieldName = null;
			if (_token == Token.periodTkn)
			{
				GetNextToken();
				if ((_token != Token.identTkn && _token != Token.quotedCompNameTkn))
				{
					SetSyntaxError(Resources.DA_EXPECT_COLUMN_NAME);
					return null;
				}
				fieldName = GetTokenText();
			}
			else
			{
				fieldName = _scanner.GetSourceText().Substring(this._scanner.GetTokenStart() + 1, (GetTokenText().Length - 1)); // remove the dot
			}
			Value scriptVal = GetTableVariableField(tableVariable, recordListValue, fieldName);
			GetNextToken();  // step over the table variable's column name
			return scriptVal;
		}
		/// <summary>
		/// Null and None values pass through unchanged. A declared field whose stored type differs
		/// is replaced by a new field built only from its name and declared type. Undeclared fields
		/// are kept as they are. The original instance is returned when nothing changed, and
		/// non-record values give UnansweredValue.
		/// </summary>
		Value ValidateRecordValue(IRecordComponent recordVar, Value val)
		{
			if (val == null || val.Type() == ValType.None) return val;
			if (recordVar != null && val.Type() == ValType.Record)
			{
				RecordValue recordListVal = (RecordValue)val;
				List<RecordFieldValue> outValues = new List<RecordFieldValue>();
				Boolean newRecordValue = false;
				foreach (RecordFieldValue rfv in recordListVal.RecordFieldValues)
				{
					int rowIndex;
					if (recordVar.IsLocalName(rfv.FieldName, out rowIndex))
					{
						ValType varType = recordVar.GetLocalType(rowIndex);
						if (varType != rfv.FieldType)
						{
							outValues.Add(new RecordFieldValue(rfv.FieldName, varType));
							newRecordValue = true;
						}
						else
						{
							outValues.Add(rfv);
						}
					}
					else
					{
						outValues.Add(rfv);
					}
				}
				if (newRecordValue == false)
				{
					return recordListVal;
				}
				return new RecordValue(outValues);
			}
			return new UnansweredValue();
		}
		/// <summary>
		/// Untyped lists are wrapped as record lists without per-record validation. Record lists
		/// are validated record by record into a new instance. Any other type, or a null table
		/// variable, gives UnansweredValue.
		/// </summary>
		Value ValidateRecordListValue(TableVariable tableVar, Value val)
		{
			if (val == null || val.Type() == ValType.None) return val;
			if (tableVar != null && val.Type() == ValType.UntypedList)
			{
				return new RecordListValue((UntypedListValue)val);
			}
			if (tableVar != null && val.Type() == ValType.RecordList)
			{
				var recordListVal = (RecordListValue)val;
				var outValues = new List<Value>();
				foreach (Value v in recordListVal)
				{
					outValues.Add(ValidateRecordValue(tableVar, v));
				}
				return new RecordListValue(outValues);
			}
			return new UnansweredValue();
		}
		Value ValidateKey(SingleSelectVariable selVar, Value keyValue)
		{
			if (keyValue == null || keyValue.Type() == ValType.None) return keyValue;
			// The option source is first sought as a table child of the variable, which also fixes
			// its location. Otherwise it is sought by name with the wider option-source mask. No
			// source, or no component found, gives UnansweredValue.
			if (selVar != null && !String.IsNullOrEmpty(selVar.OptionSource))
			{
				Component[] location = null;
				Component tableComp = selVar.FindChildComponent(selVar.OptionSource, CompMask.M_TABLE_VAR);
				if (tableComp == null)
				{
					tableComp = GetComponent(selVar.OptionSource, CompMask.M_TABLE_VAR | CompMask.M_ALL_OPTION_SOURCES);
				}
				else
				{
					location = Component.CombineLocation(selVar, null, tableComp);
				}
				if (tableComp != null)
				{
					Value tableVal = GetTableValue(tableComp);
					return ValidateKey(tableComp, location, tableVal, keyValue);
				}
			}
			return new UnansweredValue();
		}
		Value ValidateKeys(MultiSelectVariable selVar, Value keyValueList)
		{
			if (keyValueList == null || keyValueList.Type() == ValType.None) return keyValueList;
			if (selVar != null && !String.IsNullOrEmpty(selVar.OptionSource))
			{
				Component[] location = null;
				Component tableComp = selVar.FindChildComponent(selVar.OptionSource, CompMask.M_TABLE_VAR);
				if (tableComp == null)
				{
					tableComp = GetComponent(selVar.OptionSource, CompMask.M_TABLE_VAR | CompMask.M_ALL_OPTION_SOURCES);
				}
				else
				{
					location = Component.CombineLocation(selVar, null, tableComp);
				}
				if (tableComp != null)
				{
					Value tableVal = GetTableValue(tableComp);
					// The variable's none-of-the-above setting is passed on, so an allowed empty
					// selection is judged by the table-level overload.
					return ValidateKeys(tableComp, location, tableVal, keyValueList, selVar.NoneOfTheAboveAllowed);
				}
			}
			return new UnansweredValue();
		}
		/// <summary>
		/// Returns the cell in column fieldName of the row matching keyValue. An unknown column
		/// sets an error and returns null. An invalid column type, no matching row or no option
		/// source gives UnansweredValue.
		/// </summary>
		Value GetSingleSelectVariableField(SingleSelectVariable selVar, String fieldName, Value keyValue)
		{
			if (!String.IsNullOrEmpty(selVar.OptionSource))
			{
				Component[] location = null;
				Component tableComp = selVar.FindChildComponent(selVar.OptionSource, CompMask.M_TABLE_VAR);
				if (tableComp == null)
				{
					tableComp = GetComponent(selVar.OptionSource, CompMask.M_TABLE_VAR | CompMask.M_ALL_OPTION_SOURCES);
				}
				else
				{
					location = Component.CombineLocation(selVar, null, tableComp);
				}
				IOptionSourceComponent sourceComp = tableComp as IOptionSourceComponent;
				if (sourceComp != null)
				{
					int index;
					if (!sourceComp.IsLocalName(fieldName, out index))
					{
						SetError(Resources.DA_COLUMN_NOT_FOUND, GetTokenRange(), new object[] {
							fieldName
						});
						return null;
					}
					if (!Value.IsValidColumnType(GetLocalType(sourceComp, index)))
					{
						return new UnansweredValue();
					}
					Value tableVal = GetTableValue(tableComp);
					int col = index;
					int row = FindTableRowIndex(tableComp, location, tableVal, keyValue);
					if (row >= 0)
					{
						return GetTableCell(tableComp, location, tableVal, row, col);
					}
				}
			}
			return new UnansweredValue();
		}
		IList<Value> GetFieldValues<T>(Component tableComp, Component[] location, Value tableVal, ListValue keyValues, ValType itemType, int col, bool noneOfTheAboveAllowed)
		{
			int row;
			Value colVal;
			List<Value> colVals = new List<Value>();
			// An empty key list with none-of-the-above allowed returns an empty list rather than
			// null.
			if (keyValues.Count == 0 && noneOfTheAboveAllowed)
			{
				return colVals;
			}
			foreach (Value v in keyValues)
			{
				// Keys with no matching row are skipped, as are cells whose type is neither
				// itemType nor None. If nothing is collected the result is null.
				row = FindTableRowIndex(tableComp, location, tableVal, v);
				if (row >= 0)
				{
					colVal = GetTableCell(tableComp, location, tableVal, row, col);
					if (colVal != null)
					{
						if (colVal.Type() == itemType || colVal.Type() == ValType.None)
						{
							colVals.Add(colVal);
						}
					}
				}
			}
			return (colVals.Count > 0) ? colVals : null;
		}
		/// <summary>
		/// A record field yields its declared type, and a table column yields the list type of its
		/// item type. For selections the option source's column is used: single select yields the
		/// column type, multi select its list type. Unknown fields, invalid column types, and None
		/// or non-list-item types in the list cases give Undefined.
		/// </summary>
		ValType GetRecordFieldType(Variable variable, String fieldName)
		{
			if (variable.CompType == CompType.recordVarType || variable.CompType == CompType.tableVarType)
			{
				var recordVar = (IRecordComponent)variable;
				int index;
				if (recordVar.IsLocalName(fieldName, out index))
				{
					ValType recordFieldType = recordVar.GetLocalType(index);
					if (!Value.IsValidColumnType(recordFieldType))
					{
						return ValType.Undefined;
					}
					if (variable.CompType == CompType.recordVarType)
					{
						return recordFieldType;
					}
					if (recordFieldType != ValType.None && Value.IsListItemType(recordFieldType))
					{
						return Value.GetListType(recordFieldType);
					}
				}
			}
			else if (variable.CompType == CompType.singleSelectVarType || variable.CompType == CompType.multiSelectVarType)
			{
				var selVar = (SelectionVariable)variable;
				if (!String.IsNullOrEmpty(selVar.OptionSource))
				{
					var tableComp = selVar.FindChildComponent(selVar.OptionSource, CompMask.M_TABLE_VAR) as IOptionSourceComponent;
					if (tableComp == null)
					{
						tableComp = GetComponent(selVar.OptionSource, CompMask.M_TABLE_VAR | CompMask.M_ALL_OPTION_SOURCES) as IOptionSourceComponent;
					}
					if (tableComp != null)
					{
						int index;
						if (tableComp.IsLocalName(fieldName, out index))
						{
							ValType tableColType = GetLocalType(tableComp, index);
							if (!Value.IsValidColumnType(tableColType))
							{
								return ValType.Undefined;
							}
							if (variable.CompType == CompType.singleSelectVarType)
							{
								return tableColType;
							}
							if (tableColType != ValType.None && Value.IsListItemType(tableColType))
							{
								return Value.GetListType(tableColType);
							}
						}
					}
				}
			}
			return ValType.Undefined;
		}
	}
}
