/*
 * Writes JavaScript object-literal items for multiple-choice variables, single- and multi-select
 * variables and dialog elements into the current output stream. Each item is written as "item=",
 * an opened JSON block, shared props, type-specific props and a closing terminator. Single- and
 * multi-select variables share EmitSelectionVariablePart, which may first emit a nested fixed
 * table, then resolves and checks the option source. It also generates a display-column function
 * through EmitColumnExpression, which writes into the method stream and temporarily replaces the
 * scanner, token and option-source fields before restoring them. Checks run inside pushed parse
 * contexts so errors are tied to a property, and most steps are skipped once ContParsing reports a
 * stop.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Parser {
	public partial class TranslateToJavascriptParser : TranslationParser {

		/// <summary>
		/// Build a result Multiple Choice Variable.
		/// </summary>
		private void EmitMultipleChoiceVariable(MultipleChoiceVariable multChoiceVar) {
			// Names of options flagged auto-select are gathered while the options list is written
			// and emitted later as the "dv" array.
			List<string> autoSelectOptionNames = new List<string>();
			_invStrm.Append("item=");

			_invStrm.Append(BeginJSONBlock("{"));

			// emit base variable props first
			this.EmitVariableProps(multChoiceVar, true);

			Option option;
			int count = multChoiceVar.OptionsCount;
			// With zero options the "l" key is not written at all.
			if (count > 0) {
				// options list - begin
				_invStrm.Append("l:");
				_invStrm.Append(BeginJSONBlock("["));
				for (int i = 0; i < count; i++) {
					option = multChoiceVar.Options[i];
					if (option.IsAutoSelect)
						autoSelectOptionNames.Add(option.Name);
					_invStrm.Append(BeginJSONBlock("{"));
					
					// emit option name and prompt
					EmitStringProp("n", option.Name, true, true);
					// The option index i is passed with the shared property ID, so each option's
					// prompt and resource are handled under the same property but for a distinct
					// option.
					EmitTextEvaluatorProp("p", multChoiceVar, null, CompPropID.MCOptionPromptText, option.Prompt, i);
					EmitResourceProp("r", multChoiceVar, CompPropID.MCOptionResourceText, option.Resource, i);

					// option - end
					_invStrm.Append(EndJSONBlock(RB_COMMA));
				}
				// options list - end
				_invStrm.Append(EndJSONBlock(RS_COMMA));
			}

			// Each style maps to a two-letter code; a style not listed here leaves the empty
			// string, which is still written as "s".
			string style = string.Empty;
			switch (multChoiceVar.Style) {
				case MultipleChoiceStyle.RadioButtons:
					style = "RB";
					break;
				case MultipleChoiceStyle.SingleSelList:
					style = "SL";
					break;
				case MultipleChoiceStyle.Combobox:
					style = "CO";
					break;
				case MultipleChoiceStyle.RadioButtonGrid:
					style = "RG";
					break;
				case MultipleChoiceStyle.Checkboxes:
					style = "CB";
					break;
				case MultipleChoiceStyle.MultipleSelList:
					style = "ML";
					break;
				case MultipleChoiceStyle.CheckboxGrid:
					style = "CG";
					break;
			}
			EmitStringProp("s", style, true, true);

			// "ot" is only written when other answers are allowed; otherwise no key is emitted.
			if (multChoiceVar.OtherAllowed) {
				EmitBoolProp("ot", true, true, true);
			}

			string defaultMergeList = multChoiceVar.DefaultMergeList;
			// The merge-list name is written as "dm" and then resolved as a multiple-choice format
			// component. This happens inside a parse context for MCDefaultMergeList, so reference
			// processing and errors point at that property.
			if (!string.IsNullOrEmpty(defaultMergeList)) {
				EmitStringProp("dm", defaultMergeList, true, true);
				ParseContext parseContext = new CompTextParseContext(
					_parseItem.ItemFilePath,
					_parseItem.ComponentContext.GetFilePath(multChoiceVar),
					multChoiceVar.Name, multChoiceVar.CompType,
					CompPropID.MCDefaultMergeList,
					ScriptRange.NO_POS, ScriptRange.NO_POS, ParsePurposeType.UndefinedPurpose);
				// PopParseContext runs only when the push succeeded, keeping pushes and pops
				// paired.
				if (this.ContParsing() && this.PushParseContext(parseContext)) {
					this.ProcessComponentReference(multChoiceVar, this.GetComponent(defaultMergeList, CompMask.M_MULT_CHOICE_FORMAT));
					this.PopParseContext();
				}
			}

			// The "dv" array is written only when at least one option is auto-select and the
			// effective library is not saving features for the EVMEDEX2009 save version.
			bool saveDVF = _baseParseItem.GetEffectiveCompLib().ShouldSaveEvmeDexVersionFeatures(SaveAsVersion.EVMEDEX2009);
			if (autoSelectOptionNames.Count > 0 && !saveDVF) {
				// auto select options list - begin
				_invStrm.Append("dv:");
				_invStrm.Append(BeginJSONBlock("["));
				for (int i = 0; i < autoSelectOptionNames.Count; i++) {
					base.EmitStringProp(autoSelectOptionNames[i], true, false);
				}
				// auto select options list - end
				_invStrm.Append(EndJSONBlock(RS_COMMA));
			}

			// object item - end
			_invStrm.Append(EndJSONBlock(TranslateToJavascriptParser.RB_SEMICOLON));
		}

		/// <summary>
		/// Generates a JavaScript function named functionName that takes a row index i, fetches a
		/// record with $.GRV and returns the value of expressionText. The output goes to
		/// _methodStrm, not the item stream. valType stays Unanswered unless the expression has a
		/// valid column type and references at least one field of the option source.
		/// </summary>
		private void EmitColumnExpression(string functionName, string expressionText, string recordCompName, IOptionSourceComponent optSrcComp, Component[] optSrcCompLocation, out ValType valType) {
			SourceCodeStream oldInvStrm = _invStrm;
			// Redirecting _invStrm lets every emit helper write into the method stream; the
			// original stream is put back at the end.
			_invStrm = _methodStrm;
			valType = ValType.Unanswered;

			_invStrm.Append(functionName, ":function(i)", NEWL());
			_invStrm.Append(BeginBlock("{"));
			EmitLocalVariable(Result);
			_invStrm.Append("var record=$.GRV(\"", EscapeControlCharacters(recordCompName), "\",i,[");
			// The field-name list is only known after parsing, so this position inside "[...]" is
			// kept and filled in later. For example, an expression that uses fields 0 and 2, named
			// Code and Label, ends up as $.GRV("Tbl",i,["Code","Label"]) with quoted, escaped
			// names.
			int recordDefInsertPos1 = _invStrm.GetPos();
			_invStrm.Append("]);", NEWL());
			// $.PsU() here and $.PpU() after the expression bracket the generated expression code
			// as a pair.
			_invStrm.Append("$.PsU();", NEWL());

			// emit code for the expression
			_invStrm.Append("result=");
			Value argResult = null;
			// The outer scanner and token are saved because the expression is parsed by a fresh
			// text scanner, and the outer parse must resume at its own position afterwards.
			IScanner save = this._scanner;
			Token saveToken = this._token;

			this._scanner = ScannerFactory.CreateTextScanner(expressionText);

			IScriptComponent saveScriptComp;
			IOptionSourceComponent saveOptSrcComp;
			Component[] saveOptSrcCompLocation;
			HashSet<int> saveOptSrcCompColumns;
			Value saveCompVarResult;
			ValType saveCompVarType;

			// All option-source and computed-variable state is saved and replaced for the nested
			// parse. _optSrcCompColumns starts empty so that, afterwards, it holds only the field
			// indices this expression referenced.
			saveScriptComp = this._scriptComp;
			saveOptSrcComp = this._optSrcComp;
			saveOptSrcCompLocation = this._optSrcCompLocation;
			saveOptSrcCompColumns = this._optSrcCompColumns;
			saveCompVarResult = this._compVarResult;
			saveCompVarType = this._compVarType;

			this._scriptComp = null;
			this._optSrcComp = optSrcComp;
			this._optSrcCompLocation = optSrcCompLocation;
			this._optSrcCompColumns = new HashSet<int>();
			this._compVarResult = new UnansweredValue();
			this._compVarType = ValType.Unanswered;

			this.GetNextToken(true);

			// The first token's start is kept so errors can span the whole expression, up to the
			// end of the last consumed token.
			int firstTokenStart = this.GetTokenStart();
			this.GetTokenRange();

			// The expression is parsed with no expected type; its result type is checked
			// afterwards.
			argResult = this.Expression(ValType.Unanswered);

			if (this.ContParsing() && argResult != null) {
				// There are three outcomes. A non-column result type is an error, and so is a
				// valid type that references no field. Otherwise the type is returned and the
				// record list is filled in. In both error cases the list stays "[]".
				if (!Value.IsValidColumnType(argResult.Type())) {
					this.SetError(Resources.WRONG_COLUMN_EXPR_TYPE, ScriptRange.Create(firstTokenStart, this.GetPrevTokenEnd()));
				} else if (_optSrcCompColumns.Count == 0) {
					this.SetError(Resources.WRONG_COLUMN_EXPR_NO_REF, ScriptRange.Create(firstTokenStart, this.GetPrevTokenEnd()));
				} else {
					valType = argResult.Type();
					List<string> names = new List<string>();
					// Walking fields by index puts the names in field order, not in the order the
					// expression mentions them.
					for (int f = 0; f < _optSrcComp.FieldsCount; ++f) {
						if (_optSrcCompColumns.Contains(f)) {
							names.Add(_optSrcComp.GetLocalName(f));
						}
					}
					string recordDef = string.Join(",", names.Select((n) => { return Util.InQuotes(EscapeControlCharacters(n)); }));
					_invStrm.Insert(recordDefInsertPos1, recordDef);
				}
			}
			// Trailing commas are skipped; any other token left before end of source is reported
			// as a syntax error.
			while (this.ContParsing() && _token == Token.commaTkn) {
				GetNextToken(true);
			}
			if (this.ContParsing() && this._token != Token.endOfSrcTkn) {
				this.SetSyntaxError(Resources.DA_EXPECT_SCRIPT_END);
			}

			// Restoration runs on every path that reaches here, including after errors, so the
			// caller's parser state is unchanged.
			this._compVarType = saveCompVarType;
			this._compVarResult = saveCompVarResult;

			this._scriptComp = saveScriptComp;
			this._optSrcComp = saveOptSrcComp;
			this._optSrcCompLocation = saveOptSrcCompLocation;
			this._optSrcCompColumns = saveOptSrcCompColumns;

			this._scanner = save;
			this._token = saveToken;
			_invStrm.Append(";", NEWL());
			_invStrm.Append("$.PpU();", NEWL());
			_invStrm.Append("return ", Result, ";", NEWL()); // return result
			_invStrm.Append(EndBlock(RB_COMMA)); // end of method body and column record property
			_invStrm.Append(NEWL());
			// The item stream is restored so that later emits continue the caller's object.
			_invStrm = oldInvStrm;
		}

		/// <summary>
		/// Asks selVar for an option-source cycle, resolving names through GetComponent, and builds
		/// the message from the returned path, quoted and joined with " -&gt; ". If the path's
		/// first and last names differ, the loop closes on a later component and that last name is
		/// passed to the CIRCLE2 message. For example, A, B, C, B gives "'A' -&gt; 'B' -&gt; 'C'
		/// -&gt; 'B'" naming B, while A, B, A uses the plain message.
		/// </summary>
		private bool HasOptionSourceCircle(SelectionVariable selVar, out string errMsg) {

			IEnumerable<string> circleNames;

			if (selVar.HasOptionSourceCircle(this.GetComponent, out circleNames)) {
				List<string> names = circleNames.ToList();
				string comps = string.Join(" -> ", names.Select((n) => { return "'" + n + "'"; }));
				if (names.Count > 0 && names[0] != names[names.Count - 1]) {
					errMsg = string.Format(Resources.SV_OPTION_SOURCE_CIRCLE2, selVar.Name, names[names.Count - 1], comps);
				} else {
					errMsg = string.Format(Resources.SV_OPTION_SOURCE_CIRCLE, selVar.Name, comps);
				}
				return true;
			}

			// With no cycle the message is empty and false is returned.
			errMsg = string.Empty;
			return false;
		}

		/// <summary>
		/// Shared first half of single- and multi-select output: it opens the item's JSON block but
		/// does not close it. Callers append their style props and the closing terminator. It
		/// checks the option source, its keys and the answer type, and emits "ans", "dsp", "ol" and
		/// "dcy".
		/// </summary>
		private void EmitSelectionVariablePart(SelectionVariable selVar) {

			IOptionSourceComponent optSrcComp = null;
			ParseContext parseContext;

			string optSrc = selVar.OptionSource;
			// A fixed table nested under this variable with the option-source name takes
			// precedence over looking the name up elsewhere.
			FixedTable fixedTable = !string.IsNullOrEmpty(optSrc) ? selVar.FindChildComponent(optSrc, CompMask.M_FIXEDTABLE) as FixedTable : null;
			Component optSrcRef = fixedTable;

			Component[] optSrcCompLocation = null;

			// The nested table is emitted before "item=" is written, so its output precedes and
			// stays outside this object. Its location path is built from the variable and the
			// table.
			if (fixedTable != null) {
				optSrcCompLocation = Component.CombineLocation(selVar, null, fixedTable);
				this.EmitFixedTable(fixedTable, optSrcCompLocation);
				this.CheckIfError();
			}

			_invStrm.Append("item=");

			_invStrm.Append(BeginJSONBlock("{"));

			// emit base variable props first
			this.EmitVariableProps(selVar, true);

			optSrc = selVar.OptionSource;

			// Errors about the option source are reported against the SVOptSrc property.
			parseContext = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(selVar), selVar.Name, selVar.CompType, CompPropID.SVOptSrc);
			if (this.ContParsing() && this.PushParseContext(parseContext)) {
				if (string.IsNullOrEmpty(optSrc)) {
					this.SetError(Resources.SV_NO_OPTION_SOURCE, NO_SCANNER_POS);
					return;
				}

				string errMsg;
				if (HasOptionSourceCircle(selVar, out errMsg)) {
					this.SetError(errMsg, NO_SCANNER_POS);
					return;
				}

				// Without a nested table, the name is resolved among variable lists, table
				// variables and fixed tables, and the reference is recorded.
				if (optSrcRef == null) {
					optSrcRef = this.GetComponent(optSrc, CompMask.M_VARIABLE_LIST | CompMask.M_TABLE_VAR | CompMask.M_FIXEDTABLE);
					this.ProcessComponentReference(optSrcRef);
				}
				optSrcComp = optSrcRef as IOptionSourceComponent;

				// An error distinguishes a component that exists but is of the wrong kind,
				// reported with the kinds expected, from a name that is not found.
				if (optSrcComp == null) {
					string errStr;
					if (this.GetComponent(optSrc, CompMask.M_ALL_COMPONENTS) != null) {
						errStr = this.BuildSyntaxErrorMsg(Token.textTkn, optSrc);
						errStr += this.GetCompExpectedText(CompMask.M_VARIABLE_LIST | CompMask.M_TABLE_VAR | CompMask.M_FIXEDTABLE);
					} else {
						errStr = string.Format(Resources.DA_COMP_NOT_FOUND, optSrc);
					}
					this.SetError(errStr, NO_SCANNER_POS);
					return;
				}

				Dialog optSrcDialog = optSrcRef as Dialog;
				// A dialog used as an option source must be repeated.
				if (optSrcDialog != null && !optSrcDialog.IsRepeated) {
					this.SetError(Resources.SV_NOT_REPEATED_DIALOG_OPTION_SOURCE, NO_SCANNER_POS, optSrcDialog.Name);
					return;
				}
				// Both a source with no key and a source whose keys are all optional are errors.
				// For a dialog, the key names are appended; for example, keys K1, K2 and K3 become
				// "'K1', 'K2' or 'K3'".
				if (!optSrcComp.HasAnyKey) {
					this.SetError((optSrcRef is Dialog) ? Resources.SV_NO_KEY_IN_OPTION_SOURCE_DIALOG : Resources.SV_NO_KEY_IN_OPTION_SOURCE_TABLE, NO_SCANNER_POS, optSrc);
					this.CheckIfError();
				} else if (optSrcComp.KeyIndices.All((i) => { return GetLocalIsOptional(optSrcComp, i); })) {
					string allKeysOptionalErrMsg = Resources.SV_ALL_KEYS_OPTIONAL;
					Dialog dialog = optSrcRef as Dialog;
					if (dialog != null) {
						List<int> keys = optSrcComp.KeyIndices.ToList();
						string itemName;
						if (keys.Count > 1) {
							string keyList = string.Join(", ", keys.Take(keys.Count - 1).Select((i) => { return "'" + optSrcComp.GetLocalName(i) + "'"; })) + " or '" + optSrcComp.GetLocalName(keys[keys.Count - 1]) + "'";
							itemName = string.Format(Resources.SV_ALL_KEYS_OPTIONAL_DIALOG_MULTIPLE, keyList, dialog.Name);
						} else {
							itemName = string.Format(Resources.SV_ALL_KEYS_OPTIONAL_DIALOG_SINGLE, optSrcComp.GetLocalName(keys[0]), dialog.Name);
						}
						allKeysOptionalErrMsg += " " + itemName;
					}
					this.SetError(allKeysOptionalErrMsg, NO_SCANNER_POS);
					this.CheckIfError();
				}

				// "ans" is the option source's full name, including the nested-table location when
				// there is one.
				this.EmitStringProp("ans", Component.GetFullName(optSrcRef, optSrcCompLocation), true, true);

				this.PopParseContext();
			}
			// Nothing more is emitted when no option source was resolved above. Each key field must
			// have a type that can be used as a column.
			if (optSrcComp == null) {
				return;
			}
			// Each key gets its own parse context, so a wrong column type is reported per key
			// name.
			foreach (int keyIndex in optSrcComp.KeyIndices) {
				parseContext = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(selVar), selVar.Name, selVar.CompType, CompPropID.SVOptSrc);
				if (this.ContParsing() && this.PushParseContext(parseContext)) {
					string keyName = optSrcComp.GetLocalName(keyIndex);
					if (!Value.IsValidColumnType(this.GetLocalType(optSrcComp, keyIndex))) {
						this.SetError(Resources.WRONG_COLUMN_TYPE, ScriptRange.Empty, keyName, optSrcRef.Name);
						this.CheckIfError();
					}
					this.PopParseContext();
				}
			}

			if (optSrcComp.HasAnyKey) {
				// A derived type of Unanswered skips the check. For single-select variables the
				// message shows the list item type of the derived type.
				ValType ansType = selVar.GetAnswerTypeFromOptionSource(this.GetComponent);
				if (ansType != ValType.Unanswered && ansType != selVar.AnswerType) {
					parseContext = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(selVar), selVar.Name, selVar.CompType, CompPropID.SVOptSrc);
					if (this.ContParsing() && this.PushParseContext(parseContext)) {
						ValType answerType = (selVar.CompType == CompType.singleSelectVarType) ? Value.GetListItemType(ansType) : ansType;
						this.SetError(Resources.SV_MISMATCHED_ANSWERTYPE, ScriptRange.Empty, selVar.OptionSource, Value.ValueName(answerType), Value.ValueName(selVar.AnswerType));
						this.CheckIfError();
						this.PopParseContext();
					}
				}
			}

			parseContext = new CompScriptParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(selVar), selVar.Name, selVar.CompType);
			if (this.ContParsing() && this.PushParseContext(parseContext)) {
				// "dsp" is the configured display column only if it is a local field name of the
				// source. A blank setting falls back to the first key's name, and an unknown name,
				// or no key at all (index below zero), gives "".
				int firstKeyIndex = optSrcComp.FirstKeyIndex;
				string dc = selVar.DisplayColumn;
				if (string.IsNullOrWhiteSpace(dc)) {
					dc = firstKeyIndex >= 0 ? optSrcComp.GetLocalName(firstKeyIndex) : string.Empty;
				} else {
					int index;
					if (!optSrcComp.IsLocalName(dc, out index)) {
						dc = string.Empty;
					}
				}
				this.EmitStringProp("dsp", dc, true, true);
				// The expression is recomputed from the raw setting without the local-name check,
				// because it is parsed as an expression. For example, "Code" yields dsp "Code",
				// while an expression combining two fields yields dsp "" but is still compiled
				// into the function.
				dc = selVar.DisplayColumn;
				bool useDefaultDC = string.IsNullOrWhiteSpace(dc);
				if (useDefaultDC) {
					dc = firstKeyIndex >= 0 ? optSrcComp.GetLocalName(firstKeyIndex) : string.Empty;
				}
				if (!string.IsNullOrWhiteSpace(dc)) {
					// "ol" refers to "tpl." plus the generated function name, matching the
					// function EmitColumnExpression writes into the method stream.
					string funcName = EscapeIdent(selVar.Name) + "_DisplayColumn";
					this.EmitFuncProp("ol", "tpl." + funcName);
					ValType type;
					// When the implicit first-key name is used, it is parsed inside its own
					// reference context, and the references gathered there are cleared before that
					// context is popped.
					if (useDefaultDC) { this.PushComponentReferenceContext(); }
					this.EmitColumnExpression(funcName, dc, Component.GetFullName(optSrcRef, optSrcCompLocation), optSrcComp, optSrcCompLocation, out type);
					if (useDefaultDC) { this.ClearComponentReferenceContext(); this.PopComponentReferenceContext(); }
					// "dcy" is written only when the expression produced a valid column type.
					if (Value.IsValidColumnType(type)) {
						this.EmitStringProp("dcy", HDToJSValueCode(type), true, true);
					}
				}
				this.PopParseContext();
			}
		}

		/// <summary>
		/// Build a result Single Select Variable.
		/// </summary>
		private void EmitSingleSelectVariable(SingleSelectVariable selVar) {

			// The shared part leaves the item open; the style codes match those used for
			// multiple-choice variables, and an unlisted style writes an empty "s".
			this.EmitSelectionVariablePart(selVar);

			string style = string.Empty;
			switch (selVar.Style) {
				case SingleSelectStyle.RadioButtons:
					style = "RB";
					break;
				case SingleSelectStyle.SingleSelList:
					style = "SL";
					break;
				case SingleSelectStyle.Combobox:
					style = "CO";
					break;
				case SingleSelectStyle.RadioButtonGrid:
					style = "RG";
					break;
			}
			EmitStringProp("s", style, true, true);

			if (selVar.OtherAllowed) {
				EmitBoolProp("ot", true, true, true);
			}

			// object item - end
			_invStrm.Append(EndJSONBlock(TranslateToJavascriptParser.RB_SEMICOLON));
		}

		/// <summary>
		/// Build a result Multi Select Variable.
		/// </summary>
		private void EmitMultiSelectVariable(MultiSelectVariable selVar) {

			this.EmitSelectionVariablePart(selVar);

			string style = string.Empty;
			switch (selVar.Style) {
				case MultiSelectStyle.Checkboxes:
					style = "CB";
					break;
				case MultiSelectStyle.MultipleSelList:
					style = "ML";
					break;
				case MultiSelectStyle.CheckboxGrid:
					style = "CG";
					break;
			}
			EmitStringProp("s", style, true, true);

			// Multi-select uses the same "ot" key to mark that none-of-the-above is allowed.
			if (selVar.NoneOfTheAboveAllowed) {
				EmitBoolProp("ot", true, true, true);
			}

			// object item - end
			_invStrm.Append(EndJSONBlock(TranslateToJavascriptParser.RB_SEMICOLON));
		}

		/// <summary>
		/// Build a result Dialog Element.
		/// </summary>
		private void EmitDialogElement(DialogElement staticTextElement) {
			// Dispatches on the element type. Any type not listed falls to the default branch and
			// is cast to ImageDialogElement. Link element types share one block that ends in a
			// nested switch.
			_invStrm.Append("item=");

			_invStrm.Append(BeginJSONBlock("{"));

			// emit base component props first
			this.EmitComponentProps(staticTextElement);

			switch (staticTextElement.Type) {
				case DialogItemType.TextDialogElement:
					TextDialogElement textmItem = (TextDialogElement)staticTextElement;
					this.EmitTextEvaluatorProp("c", textmItem, null, CompPropID.DIItemText, textmItem.Text, 0);
					// "di" is omitted for All; Spreadsheet writes "S" and any other value writes
					// "E".
					if (textmItem.DisplayTextIn != DisplayTextIn.All) {
						this.EmitStringProp("di", (textmItem.DisplayTextIn == DisplayTextIn.Spreadsheet) ? "S" : "E", true, true);
					}
					break;
				case DialogItemType.HorizontalDividerDialogElement:
					HorizontalDividerDialogElement separatorDialogElement = (HorizontalDividerDialogElement)staticTextElement;
					this.EmitTextEvaluatorProp("c", separatorDialogElement, null, CompPropID.DIItemCaptionText, separatorDialogElement.Caption, 0);
					// A font size of 100 and left justification are not written; Center writes "C"
					// and any other justification writes "R".
					if (separatorDialogElement.FontSize != 100) {
						this.EmitIntProp("fs", separatorDialogElement.FontSize);
					}
					if (separatorDialogElement.Justification != Justification.Left) {
						this.EmitStringProp("j", (separatorDialogElement.Justification == Justification.Center) ? "C" : "R", true, true);
					}
					break;
				case DialogItemType.VerticalSpacingDialogElement:
					VerticalSpacingDialogElement spacingDialogElement = (VerticalSpacingDialogElement)staticTextElement;
					// A spacing of 100 is not written.
					if (spacingDialogElement.Spacing != 100) {
						this.EmitIntProp("s", spacingDialogElement.Spacing);
					}
					break;
				case DialogItemType.ApplicationLinkDialogElement:
					// An application link is sent as vertical spacing of zero.
					this.EmitIntProp("s", 0);
					break;
				default:
					ImageDialogElement imageDialogElement = (ImageDialogElement)staticTextElement;
					Component comp = imageDialogElement;
					ParseContext parseContext = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(comp), comp.Name, comp.CompType, CompPropID.DEImageFile);
					if (this.PushParseContext(parseContext)) {
						this.EmitImageFileProp("i", imageDialogElement.ImageFile);
						this.PopParseContext();
					}
					if (this.ContParsing() && imageDialogElement.Justification != Justification.Left) {
						this.EmitStringProp("j", (imageDialogElement.Justification == Justification.Center) ? "C" : "R", true, true);
					}
					break;
				case DialogItemType.ScriptLinkDialogElement:
				case DialogItemType.WebLinkDialogElement:
				case DialogItemType.InterviewEventDialogElement: {
					DialogElement de = staticTextElement;
					LinkDialogElement hDeLink = (LinkDialogElement)de;
					// "dt" "H" is written for any link display type other than Button.
					if (hDeLink.LinkDisplayType != LinkDisplayType.Button) {
						this.EmitStringProp("dt", "H", true, true);
					}
					// LinkDisplayStyle bit 1 means image and bit 2 means text. Both give 3, text
					// only gives 2, and image only or neither give 1, which is not written. For
					// example, style value 2 writes "ds" 2.
					int dsInt = 1;
					bool hasImage = ((int)hDeLink.LinkDisplayStyle & 1) == 1;
					bool hasText = ((int)hDeLink.LinkDisplayStyle & 2) == 2;
					if (hasImage && hasText) {
						dsInt = 3;
					} else if (hasText) {
						dsInt = 2;
					}
					if (dsInt != 1) {
						this.EmitIntProp("ds", dsInt);
					}
					// The variable is reused for LinkDisplayEnvironment, where bit 1 means view
					// and bit 2 means edit. View only gives 1 and edit only gives 2; both or
					// neither give 3, which is not written.
					dsInt = 3;
					bool hasView = ((int)hDeLink.LinkDisplayEnvironment & 1) == 1;
					bool hasEdit = ((int)hDeLink.LinkDisplayEnvironment & 2) == 2;
					if (hasView && hasEdit == false) {
						dsInt = 1;
					}
					if (hasView == false && hasEdit) {
						dsInt = 2;
					}
					if (dsInt != 3) {
						this.EmitIntProp("de", dsInt);
					}
					// A zero button width or height is not written.
					if (hDeLink.ButtonWidth != 0) {
						this.EmitIntProp("w", hDeLink.ButtonWidth);
					}
					if (hDeLink.ButtonHeight != 0) {
						this.EmitIntProp("h", hDeLink.ButtonHeight);
					}
					comp = hDeLink;
					parseContext = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(comp), comp.Name, comp.CompType, CompPropID.DEImageFile);
					if (this.PushParseContext(parseContext)) {
						this.EmitImageFileProp("i", hDeLink.ImageFile);
						this.PopParseContext();
						this.CheckIfError();
					}

					if (this.ContParsing()) {
						switch (staticTextElement.Type) {
							case DialogItemType.ScriptLinkDialogElement: {
									ScriptLinkDialogElement hDeSLink = (ScriptLinkDialogElement)de;
									this.EmitTextEvaluatorProp("c", hDeSLink, null, CompPropID.DIItemCaptionText, hDeSLink.Caption, 0);
									string compName = hDeSLink.ComputedVariableName;
									comp = hDeSLink;
									parseContext = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(comp), comp.Name, comp.CompType, CompPropID.DEComputedVariableName);
									if (this.PushParseContext(parseContext)) {
										Component c = null;
										// "NONE" means no target: the name is still written as "v"
										// and ProcessComponentReference receives null. A name
										// found but not a computed variable, or not found at all,
										// gets different syntax-error messages. A computed
										// variable that takes parameters is rejected.
										if (compName != "NONE") {
											c = this.GetComponent(compName, CompMask.M_COMPUTED_VAR);
											if (c == null) {
												if (this.GetComponent(compName, CompMask.M_ALL_COMPONENTS) == null) {
													this.SetError(this.BuildSyntaxErrorMsg(Token.minusTkn, compName) + this.GetCompExpectedText(CompMask.M_COMPUTED_VAR), NO_SCANNER_POS);
												} else {
													string errStr = this.BuildSyntaxErrorMsg(Token.textTkn, compName);
													errStr += this.GetCompExpectedText(CompMask.M_COMPUTED_VAR);
													this.SetError(errStr, NO_SCANNER_POS);
												}
											} else {
												ComputedVariable compComp = (ComputedVariable)c;
												if (compComp.HasParameters()) {
													this.SetError(Resources.DA_COMP_NO_PARAMS_EXPECTED, NO_SCANNER_POS, c.Name);
												}
											}
										}
										this.EmitStringProp("v", compName, true, true);
										this.ProcessComponentReference(de, c);
										this.PopParseContext();
									}
									break;
								}
							case DialogItemType.InterviewEventDialogElement: {
									InterviewEventDialogElement hDeDlg = (InterviewEventDialogElement)de;
									string compName = hDeDlg.VariableName;
									this.EmitTextEvaluatorProp("c", hDeDlg, null, CompPropID.DIItemCaptionText, hDeDlg.Caption, 0);
									comp = hDeDlg;
									parseContext = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(comp), comp.Name, comp.CompType, CompPropID.DEInterviewEventVariableName);
									if (this.PushParseContext(parseContext)) {
										Component c = null;
										if (compName != "NONE") {
											// An interview event can target a clause variable, any
											// variable or a variable list; "NONE" is handled as
											// for script links.
											c = this.GetComponent(compName, CompMask.M_CLAUSE_VAR | CompMask.M_ALL_VARIABLES | CompMask.M_VARIABLE_LIST);
											if (c == null) {
												if (this.GetComponent(compName, CompMask.M_ALL_COMPONENTS) == null) {
													this.SetError(this.BuildSyntaxErrorMsg(Token.minusTkn, compName) + this.GetCompExpectedText(CompMask.M_CLAUSE_VAR | CompMask.M_ALL_VARIABLES | CompMask.M_VARIABLE_LIST), NO_SCANNER_POS);
												} else {
													string errStr = this.BuildSyntaxErrorMsg(Token.textTkn, compName);
													errStr += this.GetCompExpectedText(CompMask.M_CLAUSE_VAR | CompMask.M_ALL_VARIABLES | CompMask.M_VARIABLE_LIST);
													this.SetError(errStr, NO_SCANNER_POS);
												}
											}
										}
										this.EmitStringProp("v", compName, true, true);
										this.ProcessComponentReference(de, c);
										this.PopParseContext();
									}
									break;
								}
							// The remaining link type is a web link. Its URL is validated and
							// written as "u" even when validation fails. "o" is written only for
							// non-empty window features.
							default: {
									WebLinkDialogElement hDeWLink = (WebLinkDialogElement)de;
									this.EmitTextEvaluatorProp("c", hDeWLink, null, CompPropID.DIItemCaptionText, hDeWLink.Caption, 0);
									comp = hDeWLink;
									parseContext = new CompTextParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(comp), comp.Name, comp.CompType, CompPropID.DEUrl);
									if (this.PushParseContext(parseContext)) {
										string errMsg; ;
										if (!Util.IsValidUrl(hDeWLink.Url, out errMsg)) {
											this.SetError(errMsg, NO_SCANNER_POS);
										}
										this.EmitStringProp("u", hDeWLink.Url, true, true);
										this.PopParseContext();
									}
									string open = hDeWLink.WindowOpenFeatures;
									if (!string.IsNullOrEmpty(open)) {
										this.EmitStringProp("o", open, true, true);
									}
									break;
								}
						}
					}
					break;
				}
			}

			// object item - end
			_invStrm.Append(EndJSONBlock(TranslateToJavascriptParser.RB_SEMICOLON));
		}

		/// <summary>
		/// Writes the props common to all components: "n", the full name with the optional
		/// location; "t", the type code; and "tl", the title, skipped for static text components.
		/// </summary>
		private void EmitComponentProps(Component comp, Component[] location = null) {
			string compFullName = Component.GetFullName(comp, location);
			this.EmitStringProp("n", compFullName, true, true);
			this.EmitStringProp("t", this.HDToJSCompCode(comp), true, true);
			if (comp.CompType != CompType.staticTextType) {
				this.EmitTextEvaluatorProp("tl", comp, location, CompPropID.TitleText, comp.Title, 0);
			}
		}
	}
}
