/*
 * Translates a merge field or another template field into JavaScript and appends it to `_invStrm`.
 * `MergeField` first tries to read a leading name: a script-local name, a column of the optional
 * source component, or a variable with an optional index and field. If that name is not the whole
 * field, it rewinds and parses the field as an expression instead. It then checks the type against
 * the LIST keyword, reads the pad and format after the colon, records format component references,
 * and emits code in one of two shapes, depending on whether component text is being repopulated.
 * `TemplateField` dispatches on the current token when a partially translated template exists,
 * reusing prebuilt code through `FastTemplateField`. `DetectExtraCompRefs` rescans the source with
 * a `NameDetector` to record component and column references from a given position onward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
	public partial class TranslateToJavascriptParser : TranslationParser
	{
		protected override void MergeField()
		{
			Variable mergeVar = null;
			String mergeVarName = string.Empty;
			String sVarName = string.Empty;
			String localName = string.Empty;
			String varExpr = string.Empty;
			String fieldExpr = string.Empty;
			ValType altValType = ValType.Undefined;
			Value altExpr = null;

			bool altInScript;
			int index;
			bool hasList;
			int listTokenStart;
			// Output position before anything is parsed; in the expression path, prefix code is
			// later inserted here, ahead of the code that Expression wrote.
			int mergeInvStreamInsertPos = _invStrm.GetPos();

			// An optional leading LIST keyword; `hasList` is checked later against whether the
			// merged value has a list type.
			hasList = (_token == Token.listTkn);
			if (hasList) {
				GetNextToken(true);
			}
			// Update the token start because "list" might have been there.
			listTokenStart = GetTokenStart();

			// Only a leading variable or identifier token tries the name paths; any other token
			// goes straight to expression parsing below.
			if (_token == Token.varTkn || _token == Token.identTkn) {
				PushComponentReferenceContext();

				// A name local to the script component fills `sVarName`, which later marks the
				// field as an "Array Merge".
				if (_scriptComp != null && InScriptParseContext()
						&& _scriptComp.IsLocalName(GetTokenText(), out altInScript, out index)) {
					sVarName = GetLocalIdent(altInScript, index);
					localName = _scriptComp.GetLocalName(altInScript, index);
					altValType = _scriptComp.GetLocalType(altInScript, index);
					GetNextToken(true);
				}
				else if (_optSrcComp != null && InScriptParseContext()
						&& _optSrcComp.IsLocalName(GetTokenText(), out index)) {

					// T L:D.length
					// T SELECTED:C.columnname
					// T SELECTED:D.columnname

					ProcessComponentReference(_optSrcComp, _optSrcCompLocation);
					// For a record component the current token is treated as a column name; for a
					// dialog it is looked up as a variable.
					if (_optSrcComp is IRecordComponent recordCmp) {
						ProcessColumnReference(recordCmp, _optSrcCompLocation, GetTokenText());
					}
					else if (_optSrcComp is Dialog) {
						ProcessComponentReference(GetComponent(GetTokenText(), CompMask.M_ALL_VARIABLES));
					}

					sVarName = GetLocalColumnIdent(index);
					// The column set may be null, in which case the index is not recorded.
					_optSrcCompColumns?.Add(index);
					localName = _optSrcComp.GetLocalName(index);
					altValType = GetLocalType(_optSrcComp, index);
					GetNextToken(true);
				}
				else {
					// A null result leaves `altExpr` null, so the field falls through to
					// expression parsing.
					mergeVar = ParseVariableName(CompMask.M_ALL_VARIABLES | CompMask.M_RECORD_VAR);
					if (mergeVar != null) {
						ProcessComponentReference(mergeVar);
						if (mergeVar.CompType == CompType.clauseVarType) {
							SetError(Resources.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), Resources.CLAUSES_AND_LIBRARIES);
						}
						else {
							mergeVarName = mergeVar.Name;
							altValType = mergeVar.ValType;

							ScriptRange r = GetTokenRange();

							// Computed variables can be either scalar or list types (with upper limits). Non-
							// computed variables are constrained to scalar. 
							if (mergeVar.CompType != CompType.compVarType && (altValType == ValType.Undefined)) {
								SetError(Resources.UNDEFINED_VALUE_TYPE,
									r,
									mergeVar.Name);
							}
							else if (mergeVar.CompType != CompType.compVarType && (altValType == ValType.List)) {
								SetError(Resources.WRONG_VALUE_TYPE,
									r,
									mergeVar.Name, Value.ValueName(altValType));
							}
							else if (mergeVar.CompType == CompType.imageVarType && IsParsingComponentText()) {
								SetError(Resources.CANNOT_MERGE_IMAGE_VAR,
									r,
									mergeVar.Name);
							}
							else if (mergeVar.CompType == CompType.imageVarType && _formProc != null
									&& _formProc.GetSpecificType() != FORMPROC_SPECIFIC_TYPE.FST_TXT) {
								SetError(Resources.CANNOT_MERGE_IMAGE_VAR,
									r,
									mergeVar.Name);
							}

							// Continue parsing; gather optional qualifier.
							GetNextToken(true);

							// A bracket on the same text line as the variable starts an index for
							// a non-computed variable; its code is captured in a temporary stream
							// as `varExpr`, and the real stream is restored afterwards.
							if (mergeVar.CompType != CompType.compVarType && _token == Token.leftSqrBrktTkn
									&& IsOnSameTextLine(r.EndPos, GetTokenStart())) {
								// Yes, at this point, indexed list variables are fundamentally
								// different from indexed record variables. This is because record
								// variables don't have index fields. That means that the translator
								// "knows" the width/length of index fields -- but not list variables that
								// merely have upper limits. So, the parser can - and does - enforce index
								// field length. But for indexed list variables, we must defer to runtime.
								SourceCodeStream stream = _invStrm;
								_invStrm = new SourceCodeStream();

								EmitManualIndex();

								varExpr = _invStrm.ToString();
								_invStrm = stream;
							}

							// A period or any token in the dot-command range introduces a field
							// qualifier.
							if (_token == Token.periodTkn
									|| (Token.punctBeginDotCmdTkn <= _token && _token <= Token.mergeParagraphReverseDotCmdTkn)) {
								if (mergeVar.CompType == CompType.recordVarType		
										|| mergeVar.CompType == CompType.tableVarType
										|| mergeVar.CompType == CompType.tableVarType
										|| mergeVar.CompType == CompType.fixedTableType) {
									// mergeVar is list of records/tables or a (currently loaded) record/table.
									// get record/table field name
									SourceCodeStream stream = _invStrm;
									_invStrm = new SourceCodeStream();
									// Besides writing the field name into `fieldExpr`, this
									// replaces `altValType` with the field's type, which the
									// format type choice uses later.
									EmitRecordFieldName(mergeVar, out altValType);
									fieldExpr = _invStrm.ToString();
									_invStrm = stream;
								}
								else {
									SetError(Resources.RECORD_FIELD_NOT_SUPPORTED, GetTokenRange());
								}
							}
							else {
								// Make sure we are not merging a record or list variable.
								// (Technically, we can't merge a list of anything, not just records.)
								if (altValType == ValType.Record) {
									SetError(mergeVar.CompType == CompType.recordVarType ?
										Resources.CANNOT_MERGE_RECORD_VARIABLE
											: Resources.CANNOT_MERGE_RECORD_VALUE, r);
								}
								else if (altValType == ValType.RecordList) {
									SetError(mergeVar.CompType == CompType.tableVarType ?
										Resources.CANNOT_MERGE_TABLE_VARIABLE
											: Resources.CANNOT_MERGE_RECORD_LIST_VALUE, r);
								}
							}
						}
					}
				}

				// If the name is followed only by the colon, the end of source or the right brace,
				// it is the whole field, and a dummy value of its type stands in for the type
				// checks below. Otherwise the name begins a larger expression: scanning restarts
				// at 0, LIST is read again, and the name state is cleared so the full expression
				// is parsed below.
				if (ContParsing()) {
					// The merge var stands alone when it is followed by 'at', the end of the text
					// or the end of the field.
					if (_token == Token.colonTkn || _token == Token.endOfSrcTkn || _token == Token.rightBraceTkn) {
						altExpr = Value.DummyValue(altValType);
					}
					else {
						// Otherwise parse the whole field again as an expression.
						SetScanPosition(0);
						GetNextToken(true);
						hasList = _token == Token.listTkn;	
						if (hasList) {
							GetNextToken(true);
						}
						// Update the token start because "list" might have been there.
						listTokenStart = GetTokenStart();
						mergeVar = null;
						sVarName = localName = string.Empty;
						altExpr = null;
						ClearComponentReferenceContext();
					}
				}

				// Paired with the push above, so the reference context stays balanced on every
				// path that entered the name branch.
				PopComponentReferenceContext();
			}

			if (ContParsing()) {
				// If no merge var has been parsed and found, parse an expression to merge.
				if (altExpr == null) {
					int listPos = GetTokenStart();
					altExpr = Expression(ValType.Undefined);
					if (altExpr != null && altExpr.Type() == ValType.Record) {
						SetError(Resources.CANNOT_MERGE_RECORD_VALUE,
							ScriptRange.Create(listPos, GetPrevTokenEnd()));
						altExpr = null;
					}
					if (altExpr != null && altExpr.Type() == ValType.RecordList) {
						SetError(Resources.CANNOT_MERGE_RECORD_LIST_VALUE,
							ScriptRange.Create(listPos, GetPrevTokenEnd()));
						altExpr = null;
					}
				}
				// A list-typed value requires the LIST keyword and a scalar value forbids it; a
				// type of `None` skips both checks, and clearing `altExpr` stops any emission.
				if (altExpr != null && altExpr.Type() != ValType.None
						&& Value.IsListType(altExpr.Type()) && !hasList) {
					SetError(Resources.CANNOT_MERGE_LIST_VALUE_WITHOUT_LIST_KEYWORD,
						ScriptRange.Create(listTokenStart, GetPrevTokenEnd()),
						Value.ValueName(altExpr.Type()), "LIST");
					altExpr = null;
				}
				if (altExpr != null && altExpr.Type() != ValType.None
						&& !Value.IsListType(altExpr.Type()) && hasList) {
					SetError(Resources.CANNOT_MERGE_SCALAR_VALUE_WITH_LIST_KEYWORD,
						ScriptRange.Create(listTokenStart, GetPrevTokenEnd()),
						Value.ValueName(altExpr.Type()), "LIST");
					altExpr = null;
				}

				// By this point the merge var has been parsed and found, or an expression has been
				// parsed and found. try to continue parsing for 'format' token.
				if (altExpr != null) {
					char padChar = ' ';
					int padLen = 0;
					bool padRight = false;
					string thousandsSeparator = string.Empty;
					string decimalSeparator = string.Empty;
					HDStringTable formatStringTable = new HDStringTable(2);
					string mergeVarEscapedName = string.Empty;
					bool hasPad = false;
					bool hasFormat = false;
					bool mergeFloat = false;
					// These defaults mean no padding, no separators and no format when no colon
					// follows.
					bool useFormatComponents = UseFormatComponents();

					// Determine if there's a format string.
					int at_pos = GetScanPosition();
					// A colon may begin a pad string; if `GetPadInfo` rejects the text, scanning
					// returns to the colon and the colon token is restored, so `ParseFormat` still
					// sees it.
					if (_token == Token.colonTkn) {
						// But wait! Just because we see "AT" doesn't mean we've got a format string.
						// We need to check our format string syntax as well.
						GetNextFormatToken();
						if (FormatUtil.GetPadInfo(GetFormatTokenText(), out padChar, out padLen,
								out padRight, out thousandsSeparator, out decimalSeparator)) {
							hasPad = true;
							GetNextToken(true);
						}
						else {
							// Not a pad string; go back to the 'at'.
							SetScanPosition(at_pos);
							_token = Token.colonTkn;
						}

						// Parse format string if there is one.
						if (!ParseFormat(altExpr.Type() != ValType.None ? altExpr.Type()
								: (mergeVar == null || mergeVar.CompType == CompType.recordVarType
								|| mergeVar.CompType == CompType.tableVarType) ? altValType : mergeVar.ValType,
								formatStringTable, out hasFormat)) {
							return;
						}
					}

					// Repopulating component text selects the `sb.push($.FmV(...))` forms;
					// otherwise the `$.Mrg`/`$.Mrs` or `$.BeI`/`$.EnI` forms are emitted.
					bool bRepopulating = IsParsingComponentText();

					String str;
					// Entry 0 of the format table names the format component, looked up with the
					// mask for the value type. Multiple choice references entry 0 even when
					// `useFormatComponents` is false, and entry 1, when present, as a variable.
					if (hasFormat && formatStringTable.NumEntries() > 0) {
						switch (altExpr.Type()) {
						case ValType.Date:
							// Fm_ddd
							if (useFormatComponents) {
								ProcessComponentReference(GetComponent(formatStringTable[0], CompMask.M_DATE_FORMAT));
							}
							break;

						case ValType.Text:
							if (useFormatComponents) {
								ProcessComponentReference(GetComponent(formatStringTable[0], CompMask.M_TEXT_FORMAT));
							}
							break;

						case ValType.Number:
							// Fm_nnn
							if (useFormatComponents) {
								ProcessComponentReference(GetComponent(formatStringTable[0], CompMask.M_NUMBER_FORMAT));
							}
							break;

						case ValType.DMY:
							// Fm_ttt
							if (useFormatComponents) {
								ProcessComponentReference(GetComponent(formatStringTable[0], CompMask.M_DATE_FORMAT));
							}
							break;

						case ValType.MultipleChoice:
							// Fm_mmm
							ProcessComponentReference(GetComponent(formatStringTable[0], CompMask.M_MULT_CHOICE_FORMAT));
							// Fm_IfIsEmpty_vp
							if (formatStringTable.NumEntries() > 1 && useFormatComponents) {
								ProcessComponentReference(GetComponent(formatStringTable[1], CompMask.M_ALL_VARIABLES));
							}
							break;

						case ValType.List:
							if (useFormatComponents) {
								ProcessComponentReference(GetComponent(formatStringTable[0], CompMask.M_TEXT_FORMAT));
							}
							break;
						}
					}

					// `mergeFloat` is true whenever a pad or format was given.
					if (bRepopulating) {
						mergeFloat = hasPad || hasFormat;
						if (!String.IsNullOrEmpty(sVarName)) {
							// "Array Merge"
							mergeVarEscapedName = localName;
						}
						else if (mergeVar == null) {
							// For an expression, the escaped name is the source text before the
							// first colon, trimmed of spaces; for example, "Price * 2 : ..." gives
							// "Price * 2".
							mergeVarEscapedName = _scanner.GetSourceText();
							int pos = mergeVarEscapedName.IndexOf(':');
							if (pos >= 0) {
								mergeVarEscapedName = mergeVarEscapedName.Substring(0, pos);
							}
							mergeVarEscapedName = mergeVarEscapedName.Trim(new char[] { ' ' });
						}
					}

					// Handler for "Array Merge"
					if (!String.IsNullOrEmpty(sVarName)) {
						if (bRepopulating) {
							_invStrm.Append("sb.push($.FmV(", sVarName, ",");
							EmitFormatParameters(mergeVarName, mergeVarEscapedName, mergeFloat, padLen,
								padChar, padRight, thousandsSeparator, decimalSeparator, formatStringTable);
							_invStrm.Append("));", NEWL());
							return;
						}
					}
					else if (mergeVar != null) {
						if (bRepopulating) {
							#region REPOPULATE

							// Each repopulated merge is bracketed by `$.PsU()` and `$.PpU()`.
							_invStrm.Append("$.PsU();", NEWL());

							if (mergeVar.CompType == CompType.compVarType) {
								ComputedVariable computedVar = (ComputedVariable)mergeVar;

								_invStrm.Append("sb.push($.FmV(");
								// A computed variable with parameters is emitted as a call with
								// arguments through `EmitFunction`; otherwise it is
								// `this.<name>_Script()`.
								if (computedVar.HasParameters()) { 
									EmitFunction(new CompFunctionDef(computedVar), EscapeIdent(computedVar.Name) + "_Script");
								}
								else {
									_invStrm.Append("this.", EscapeIdent(computedVar.Name), "_Script()");
								}
								_invStrm.Append(",");
								EmitFormatParameters(mergeVarName, mergeVarEscapedName, mergeFloat, padLen,
									padChar, padRight, thousandsSeparator, decimalSeparator,
										formatStringTable);
								_invStrm.Append("));", NEWL());
							}
							else {
								_invStrm.Append("sb.push($.FmV(");
								// The value is `$.GV("name")`, or `$.GV("name",index)` when
								// indexed. A field wraps it as `$.GFV(value,field)` for record and
								// table variables, or `$.GAF("name",value,field)` for other types;
								// for example, an indexed record field gives
								// `$.GFV($.GV("R",i),f)`.
								if (!String.IsNullOrEmpty(fieldExpr)) {
									if (mergeVar.CompType == CompType.recordVarType || mergeVar.CompType == CompType.tableVarType) {
										_invStrm.Append("$.GFV(");
									}
									else {
										_invStrm.Append("$.GAF(\"", EscapeName(mergeVar), "\",");
									}
								}
								if (String.IsNullOrEmpty(varExpr)) {
									_invStrm.Append("$.GV(\"", EscapeName(mergeVar), "\")");
								}
								else {
									_invStrm.Append("$.GV(\"", EscapeName(mergeVar), "\",", varExpr, ")");
								}
								if (!String.IsNullOrEmpty(fieldExpr)) {
									_invStrm.Append(",", fieldExpr, ")");
								}
								_invStrm.Append(",");
								EmitFormatParameters(mergeVarName, mergeVarEscapedName, mergeFloat, padLen,
									padChar, padRight, thousandsSeparator, decimalSeparator,
										formatStringTable);
								_invStrm.Append("));", NEWL());
							}

							_invStrm.Append("$.PpU();", NEWL());

							#endregion

							return;
						}

						// Outside repopulation, code is emitted only when the merge is indexed,
						// the variable is not yet defined, or it is a selection variable with a
						// field; a plain merge of an already defined variable emits nothing here.
						if (!string.IsNullOrEmpty(varExpr)
							|| !IsMergeVariableDefined(mergeVar)
							|| !string.IsNullOrEmpty(fieldExpr) && mergeVar is SelectionVariable) {
							bool isArrayMerge = !string.IsNullOrEmpty(fieldExpr) && mergeVar is SelectionVariable;

							if (mergeVar.CompType == CompType.compVarType) {
								#region OPTIMIZING_COMPUTED

								ComputedVariable computedVar = (ComputedVariable)mergeVar;

								// A computed variable's script call is wrapped in `$.BeI`/`$.PsU`
								// … `$.PpU`/`$.EnI`.
								_invStrm.Append("$.BeI();", NEWL());
								_invStrm.Append("$.PsU();", NEWL());
								if (computedVar.HasParameters()) {
									EmitFunction(new CompFunctionDef(computedVar), EscapeIdent(computedVar.Name) + "_Script");
								}
								else {
									_invStrm.Append("this.", EscapeIdent(computedVar.Name), "_Script()");
								}
								_invStrm.Append(";", NEWL());
								_invStrm.Append("$.PpU();", NEWL());
								_invStrm.Append("$.EnI();", NEWL());

								#endregion
							}
							else if (string.IsNullOrEmpty(varExpr)) {
								#region OPTIMIZING_NON_COMPUTED

								// A selection variable with a field uses `$.Mrs`, passing the
								// field; others use `$.Mrg`.
								if (isArrayMerge) {
									_invStrm.Append("$.Mrs(\"", EscapeName(mergeVar), "\",", fieldExpr, ");", NEWL());
								}
								else {
									_invStrm.Append("$.Mrg(\"", EscapeName(mergeVar), "\");", NEWL());
								}

								#endregion
							}
							else {
								#region OPTIMIZING_COMPUTED_WITH_ARGS

								_invStrm.Append("$.PsU();", NEWL());

								if (isArrayMerge) {
									// The index expression is passed as the last argument.
									_invStrm.Append("$.Mrs(\"", EscapeName(mergeVar), "\",", fieldExpr, ",", varExpr,
										");", NEWL());
								}
								else {
									_invStrm.Append("$.Mrg(\"", EscapeName(mergeVar), "\",", varExpr,
										");", NEWL());
								}
								_invStrm.Append("$.PpU();", NEWL());

								#endregion
							}

							// Only an unindexed, non-array merge at the top level, outside any
							// conditional, repeat or while block, defines the variable; later
							// plain merges of it then fail the test above and emit nothing.
							if (string.IsNullOrEmpty(varExpr) && GetCondStackDepth() == 0
									&& GetRepeatStackDepth() == 0 && GetWhileStackDepth() == 0
									&& !isArrayMerge) {
								DefineMergeVariable(mergeVar);
							}

							return;
						}
					}
					else {
						#region EXPRESSION

						// The expression's code already sits after the insert position, so the
						// prefix is inserted before it and the suffix appended. Repopulating gives
						// `$.PsU(); sb.push($.FmV(<expr>,<format args>)); $.PpU();`.
						if (bRepopulating) {
							str = "$.PsU();";
							str += NEWL();
							str += "sb.push($.FmV(";
							_invStrm.Insert(mergeInvStreamInsertPos, str);
							_invStrm.Append(",");
							EmitFormatParameters(mergeVarName, mergeVarEscapedName, hasPad || hasFormat, padLen,
								padChar, padRight, thousandsSeparator, decimalSeparator,
									formatStringTable);
							_invStrm.Append("));", NEWL());
							_invStrm.Append("$.PpU();", NEWL());
						}
						else {
							str = "$.BeI();";
							str += NEWL();
							str += "$.PsU();";
							str += NEWL();
							_invStrm.Insert(mergeInvStreamInsertPos, str);
							_invStrm.Append(";", NEWL());
							_invStrm.Append("$.PpU();", NEWL());
							_invStrm.Append("$.EnI();", NEWL());
						}

						#endregion
					}
				}
			}
		}

		/// <summary>
		/// Reuses the code already translated for this field's text instead of reparsing it;
		/// setting `_token` to the end of source lets `TemplateField`'s end-of-field check pass.
		/// </summary>
		private void FastTemplateField(string fieldText)
		{
			IReadOnlyDictionary<string, TranslatedTemplateField> fields =
				_parseItem.PartiallyTranslatedTemplate.TranslatedTemplateFields.TranslatedFields;
			var field = fields[fieldText];
			string code = field.EmittedInterviewFunctionPart;
			_token = Token.endOfSrcTkn;

			if (field.FieldKind == FieldKind.Merge && field.MergeVars != null) {
				int mergeVarCount = 0;
				int compiledMergeVarCount = 0;

				bool containsComputed = false;
				foreach (Variable v in field.MergeVars) {
					// Only the first merge variable is checked, and only for text form processors:
					// an image variable needs a picture insert position, and a non-image variable
					// must not have one. Either error returns without emitting code.
					if (mergeVarCount == 0 && _formProc != null
							&& _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_TXT) {
						// Disallow images except in picture fields.

						bool resultBool;
						string resultString;
						resultBool = ((ITextFormProc)_formProc).IsValidFileInsertPos(null,
							INSERT_FILE_OPTIONS.IMAGE_FILE, out resultString);

						if (v.CompType == CompType.imageVarType && !resultBool) {
							SetError(Resources.CANNOT_MERGE_IMAGE_VAR_IN_NON_PICTURE_FIELD,
								NO_SCANNER_POS,
								Component.CompTypeNameFull(v.CompType), v.Name);
							return;
						}
						else if (v.CompType != CompType.imageVarType && resultBool) {
							SetError(Resources.CANNOT_MERGE_NON_IMAGE_VAR_IN_PICTURE_FIELD,
								NO_SCANNER_POS,
								Component.CompTypeNameFull(v.CompType), v.Name);
							return;
						}
					}

					mergeVarCount++;
					// Undefined variables are defined only outside all blocks; already defined
					// ones are counted as compiled.
					if (!IsMergeVariableDefined(v)) {
						if (GetCondStackDepth() == 0 && GetRepeatStackDepth() == 0 && GetWhileStackDepth() == 0) {
							DefineMergeVariable(v);
						}
					}
					else {
						// This reflects only the last already defined variable seen.
						containsComputed = (v.CompType == CompType.compVarType);
						compiledMergeVarCount++;
					}
				}

				// With exactly one merge variable that is already defined, the code is skipped if
				// that variable is computed or the code starts with `$.Mrg(`.
				if (mergeVarCount == 1 && mergeVarCount == compiledMergeVarCount) {
					if (containsComputed == true || code.StartsWith("$.Mrg(")) {
						return;
					}
				}
			}

			// Pretty-formatted code is reindented by the block indent minus 2, and only when the
			// indent exceeds 2.
			if (field.UsePrettyFormatting && _invStrm.GetBlockIndent() > 2) {
				code = Util.IndentString(code, _invStrm.GetBlockIndent() - 2, false);
			}
			_invStrm.Append(code);
		}

		/// <summary>
		/// Dispatches on the field's first token when prebuilt code exists; without a partially
		/// translated template, the base class handles the field.
		/// </summary>
		protected override void TemplateField(string fieldText) {
			if (_parseItem.PartiallyTranslatedTemplate != null) {
				switch (_token) {
					case Token.assembleTkn:
						{
							FastTemplateField(fieldText);
							break;
						}
					case Token.askTkn:
						{
							AssembleField();
							break;
						}
					case Token.commentTkn:
						{
							FastTemplateField(fieldText);
							break;
						}
					case Token.ifTkn:
						{
							if (PreParseIf()) {
								FastTemplateField(fieldText);
								// Each if raises the block indent by 2 and pushes that amount, so
								// the matching end can undo it.
								_invStrm.SetBlockIndent(_invStrm.GetBlockIndent() + 2);
								_ifBlockStack.Push(2);
							}
							break;
						}
					case Token.elseIfTkn:
						{
							if (PreParseElseIf()) {
								// Each else-if adds 2 more to the top entry; for example, an if
								// with two else-ifs leaves the top at 6.
								_invStrm.CondRemovePrevTab();
								FastTemplateField(fieldText);
								_invStrm.SetBlockIndent(_invStrm.GetBlockIndent() + 2);
								_ifBlockStack.Push(_ifBlockStack.Pop() + 2);
							}
							break;
						}
					case Token.elseTkn:
						{
							if (PreParseElse()) {
								ElseField();
							}
							break;
						}
					case Token.endIfTkn:
						{
							if (PreParseEndIf()) {
								EndIfField();
							}
							break;
						}
					case Token.playTkn:
						{
							FastTemplateField(fieldText);
							break;
						}
					case Token.insertTkn:
						{
							InsertField();
							break;
						}
					case Token.endInsertTkn:
						{
							EndInsertField();
							break;
						}
					case Token.languageTkn:
						{
							PlayField();
							break;
						}
					case Token.incrementTkn:
					case Token.decrementTkn:
						{
							FastTemplateField(fieldText);
							break;
						}
					case Token.setTkn:
						{
							FastTemplateField(fieldText);
							break;
						}
					case Token.repeatTkn:
						{
							if (RepeatField()) {
								PushRepeatParseContext();
							}
							break;
						}
					case Token.nextTkn:
						{
							if (PreParseNextRepeat()) {
								NextField();
								ResetTopRepeatParseContext();
							}
							break;
						}
					case Token.endRepeatTkn:
						{
							if (PreParseNextRepeat()) {
								EndRepeatField();
								PopRepeatParseContext();
							}
							break;
						}
					case Token.paraNum1Tkn:
					case Token.paraNum2Tkn:
					case Token.paraNum3Tkn:
					case Token.paraNum4Tkn:
					case Token.paraNum5Tkn:
					case Token.paraNum6Tkn:
					case Token.paraNum7Tkn:
					case Token.paraNum8Tkn:
					case Token.paraNum9Tkn:
						{
							ParaNumField();
							break;
						}
					case Token.debugTkn:
						{
							DebugField();
							break;
						}
					case Token.headerTkn:
						break;
					case Token.footerTkn:
						break;
					default:
						// Dot commands, spans and span ends are handled separately only for
						// text-class form processors.
						if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT) {
							if (IsTokenDotCmd()) {
								DotCommandField();
							}
							else {
								switch (_token) {
									case Token.spanTkn:
										if (PreParseSpan()) {
											SpanField();
										}
										break;

									case Token.endSpanTkn:
										if (PreParseEndSpan()) {
											EndSpanField();
										}
										break;

									default:
										// All other template fields are written to output.
										FastTemplateField(fieldText);
										break;
								}
							}
						}
						else {
							FastTemplateField(fieldText);
						}
						break;
				}
				// After a handler runs, any token left other than the end of source or the right
				// brace means unexpected trailing text.
				if (ContParsing() && _token != Token.endOfSrcTkn && _token != Token.rightBraceTkn) {
					SetSyntaxError(Resources.DA_EXPECT_FIELD_END);
				}
			} else {
				base.TemplateField(fieldText);
			}
		}

		/// <summary>
		/// Scans the whole source from position 0 so that the `NameDetector` sees earlier names,
		/// but records references only for tokens starting at or after `pos`. The origin's parser
		/// stack is pushed in reverse enumeration order, so its first enumerated item ends on top.
		/// </summary>
		private void DetectExtraCompRefs(IScriptComponent scriptComp, int pos, ParseOrigin origin)
		{
			var nameDetector = new NameDetector(_parseItem.ComponentContext, _scanner, scriptComp, null, null);
			var allowWord = true;
			var foundAny = false;

			ParseContext context = GetTopParseContext();

			// Load the ParserContextStack that the NameDetector needs.

			_parseContextStack.Clear();
			foreach (ParseContext item in Enumerable.Reverse(origin.ParserStack)) {
				_parseContextStack.Push(item);
			}
			SetScanPosition(0);

			while (true) {
				_token = _scanner.GetToken(allowWord);
				// The top context follows each token start so the detector works against the
				// current position.
				context = GetTopParseContext();
				if (context != null) {
					context.SetScanPosition(_scanner.GetTokenStart());
				}

				if (_token == Token.endOfSrcTkn) {
					break;
				}

				NameKind nameKind;
				bool nameIsComponent;
				string escName;
				IRecordComponent recordComp;
				Component[] sels;
				int colIndex;
				bool isTopLevel;

				foundAny = nameDetector.TryDetectName(_token, out nameKind, out nameIsComponent, out escName,
					out recordComp, out sels, out colIndex, out isTopLevel);
				// Tokens before `pos` still pass through `TryDetectName`, keeping the detector's
				// state in step, but record nothing.
				if (GetTokenStart() < pos) {
					continue;
				}

				if (!string.IsNullOrEmpty(escName)) {
					ProcessComponentReference(GetComponent(escName, CompMask.M_ALL_COMPONENTS));
				}

				if (foundAny && nameIsComponent) {
					if (nameKind == NameKind.Component) {
						ProcessComponentReference(GetComponent(GetTokenText(), CompMask.M_ALL_VARIABLES));
					}
					else if (recordComp != null) {
						// Of the record kinds, only table columns and record fields lead to a
						// column reference.
						if (nameKind != NameKind.TableColumn && nameKind != NameKind.RecordField) {
							// Not a record column or a local script column, nothing to do.
							continue;
						}

						// The record itself is referenced only when both the detector and
						// `Component.IsTopLevel` say it is top level.
						if (isTopLevel && Component.IsTopLevel((Component)recordComp, sels)) {
							ProcessComponentReference(recordComp, sels);
						}

						ProcessColumnReference(recordComp, sels, recordComp.GetLocalName(colIndex));
					}
				}
			}

			// Restores the scan to `pos` and reads its token again, so the caller resumes where it
			// was.
			SetScanPosition(pos);
			_token = _scanner.GetToken(allowWord);

			// Discard the loaded parse contexts.
			_parseContextStack.Clear();
		}
	}
}
