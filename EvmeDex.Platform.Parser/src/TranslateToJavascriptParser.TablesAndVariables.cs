/*
 * Translates record, table and fixed-table variables, formats and simple variables into JavaScript
 * object-literal text appended to _invStrm, most starting with "item=" or "fmt=" and some
 * registered in compDict by their n property. Fixed tables flow from EmitFixedTable through
 * EmitFixedTableDataRows and EmitFixedTableDataRow to the two EmitFixedTableDataCell overloads,
 * which choose a static-text, dynamic-text, key-literal or expression emitter; each cell becomes a
 * function that computes its value. To parse cell text, the code swaps the shared parser state
 * (_scanner, _token, script and option-source fields, _compVarResult, _compVarType) for a scanner
 * over the cell and then restores it. Errors go through SetError under a pushed parse context that
 * is popped right away. Loops stop once ContParsing() turns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Parser
{
	public partial class TranslateToJavascriptParser : TranslationParser
	{
        /// <summary>
        /// Wraps the fields in a JSON array. Every field except the last gets its own comma flag,
        /// so three fields give commas after the first two and no trailing comma. The caller
        /// controls the comma and newline after the closing bracket; both default to true because
        /// the array is normally a property value inside an object.
        /// </summary>
        private void EmitRecordFields(RecordFieldsDef fields, bool appendComma = true, bool appendNewLine = true)
        {
            int count = fields.Count;
            _invStrm.Append("[");
            for (int i = 0; i < count; i++)
            {
                EmitRecordField(fields[i], i < count - 1, false);
            }
            _invStrm.Append("]");
            if (appendComma)
            {
                _invStrm.Append(',');
            }
            if (appendNewLine)
            {
                _invStrm.Append(NEWL());
            }
        }

        /// <summary>
        /// Writes a record variable object. If the record has no fields, it reports the error and
        /// returns before writing flds, closing the object, registering it in compDict or marking
        /// it emitted.
        /// </summary>
        protected override void EmitRecordVariable(RecordVariable recordVar)
		{
            _invStrm.Append("item=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitVariableProps(recordVar);
			if (recordVar.FieldsCount <= 0)
			{
				// The context ties the error to this record's file and its field-names property.
				// SetError runs only when the push succeeds, and the context is popped at once so
				// the context stack stays balanced.
				CompTextParseContext ctx = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(recordVar), recordVar.Name, recordVar.CompType, CompPropID.RecFldNames, -1, -1, ParsePurposeType.UndefinedPurpose);
				if (PushParseContext(ctx))
				{
					SetError(Properties.Resources.NO_RECORD_FIELDS, NO_SCANNER_POS);
					PopParseContext();
				}//if (PushParseContext(ctx))
				return;
			}//if (recordVar.FieldsCount <= 0)

            _invStrm.Append("flds", ":");
			EmitRecordFields(recordVar.Fields);

            _invStrm.Append(EndJSONBlock(RB_SEMICOLON));
            // Registers the finished object under its name property so the runtime can look it up
            // in compDict.
            _invStrm.Append("compDict[item.n]=item;", NEWL());

            // Only a record that reaches this point is marked emitted. The list is optional, so
            // the name is added only when a list exists.
            ComponentEmitted(recordVar);
            EmittedComponentsList?.Add(recordVar.Name);
        }//EmitRecordVariable

		/// <summary>
		/// Follows the same steps as EmitRecordVariable, except that a missing column list is
		/// reported as NO_COLUMNS against the table-columns property, and no compDict registration
		/// line is written here.
		/// </summary>
		protected override void EmitTableVariable(TableVariable tableVar)
		{
            _invStrm.Append("item=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitVariableProps(tableVar);
			if (tableVar.FieldsCount <= 0)
			{
				CompTextParseContext ctx = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(tableVar), tableVar.Name, tableVar.CompType, CompPropID.TblColumns, -1, -1, ParsePurposeType.UndefinedPurpose);
				if (PushParseContext(ctx))
				{
					SetError(Properties.Resources.NO_COLUMNS, NO_SCANNER_POS);
					PopParseContext();
				}//if (PushParseContext(ctx))
				return;
			}//if (tableVar.FieldsCount <= 0)

            _invStrm.Append("flds", ":");
			EmitRecordFields(tableVar.Fields);

            _invStrm.Append(EndJSONBlock(RB_SEMICOLON));

			ComponentEmitted(tableVar);
		    EmittedComponentsList?.Add(tableVar.Name);
        }//EmitTableVariable

		/// <summary>
		/// Emits a property named after the escaped field name whose value is a function returning
		/// the cell text as a string literal, wrapped between $.PsU() and $.PpU() calls. keyValue
		/// is a TextValue of the raw cell text, so duplicate-key checks compare the text itself.
		/// </summary>
		private void EmitStaticTextDataCell(string cellText, RecordFieldDef fieldDef, out Value keyValue)
		{
            keyValue = new TextValue(cellText);
            _invStrm.Append("\"" + EscapeControlCharacters(fieldDef.Name) + "\"");
            _invStrm.Append(":function()", NEWL());
            _invStrm.Append(BeginBlock("{"));
            EmitLocalVariable(Result);
            _invStrm.Append("$.PsU();", NEWL());
            _invStrm.Append("result=");
            EmitStringProp(cellText, false, false);
            _invStrm.Append(";", NEWL());
            _invStrm.Append("$.PpU();", NEWL());
            _invStrm.Append("return result;", NEWL());
            _invStrm.Append(EndBlock("}"));
        }

		/// <summary>
		/// Handles text cells that contain '»'. ParseText translates the cell into code placed
		/// between the sb array declaration and the join, so the function returns the concatenated
		/// pieces. No keyValue comes out of this path, because the caller never sends key cells
		/// here.
		/// </summary>
		private void EmitDynamicTextDataCell(string cellText, RecordFieldDef fieldDef)
		{
            _invStrm.Append("\"" + EscapeControlCharacters(fieldDef.Name) + "\"");
            _invStrm.Append(":function()", NEWL());
            _invStrm.Append(BeginBlock("{"));
            EmitLocalVariables();
            _invStrm.Append("var sb=[];", NEWL());

            ParseText(cellText, null, true);

            _invStrm.Append("return sb.join(\"\");", NEWL());
            _invStrm.Append(EndBlock("}"));
        }//EmitDynamicTextDataCell

		/// <summary>
		/// Used only for key columns that are not text. The cell must hold exactly one literal, so
		/// keyValue can take part in duplicate-key detection.
		/// </summary>
		private void EmitNonTextKeyDataCell(string cellText, RecordFieldDef fieldDef, out Value keyValue)
		{
			string badLitMsg;
			
			keyValue = null;

			// Picks the error text by column type: Number and Date get their own messages, and any
			// other type gets the true/false message.
			badLitMsg = fieldDef.Type switch 
			{
				ValType.Number => Properties.Resources.LITERAL_NUMBER_EXPECTED,
				ValType.Date => Properties.Resources.LITERAL_DATE_EXPECTED,
				_ => Properties.Resources.LITERAL_TRUEFALSE_EXPECTED,
			};
            _invStrm.Append("\"" + EscapeControlCharacters(fieldDef.Name) + "\"");
			_invStrm.Append(":function()", NEWL());
            _invStrm.Append(BeginBlock("{"));
			EmitLocalVariable(Result);
            _invStrm.Append("$.PsU();", NEWL());
            _invStrm.Append("result=");
			if (String.IsNullOrWhiteSpace(cellText))
			{
                _invStrm.Append("null");
				keyValue = Value.DummyValue(fieldDef.Type); //Empty cells are OK for Descending Criteria but not for Ascending which is the default so
											  //we replace a blank with a dummy value so it's non-null for the rest of the code
			}
			else
			{
				Value litValue = null;
				IScanner prevScanner;
				Token prevToken;
				IScriptComponent savedScriptComp;
				IOptionSourceComponent savedOptSrcComp;
				Component[] savedOptSrcCompLocation;
                HashSet<int> savedOptSrcConditionColumns;
                Answers.Value savedResult;
				ValType savedType;
				ScriptRange tokenRange;

				// Saves the outer parser state and points the scanner at the cell text. The script
				// and option-source context is cleared so the literal is parsed with no enclosing
				// script component, and _compVarType takes the column type. The restore below
				// undoes every assignment, so the outer parse resumes exactly where it was.
				prevScanner = _scanner;
				prevToken = _token;
				_scanner = ScannerFactory.CreateTextScanner(cellText);
				savedScriptComp = _scriptComp;
				savedOptSrcComp = _optSrcComp;
				savedOptSrcCompLocation = _optSrcCompLocation;
                savedOptSrcConditionColumns = _optSrcCompColumns;
                savedResult = _compVarResult;
				savedType = _compVarType;
				_scriptComp = null;
				_optSrcComp = null;
				_optSrcCompLocation = null;
                _optSrcCompColumns = null;
                _compVarResult = new UnansweredValue();
				_compVarType = fieldDef.Type;
		
				// tokenRange is captured before the literal operand advances the scanner, so a
				// type-mismatch error points at the literal itself.
				GetNextToken(true);
				tokenRange = GetTokenRange();
		
				// Only decimal, integer and boolean tokens are accepted, and the literal's value
				// type must equal the column type. On a mismatch or any other token, keyValue
				// stays null, and the row then stops building its key.
				switch (_token)
				{
					case Token.decimalTkn:
                        litValue = DecimalLitOperand();
                        if (litValue != null)
                        {
                            if (litValue.Type() != fieldDef.Type)
                            {
                                SetError(badLitMsg, tokenRange);
                            }
                            else
                            {
                                keyValue = litValue;
                            }
                        }
                        break;

					case Token.integerTkn:
                        litValue = IntegerLitOperand();
                        if (litValue != null)
                        {
                            if (litValue.Type() != fieldDef.Type)
                            {
                                SetError(badLitMsg, tokenRange);
                            }
                            else
                            {
                                keyValue = litValue;
                            }
                        }
                        break;

					case Token.falseTkn:
					case Token.trueTkn:
                        litValue = BooleanLitOperand();
                        if (litValue != null)
                        {
                            if (litValue.Type() != fieldDef.Type)
                            {
                                SetError(badLitMsg, tokenRange);
                            }
                            else
                            {
                                keyValue = litValue;
                            }
                        }
                        break;

					default:
						SetError(badLitMsg, tokenRange);
						break;
				}//switch (_token)
		
				// Any token left after the literal is an error. For example, "5 6" leaves the
				// second number unread and is reported as LITERAL_SINGLE_EXPECTED at that token's
				// position.
				if (_token != Token.endOfSrcTkn)
				{
					SetError(Properties.Resources.LITERAL_SINGLE_EXPECTED, GetTokenRange());
				}
		
				_compVarType = savedType;
				_compVarResult = savedResult;
				_scriptComp = savedScriptComp;
				_optSrcComp = savedOptSrcComp;
				_optSrcCompLocation = savedOptSrcCompLocation;
                _optSrcCompColumns = savedOptSrcConditionColumns;
                _scanner = prevScanner;
				_token = prevToken;
			}//if (String.IsNullOrWhiteSpace(cellText)) ... else

            _invStrm.Append(";", NEWL());
            _invStrm.Append("$.PpU();", NEWL());
            _invStrm.Append("return result;", NEWL());
            _invStrm.Append(EndBlock("}"));
        }//EmitNonTextKeyDataCell

		/// <summary>
		/// For non-key, non-text columns, the cell may hold a full expression parsed with
		/// Expression against the column type. It uses the same save, replace and restore pattern
		/// as key literals. A blank cell makes the function return null.
		/// </summary>
		private void EmitNonTextExpressionDataCell(string cellText, RecordFieldDef fieldDef)
		{
			IScanner prevScanner;
			Token prevToken;
			ScriptRange prevScanPos;
			ValType savedType;
			IScriptComponent savedScriptComp;
			IOptionSourceComponent savedOptSrcComp;
			Component[] savedOptSrcCompLocation;
            HashSet<int> savedOptSrcConditionColumns;
            Answers.Value savedResult;

            _invStrm.Append("\"" + EscapeControlCharacters(fieldDef.Name) + "\"");
            _invStrm.Append(":function()", NEWL());
            _invStrm.Append(BeginBlock("{"));
            EmitLocalVariable(Result);
            _invStrm.Append("$.PsU();", NEWL());
            _invStrm.Append("result=");

            if (string.IsNullOrWhiteSpace(cellText))
			{
                _invStrm.Append("null");
			}
			else
			{
				prevScanner = _scanner;
				prevToken = _token;
				_scanner = ScannerFactory.CreateTextScanner(cellText);
                savedScriptComp = _scriptComp;
				savedOptSrcComp = _optSrcComp;
				savedOptSrcCompLocation = _optSrcCompLocation;
                savedOptSrcConditionColumns = _optSrcCompColumns;
                savedResult = _compVarResult;
				savedType = _compVarType;
				_scriptComp = null;
				_optSrcComp = null;
				_optSrcCompLocation = null;
                _optSrcCompColumns = null;
                _compVarResult = new UnansweredValue();
                _compVarType = fieldDef.Type;
                GetNextToken(true);
				prevScanPos = GetTokenRange();
				Expression(fieldDef.Type);
				// The loop only skips comma tokens and parses no further expression. "1,,," is
				// accepted, but in "1,2" the token after the comma is 2, so the end-of-script
				// check below reports DA_EXPECT_SCRIPT_END.
				while (ContParsing() && _token == Token.commaTkn)
				{
					GetNextToken(true);
				}//while (ContParsing() && _token == Token.commaTkn)
				// The ContParsing guard stops this check from stacking a second error on top of
				// one that Expression already raised.
				if (ContParsing() && _token != Token.endOfSrcTkn)
				{
					SetSyntaxError(Properties.Resources.DA_EXPECT_SCRIPT_END);
				}
				_compVarType = savedType;
				_compVarResult = savedResult;
				_scriptComp = savedScriptComp;
				_optSrcComp = savedOptSrcComp;
				_optSrcCompLocation = savedOptSrcCompLocation;
                _optSrcCompColumns = savedOptSrcConditionColumns;
                _scanner = prevScanner;
				_token = prevToken;
			}//if (string.IsNullOrWhiteSpace(cellText))

            _invStrm.Append(";", NEWL());
            _invStrm.Append("$.PpU();", NEWL());
            _invStrm.Append("return result;", NEWL());
            _invStrm.Append(EndBlock("}"));

        }//EmitNonTextExpressionDataCell

		/// <summary>
		/// Chooses how one cell is emitted. Text cells containing '»' are dynamic, other text cells
		/// are static, non-text key cells must be literals, and other non-text cells are
		/// expressions. keyValue comes back non-null only from the static-text path or from a valid
		/// key literal.
		/// </summary>
		private void EmitFixedTableDataCell(string cellText, RecordFieldDef fieldDef, out Value keyValue)
		{
            keyValue = null;

			//Blank cells in key columns are errors
			if (fieldDef.IsKey && String.IsNullOrWhiteSpace(cellText))
			{
				SetError(Properties.Resources.KEY_EMPTY, NO_SCANNER_POS);
				return;
			}

			if (fieldDef.Type == ValType.Text)
			{
				//Determine if the cell contains static text or contains delimited text
				if (cellText.IndexOf('»') >= 0)
				{
					// Dynamic text cannot produce a single comparable value, so a '»' in a key
					// column is an error and nothing is emitted for the cell.
					if (fieldDef.IsKey)
					{
						SetError(Properties.Resources.NO_FIELDS_IN_KEY, NO_SCANNER_POS);
						return;
                    }
                    else
                    {
                        EmitDynamicTextDataCell(cellText, fieldDef);
                        return;
                    }
                }//('»' found...)
                else
                {
                    EmitStaticTextDataCell(cellText, fieldDef, out keyValue);
                    return;
                }
            }//if (fieldDef.Type == ValType.Text)

			if (fieldDef.IsKey)
            {
                EmitNonTextKeyDataCell(cellText, fieldDef, out keyValue);
            }
            else
            {
                EmitNonTextExpressionDataCell(cellText, fieldDef);
            }

        }//EmitFixedTableDataCell

		/// <summary>
		/// Once parsing has stopped with an error text, adds the cell location prefix, such as "Row
		/// 3, Column 'Price': ". The StartsWith check keeps a second call from adding the prefix
		/// twice.
		/// </summary>
		private void UpdateErrorText(string prefixMsg)
		{
			if (!ContParsing() && !String.IsNullOrEmpty(GetParseErrorText()) && !GetParseErrorText().StartsWith(prefixMsg))
			{
				SetParseErrorText(prefixMsg + GetParseErrorText());
			}
		}//UpdateErrorText

		/// <summary>
		/// Looks up the column definition and cell text, then emits the cell only when its parse
		/// context can be pushed. The error text gets its row and column prefix before CheckIfError
		/// acts on it. The separator and newline are appended whether or not the push succeeded.
		/// </summary>
		private void EmitFixedTableDataCell(FixedTable fixedTable, Component[] location, int row, int col, string prefixMsg, out Value keyValue, bool appendComma = true, bool appendNewLine = true)
		{
			RecordFieldDef fieldDef = fixedTable.Fields[col];
			string cellText = fixedTable.GetCell(row, col);
            keyValue = null;

			if (PushFixedTableDataCellParseContext(fixedTable, location, row, col))
			{
				EmitFixedTableDataCell(cellText, fieldDef, out keyValue);

				PopParseContext();
				UpdateErrorText(prefixMsg);

				CheckIfError();
			}

            if (appendComma)
            {
                _invStrm.Append(',');
            }

            if (appendNewLine)
            {
                _invStrm.Append(NEWL());
            }
        }//EmitFixedTableDataCell

		/// <summary>
		/// Emits one row as an object with one property per column. Key-column values are collected
		/// in column order, and when the last key column is reached they form a RecordValue that is
		/// compared with the keys of earlier rows. For example, with key columns 0 and 2, rows
		/// (A,x,1) and (A,y,1) produce equal keys, and KEY_DUPLICATE is reported at column 2 of the
		/// second row.
		/// </summary>
		private void EmitFixedTableDataRow(FixedTable fixedTable, Component[] location, int row, List<RecordValue> keys, int lastKeyIndex, bool appendComma = true, bool appendNewLine = true)
		{
			int numFlds = fixedTable.FieldsCount;
			List<Tuple<string, Value>> keyVals = new List<Tuple<string, Value>>();
            RecordFieldDef fieldDef;
            bool allKeyValsNonNull = true;

            _invStrm.Append("{");

            for (int col = 0; col < numFlds && ContParsing(); col++)
			{
				RecordValue key;
				int keyIdx;
				// row + 1 makes row numbers in messages 1-based.
				string prefixMsg = String.Format("Row {0}, Column '{1}': ", row + 1, fixedTable.Fields[col].Name);
                // The column's comma flag is false only for the last column, and the newline is
                // suppressed so the whole row stays on one line.
                EmitFixedTableDataCell(fixedTable, location, row, col, prefixMsg, out Value keyVal, col < numFlds - (1), false);
                fieldDef = fixedTable.Fields[col];
                if (fieldDef.IsKey && ContParsing())
				{
					//This field is part of a key, so make sure it's not a duplicate
                    allKeyValsNonNull = (allKeyValsNonNull && keyVal != null);
                    if (allKeyValsNonNull)
					{
						keyVals.Add(Tuple.Create(fieldDef.Name, keyVal));
						if (col == lastKeyIndex)
						{
							key = new RecordValue(keyVals);
							keyIdx = 0;
							// Linear search through the keys of all earlier rows;
							// RecordValue.Equals decides whether two keys match.
							while (keyIdx < keys.Count && !key.Equals(keys[keyIdx]))
								keyIdx++;
							if (keyIdx < keys.Count)
							{
								if (PushFixedTableDataCellParseContext(fixedTable, location, row, col))
								{
									SetError(Properties.Resources.KEY_DUPLICATE, NO_SCANNER_POS);
									PopParseContext();
									UpdateErrorText(prefixMsg);
									CheckIfError();
								}//if (PushFixedTableDataCellParseContext(fixedTable, location, row, col))
							}//Dup found
							// The key is added even when it is a duplicate, so later rows are
							// still compared against it.
							keys.Add(key);
						}//if (col == lastKeyIndex)
					}//if (allKeyValsNonNull)
				}//if (fieldDef.IsKey...)
			}//for columns

            _invStrm.Append("}");
            if (appendComma)
            {
                _invStrm.Append(',');
            }

            if (appendNewLine)
            {
                _invStrm.Append(NEWL());
            }
        }//EmitFixedTableDataRow

		/// <summary>
		/// Emits the data rows as an array. A table with no rows is reported as NO_DATA_ROWS, and
		/// no array is written. The keys list is created here and shared by all rows, which is what
		/// lets duplicates be found across rows.
		/// </summary>
		private void EmitFixedTableDataRows(FixedTable fixedTable, Component[] location, bool appendComma = true, bool appendNewLine = true)
		{
			int numRows = fixedTable.ActualRowCount;
			int lastKeyIndex = fixedTable.LastKeyIndex;
			List<RecordValue> keys = new List<RecordValue>();

			if (numRows <= 0)
			{
				if (PushFixedTableDataParseContext(fixedTable, location))
				{
					SetError(Properties.Resources.NO_DATA_ROWS, NO_SCANNER_POS);
					PopParseContext();
				}//if (PushFixedTableDataParseContext(fixedTable, location))
				return;
			}//if (numRows <= 0)

            _invStrm.Append("[", NEWL());

            for (int row = 0; row < numRows && ContParsing(); row++)
			{
                // Each row except the last gets a trailing comma, and each row ends with a
                // newline.
                EmitFixedTableDataRow(fixedTable, location, row, keys, lastKeyIndex, row < numRows - (1), true);
            }

            _invStrm.Append("]");
            if (appendComma)
            {
                _invStrm.Append(',');
            }

            if (appendNewLine)
            {
                _invStrm.Append(NEWL());
            }
        }//EmitFixedTableDataRows

        /// <summary>
        /// Writes a fixed table object with its fields and data rows. The table must have at least
        /// one column and at least one key column; otherwise it reports the error and returns
        /// before writing flds. The compDict line is written for every table that gets that far,
        /// but only a top-level table is marked emitted and added to the list.
        /// </summary>
        protected override void EmitFixedTable(FixedTable fixedTable, Component[] location = null)
		{
			bool topLevel = Component.IsTopLevel(fixedTable, location);
			string topLevelName = Component.GetTopLevelName(fixedTable, location);

            _invStrm.Append("item=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitComponentProps(fixedTable, location);
			// Stops here if emitting the component properties raised an error.
			CheckIfError();
            if (fixedTable.FieldsCount <= 0)
			{
				if (PushFixedTableColumnsParseContext(fixedTable, location))
				{
					SetError(Properties.Resources.NO_COLUMNS, NO_SCANNER_POS);
					PopParseContext();
				}//if (PushFixedTableColumnsParseContext(fixedTable, location))
				return;
			}//if (fixedTable.FieldsCount <= 0)

			if (!fixedTable.HasAnyKey)
			{
				if (PushFixedTableColumnsParseContext(fixedTable, location))
				{
					// The message is formatted with the name returned by
					// Component.GetTopLevelName.
					string errMsg = String.Format(Properties.Resources.NO_KEY_COLUMN_TABLE, topLevelName);
					SetError(errMsg, NO_SCANNER_POS);
					PopParseContext();
				}//if (PushFixedTableColumnsParseContext(fixedTable, location))
				return;
			}//if (!fixedTable.HasAnyKey)

            _invStrm.Append("flds", ":");
			EmitRecordFields(fixedTable.Fields);
            _invStrm.Append("data", ":");
			EmitFixedTableDataRows(fixedTable, location);

            _invStrm.Append(EndJSONBlock(RB_SEMICOLON));
            _invStrm.Append("compDict[item.n]=item;", NEWL());

            if (topLevel)
			{
				ComponentEmitted(fixedTable);
                EmittedComponentsList?.Add(fixedTable.Name);
            }
        }//EmitFixedTable

        /// <summary>
        /// Date, number, true/false, group and text formats share the simple emitter, and
        /// multiple-choice formats get their own. The object is then registered in compDict through
        /// the fmt variable, followed by a blank line.
        /// </summary>
        protected override void EmitFormat(Format format)
        {
            switch (format.CompType)
            {
                case CompType.dateFormatType:
                case CompType.numberFormatType:
                case CompType.trueFalseFormatType:
                case CompType.groupFormatType:
                case CompType.textFormatType:
                    EmitSimpleFormat(format);
                    break;

                case CompType.multChoiceFormatType:
                    EmitMultipleChoiceFormat((MultipleChoiceFormat)format);
                    break;
            }

            _invStrm.Append("compDict[fmt.n]=fmt;", NEWL(), NEWL());
            ComponentEmitted(format);
            EmittedComponentsList?.Add(format.Name);
        }

    
        protected override void EmitTextValidation(TextValidation validation)
        {
        }//EmitTextValidation

        /// <summary>
        /// Emits $.SetLng with the id. Custom separators are added only when both are non-zero, and
        /// the default date format can follow only after them because the arguments are positional.
        /// For example, id "en" with ',' and '.' adds those two characters as escaped string
        /// arguments.
        /// </summary>
        private void EmitSetLng(string id, char chCustomThousandsSeparator = '\0', char chCustomDecimalSeparator = '\0', string dfltDateFmt = null)
		{
            _invStrm.Append("$.SetLng(\"", id, "\"");
			if (chCustomThousandsSeparator != '\0' && chCustomDecimalSeparator != '\0')
			{
                _invStrm.Append(", \"", EscapeControlCharacters(chCustomThousandsSeparator.ToString()), "\", \"", EscapeControlCharacters(chCustomDecimalSeparator.ToString()), "\"");
				if (!String.IsNullOrEmpty(dfltDateFmt))
				{
                    _invStrm.Append(", \"", EscapeControlCharacters(dfltDateFmt), "\"");
                }//if (!String.IsNullOrEmpty(dfltDateFmt))
            }//if (chCustomThousandsSeparator != '\0' && chCustomDecimalSeparator != '\0')
            _invStrm.Append(");", NEWL());
		}//EmitSetLng

		/// <summary>
		/// Emits a single character as a string property through the base implementation, passing
		/// true as the third argument.
		/// </summary>
		protected override void EmitCharProp(char c, bool appendComma = true)
		{
			base.EmitStringProp(c.ToString(), appendComma, true);
		}

		protected override void EmitDataSource(DataSource dataSource)
		{
		}

		/// <summary>
		/// A simple format carries the standard component properties plus its text in the f
		/// property.
		/// </summary>
		private void EmitSimpleFormat(Format format)
		{
            _invStrm.Append("fmt=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitComponentProps(format);
            EmitStringProp("f", format.Text, true, true);
            _invStrm.Append(EndJSONBlock(RB_SEMICOLON));
        }//EmitSimpleFormat

		/// <summary>
		/// Writes f only when the format text is non-empty, then writes the choices as the m array.
		/// An empty choice becomes null so later entries keep their index. Other choices become
		/// objects whose t property comes from EmitTextEvaluatorProp, which is given the choice
		/// index i.
		/// </summary>
		private void EmitMultipleChoiceFormat(MultipleChoiceFormat multChoiceFormat)
		{
			string fmtText = multChoiceFormat.Text;
		    
            _invStrm.Append("fmt=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitComponentProps(multChoiceFormat);

			if (!string.IsNullOrEmpty(fmtText))
				EmitStringProp("f", fmtText, true, true);
			
			_invStrm.Append("m:");
            _invStrm.Append(BeginJSONBlock("["));

            for (int i = 0; i < multChoiceFormat.ChoicesCount; i++)
			{
				string choiceText = multChoiceFormat.Choices[i];

				if (string.IsNullOrEmpty(choiceText))
                    _invStrm.Append("null,", NEWL());
			    else
                {
                    _invStrm.Append(BeginJSONBlock("{"));
                    EmitTextEvaluatorProp("t", multChoiceFormat, null, CompPropID.MCFormatChoiceText, choiceText, i);

                    _invStrm.Append(EndJSONBlock(RB_COMMA));
                }
            }

            // Closes the choice array with a comma, then closes the fmt object with a semicolon.
            _invStrm.Append(EndJSONBlock(RS_COMMA));

            _invStrm.Append(EndJSONBlock(RB_SEMICOLON));

		}//EmitMultipleChoiceFormat

		/// <summary>
		/// Writes h only when the field height is above 1 and ml only for a positive maximum
		/// length. Answer suggestions are checked in two steps, each under its own parse context:
		/// first the source component, then the source column. The second step uses optSrc resolved
		/// by the first.
		/// </summary>
		private void EmitTextVariable(TextVariable textVar)
		{
			ParseContext ctx;
			string optSrcCompName;
			int optSrcColIdx;
			string optSrcCol;

			Component optSrcComp = null;
			IOptionSourceComponent optSrc = null;
			Component[] curOptLocation = null;
            int firstKeyIndex;

            _invStrm.Append("item=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitVariableProps(textVar);
			if (textVar.FieldHeight > 1)
				EmitIntProp("h", textVar.FieldHeight);

			if (textVar.MaxLength > 0)
				EmitIntProp("ml", textVar.MaxLength);

			if (textVar.AnswerSuggestionStyle != AnswerSuggestionStyle.None)
			{
				optSrcCompName = textVar.AnswerSuggestionSourceName;
				ctx = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(textVar), textVar.Name, textVar.CompType, CompPropID.TVAnsSrc, -1, -1, ParsePurposeType.UndefinedPurpose);
				if (ContParsing() && PushParseContext(ctx))
				{
					if (String.IsNullOrEmpty(optSrcCompName))
					{
						SetError(Properties.Resources.ANSWER_SUGGESTION_COMPONENT_REQUIRED, NO_SCANNER_POS);
                        return;
                    }
					// Looks the source up among table variables only. If that lookup does not give
					// an option source, a second lookup over all components tells apart a
					// component of the wrong kind (a syntax message plus the expected kinds) from
					// a name that does not exist.
					optSrcComp = GetComponent(optSrcCompName, CompMask.M_TABLE_VAR);
					ProcessComponentReference(optSrcComp);
					optSrc = optSrcComp as IOptionSourceComponent;
					if (optSrc == null)
					{
						string errText;
						if (GetComponent(optSrcCompName, CompMask.M_ALL_COMPONENTS) != null)
						{
							errText = BuildSyntaxErrorMsg(Token.identTkn, optSrcCompName);
							errText += GetCompExpectedText(CompMask.M_TABLE_VAR);
						}
						else
						{
							errText = String.Format(Properties.Resources.DA_COMP_NOT_FOUND, optSrcCompName);
						}
						SetError(errText, NO_SCANNER_POS);
                        return;
                    }
					// A dialog can serve as a source only when it is repeated.
					if (optSrcComp is Dialog && !((Dialog)optSrcComp).IsRepeated)
					{
						SetError(Properties.Resources.ANSWER_SUGGESTION_NOT_REPEATED_DIALOG_OPTION_SOURCE, NO_SCANNER_POS, ((Dialog)optSrcComp).Name);
                        return;
                    }
                    // A source without a key column gets a dialog or table message. CheckIfError
                    // follows, but this branch does not return, so "as" is still written.
                    if (!optSrc.HasAnyKey)
                    {
                        string msg = (optSrcComp is Dialog)
                                   ? Properties.Resources.ANSWER_SUGGESTION_NO_KEY_IN_OPTION_SOURCE_DIALOG
                                   : Properties.Resources.ANSWER_SUGGESTION_NO_KEY_IN_OPTION_SOURCE_TABLE;
                        SetError(msg, NO_SCANNER_POS, optSrcCompName);
                        CheckIfError();
                    }
                    // curOptLocation is never assigned, so the full name is always built without a
                    // location.
                    EmitStringProp("as", Component.GetFullName(optSrcComp, curOptLocation));
					PopParseContext();
				}//ctx

				ctx = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(textVar), textVar.Name, textVar.CompType, CompPropID.TVAnsSrcCol, -1, -1, ParsePurposeType.UndefinedPurpose);
				if (ContParsing() && PushParseContext(ctx))
				{
                    firstKeyIndex = optSrc.FirstKeyIndex;
                    optSrcCol = textVar.AnswerSuggestionSourceColumn;
					// A blank column setting falls back to the source's first key column. If the
					// source has no key column, the index is negative and the column name becomes
					// empty.
					if (String.IsNullOrWhiteSpace(optSrcCol))
					{
						optSrcColIdx = firstKeyIndex;
						optSrcCol = (optSrcColIdx >= 0) ? optSrc.GetLocalName(optSrcColIdx) : String.Empty;
					}//if (String.IsNullOrWhiteSpace(optSrcCol))
                    else
                    {
                        if (!optSrc.IsLocalName(optSrcCol, out optSrcColIdx))
                        {
                            SetError(Properties.Resources.ANSWER_SUGGESTION_COLUMN_MISSING, NO_SCANNER_POS, optSrcCol, optSrcCompName);
                            optSrcCol = String.Empty;
                            return;
                        }
                    }

                    // sc is written even when the column name is empty.
                    EmitStringProp("sc", optSrcCol);

					if (!String.IsNullOrEmpty(optSrcCol))
					{
						// References are processed only when the column matches the explicit
						// setting, never when it was defaulted from the key column.
						if (optSrcCol == textVar.AnswerSuggestionSourceColumn)
						{
							//We're validating the same column the user set, so need to process these the reference
							ProcessComponentReference(optSrc, curOptLocation);
						}//if (optSrcCol == textVar.AnswerSuggestionSourceColumn)
						IRecordComponent optRecSrc = optSrc as IRecordComponent;
						//Adding the line below since optSrc could be DialogComponent as well.
						if (optRecSrc != null)
						{
							if (optSrcCol == textVar.AnswerSuggestionSourceColumn)
							{
								ProcessColumnReference(optRecSrc, curOptLocation, optSrcCol);
							}//if (optSrcCol == tvar.AnswerSuggestionSourceColumn)
						}//if (optRecSrc != null)
						else if (optSrc is Dialog)
						{
							ProcessComponentReference(GetComponent(optSrcCol, CompMask.M_LIST_VAR | CompMask.M_VARIABLE_LIST | CompMask.M_TABLE_VAR | CompMask.M_ALL_VARIABLES));
						}
						// Suggestions must come from a Text column. Any other type is reported
						// with both the found and the expected type names.
						ValType colType = GetLocalType(optSrc, optSrcColIdx);
						if (colType != ValType.Text)
						{
							SetError(Properties.Resources.ANSWER_SUGGESTION_COLUMN_INVALID_TYPE, NO_SCANNER_POS, optSrcCol, Value.ValueName(colType), Value.ValueName(ValType.Text));
                            return;
                        }
                    }//if (!String.IsNullOrEmpty(optSrcCol))
					
					string styleStr = String.Empty;
					// Maps the style to the short code the runtime reads: Combobox is CO,
					// RadioButtons is RB and RadioButtonGrid is RG.
					switch (textVar.AnswerSuggestionStyle)
                    {
						case AnswerSuggestionStyle.Combobox:
							styleStr = "CO";
							 break;
						case AnswerSuggestionStyle.RadioButtons:
							styleStr = "RB";
							break;
						case AnswerSuggestionStyle.RadioButtonGrid:
							styleStr = "RG";
							break;
						case AnswerSuggestionStyle.None:
							// No further work is necesary.
							break;
					}

                    // The style is written only when a column was resolved, so an empty column
                    // never carries a style.
                    if (!String.IsNullOrEmpty(optSrcCol))
                    {
                        EmitStringProp("ss", styleStr);
                    }

                    PopParseContext();
				}//ctx
			}//if (textVar.AnswerSuggestionStyle != AnswerSuggestionStyle.None)

			// The validation text is written as pt only when it is set, and ep is written only
			// when Enter inserts a paragraph.
			if (!String.IsNullOrEmpty(textVar.Validation))
			{
				EmitStringProp("pt", textVar.Validation);
			}

			if (textVar.EnterKeyInsertParagraph)
				EmitBoolProp("ep", true);
		
			_invStrm.Append(EndJSONBlock(RB_SEMICOLON));

        }//EmitTextVariable

		/// <summary>
		/// dp is written only for positive decimal places and cs only for a non-empty symbol. mn
		/// and mx are written only when non-zero, so a limit of exactly 0 produces the same output
		/// as no limit.
		/// </summary>
		private void EmitNumberVariable(NumberVariable numVar)
		{
            _invStrm.Append("item=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitVariableProps(numVar);
			if (numVar.DecimalPlaces > 0)
				EmitIntProp("dp", numVar.DecimalPlaces);

			if (!String.IsNullOrEmpty(numVar.CurrencySymbol))
				EmitStringProp("cs", numVar.CurrencySymbol);

			if (numVar.Min != 0.0)
				EmitDoubleProp("mn", numVar.Min);

			if (numVar.Max != 0.0)
				EmitDoubleProp("mx", numVar.Max);

            _invStrm.Append(EndJSONBlock(RB_SEMICOLON));

		}

		/// <summary>
		/// Date variables need only the common variable properties.
		/// </summary>
		private void EmitDateVariable(DateVariable dateVar)
		{
            _invStrm.Append("item=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitVariableProps(dateVar);
            _invStrm.Append(EndJSONBlock(RB_SEMICOLON));
        }//EmitDateVariable

		/// <summary>
		/// Image variables need only the common variable properties.
		/// </summary>
		private void EmitImageVariable(ImageVariable imageVariable)
		{
            _invStrm.Append("item=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitVariableProps(imageVariable);
            _invStrm.Append(EndJSONBlock(RB_SEMICOLON));
        }

		/// <summary>
		/// sl is written only when the true/false variable is set to stay on the same line, with
		/// two extra true flags passed to EmitBoolProp.
		/// </summary>
		private void EmitTrueFalseVariable(TrueFalseVariable trueFalseVar)
		{
            _invStrm.Append("item=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitVariableProps(trueFalseVar);
			if (trueFalseVar.TrueFalseSameLine)
				EmitBoolProp("sl", true, true, true);
			_invStrm.Append(EndJSONBlock(RB_SEMICOLON));

        }
    }
}
