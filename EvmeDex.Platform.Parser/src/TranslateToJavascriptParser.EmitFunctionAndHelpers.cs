/*
 * Translates one function call in the source script into JavaScript appended to the _invStrm
 * output buffer. The call is type-checked along the way, and the method returns a dummy Value
 * whose type tells the caller what the call yields. Intrinsic functions are emitted as "$.name("
 * and other functions as "this.name(". Reference parameters become a quoted variable name plus an
 * index expression, and value parameters become parsed expressions or emitted defaults. The call's
 * syntax is read through the shared _token cursor, and _emitGetVarValueAllowUnans is changed while
 * parameters are parsed and then restored. The remaining helpers close JSON blocks without a
 * trailing comma and map component and value types to short JavaScript codes.
 */
namespace EvmeDex.Platform.Parser {

	using System;

	using EvmeDex.Platform.Answers;
	using EvmeDex.Platform.Components;
	using EvmeDex.Platform.Utility;
	using ParserResourceStrings = Properties.Resources;


	public partial class TranslateToJavascriptParser : TranslationParser {

		/// <summary>
		/// Expects _token to sit on the function name, and leaves it just past the closing paren on
		/// success. Errors are reported through SetError or SetSyntaxError; any failure that clears
		/// success makes the method return null, though "(" and ")" are still written to the
		/// stream.
		/// </summary>
		private Value EmitFunction(IFunctionDef funcDef, string funcName) {
			bool success = true;
			// Holds the caller's flag so it can be put back after the parameters, but only when
			// the function allows unanswered values.
			bool oldEmitGetVarValueAllowUnans = false;

			// get the param types
			ValType[] paramTypes = new ValType[funcDef.GetNumParams()];

			// Set when the result type depends on a reference parameter whose variable has type
			// None; at the end it can supply a copy of its first record as the result.
			Value dummyResult = null;

			// output the function name and open paren
			if (funcDef.IsIntrinsic()) {
				_invStrm.Append("$.", funcName);
			} else {
				_invStrm.Append("this.", funcName);
			}
			// Position just after the function name and before "(". If the list variant is chosen
			// later, "l" is inserted here, so "$.foo(" becomes "$.fool(".
			int funcIndex = _invStrm.GetPos();
			_invStrm.Append("(");

			// move past the name
			GetNextToken(true);

			// if this function has params
			int numParams = funcDef.GetNumParams();
			// Parentheses are only read from the script when the function takes parameters; a
			// parameterless call still gets "()" in the output.
			if (numParams > 0) {

				if (_token != Utility.Token.leftParenTkn) {
					SetSyntaxError(ParserResourceStrings.L_PAREN_EXPECTED);
					success = false;
				} else {
					GetNextToken(true);
				}
			}

			// While the parameters are parsed, variable reads emitted inside them may accept
			// unanswered values; the flag is restored after the loop.
			if (funcDef.AllowUnans()) {
				oldEmitGetVarValueAllowUnans = _emitGetVarValueAllowUnans;
				_emitGetVarValueAllowUnans = true;
			}

			// Parse this function's params
			bool firstParam = true;
			// The loop stops at the first failure, so later entries of paramTypes keep their
			// default value.
			for (int i = 0; success && (i < numParams); i++) {

				// is it a reference param
				if (funcDef.GetParamDef(i).GetPassType() == ParameterDef.PassType.passByReference) {
					// The cast relies on reference-passed parameters being described by
					// ReferenceParamDef.
					ReferenceParamDef paramDef = (ReferenceParamDef)funcDef.GetParamDef(i);

					// Check for the result/error keywords
					if (_token == Utility.Token.resultTkn) {
						// The result keyword is accepted only in a component-variable script that
						// has a result type, and only if the parameter takes locals.
						if (!ParsingCompVarScript()) {
							SetError(ParserResourceStrings.KEYWORD_IN_COMPVAR_ONLY, GetTokenRange(), GetTokenText());
						} else if (_scriptComp != null && _scriptComp.CompType == CompType.compVarType && _scriptComp.ValType == ValType.None) {
							SetError(ParserResourceStrings.KEYWORD_IN_COMPVAR_WITH_RESULTTYPE_ONLY, GetTokenRange(), GetTokenText());
						} else if (paramDef.AllowLocals()) {
							_invStrm.Append(Result);
							GetNextToken(true);
						} else {
							SetError(ParserResourceStrings.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
						}
					} else if (_token == Utility.Token.errorTextTkn) {
						// The error-text keyword is accepted only inside dialog scripts whose
						// parameter takes locals.
						if (!ParsingDialogScript()) {
							SetError(ParserResourceStrings.KEYWORD_IN_DIALOG_ONLY, GetTokenRange(), GetTokenText());
						} else if (paramDef.AllowLocals()) {
							_invStrm.Append(ErrorText);
							GetNextToken(true);
						} else {
							SetError(ParserResourceStrings.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
						}
					} else if (_token == Utility.Token.errTkn) {
						SetSyntaxError(ParserResourceStrings.EXPECTING_VARIABLE);
						success = false;
					} else {

						// Check for local variable
						bool isNumbered;
						int index;
						// A script-local name. isNumbered separates numbered locals (reported as
						// parameters) from named locals, and index selects which one.
						if (_scriptComp != null && _token == Utility.Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isNumbered, out index)) {

							if (paramDef.AllowLocals()) {

								// verify that the local variable matches the expected variable type
								ValType localType = _scriptComp.GetLocalType(isNumbered, index);
								CompType compType = Component.ValTypeToCompType(localType);
								CompMask validVarMask = paramDef.ValidVarMask();
								// The local's value type is turned into a component type, then
								// into a mask bit. That bit must overlap the parameter's
								// valid-variable mask, so a number local passed where only text
								// variables are allowed fails here.
								if ((validVarMask & Component.CompTypeToMask(compType)) != 0) {
									_invStrm.Append(GetLocalIdent(isNumbered, index));
									GetNextToken(true);
								} else {
									// The message is built from the generic syntax-error text
									// followed by the list of expected component kinds.
									string errorStr = base.BuildSyntaxErrorMsg(Utility.Token.unknownTkn, null);
									errorStr += GetCompExpectedText(validVarMask);
									SetError(errorStr, GetTokenRange());
									success = false;
								}
							} else {
								SetError(isNumbered ? ParserResourceStrings.DA_NO_PARAMS_EXPECTED : ParserResourceStrings.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
								success = false;
							}

						} else if (_optSrcComp != null && _token == Utility.Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index)) {
							if (paramDef.AllowLocals()) {
								ProcessComponentReference(_optSrcComp, _optSrcCompLocation);
								IRecordComponent rec = _optSrcComp as IRecordComponent;
								if (rec != null) {
									ProcessColumnReference(rec, _optSrcCompLocation, GetTokenText());
								} else if (_optSrcComp is Dialog) {
									ProcessComponentReference(GetComponent(GetTokenText(), CompMask.M_ALL_COMPONENTS));
								}

								// verify that the local variable matches the expected variable type
								ValType localType = GetLocalType(_optSrcComp, index);
								CompType compType = Component.ValTypeToCompType(localType);
								CompMask validVarMask = paramDef.ValidVarMask();
								// Besides passing the mask test, the local's type must also be a
								// valid column type.
								if (Value.IsValidColumnType(localType) && (validVarMask & Component.CompTypeToMask(compType)) != 0) {
									_invStrm.Append(GetLocalColumnIdent(index));
									// The column index is collected only when a column set is
									// being gathered.
									_optSrcCompColumns?.Add(index);
									GetNextToken(true);
								} else {
									string errorStr = base.BuildSyntaxErrorMsg(Utility.Token.unknownTkn, null);
									errorStr += GetCompExpectedText(validVarMask);
									SetError(errorStr, GetTokenRange());
									success = false;
								}
							} else {
								SetError(ParserResourceStrings.DA_NO_COLUMN_EXPECTED, GetTokenRange());
								success = false;
							}

						} else {

							// Otherwise the token must name a global component of an allowed kind;
							// a null result ends parsing.
							Component comp = this.ParseComponent(paramDef.ValidVarMask(), null);
							if (comp != null) {
								// Clause variables are rejected as parameters here.
								if (comp.CompType == CompType.clauseVarType) {
									SetError(ParserResourceStrings.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), ParserResourceStrings.CLAUSES_AND_LIBRARIES);
									success = false;
								} else {

									// The cast assumes every other component ParseComponent
									// returns here is a Variable.
									Variable var = (Variable)comp;
									ValType valType = var.ValType;

									ProcessComponentReference(var);        // Keep track of all components referenced by this script.

									// Component variables are exempt; any other variable must have
									// a concrete value type.
									if (var.CompType != CompType.compVarType && valType == ValType.Undefined) {
										SetError(ParserResourceStrings.UNDEFINED_VALUE_TYPE, GetTokenRange(), var.Name);
										success = false;
									} else if (var.CompType != CompType.compVarType && valType == ValType.None) {
										SetError(ParserResourceStrings.WRONG_VALUE_TYPE, GetTokenRange(), var.Name, Value.ValueName(valType));
										success = false;
									}

									// Captures a dummy value when this is the parameter the result
									// type is based on and the variable has no value type.
									if (funcDef.GetResType() == ValType.Undefined && funcDef.GetResBasedOnParamIndex() == i && valType == ValType.None) {
										dummyResult = DummyValue(var);
									}
									// Emits the escaped name in quotes followed by a comma. The
									// index part comes next, so an unindexed variable appears as
									// its quoted name followed by ,[].
									_invStrm.Append("\"", EscapeName(var, null), "\",");
									int eTokenEnd = GetTokenEnd();
									GetNextToken(true);

									// Index: check for manual "[", column
									if (_token == Utility.Token.leftSqrBrktTkn && IsOnSameTextLine(eTokenEnd, GetTokenStart())) {
										// A "[" counts as an index only if it is on the same text
										// line as the end of the name; otherwise the empty index
										// "[]" is written.
										EmitManualIndex();
									} else {
										_invStrm.Append("[]");
									}

									// check for .FieldName
									if ((_token == Utility.Token.periodTkn || (Utility.Token.punctBeginDotCmdTkn <= _token && _token <= Utility.Token.mergeParagraphReverseDotCmdTkn))) {
										if (paramDef.AllowRecordFields() && (var.CompType == CompType.recordVarType || var.CompType == CompType.tableVarType || var.CompType == CompType.singleSelectVarType || var.CompType == CompType.multiSelectVarType)) {
											_invStrm.Append(",");

											// EmitRecordFieldName replaces valType with the
											// field's type. The record-based dummy result no
											// longer applies, so it is cleared.
											if (!EmitRecordFieldName(var, out valType)) {
												success = false;
											}
											dummyResult = null;
										} else {
											SetError((var.CompType == CompType.recordVarType) ? ParserResourceStrings.RECORD_FIELD_NOT_SUPPORTED : ParserResourceStrings.COLUMN_NOT_SUPPORTED, GetTokenRange());
											success = false;
										}
									}
									if (success) {
										// The recorded type is the variable's type, or the field's
										// type if a field was named; it drives the result type at
										// the end.
										paramTypes[i] = valType;
									}
								}
							} else {
								success = false;
							}
						}
					}
				} else {
					ValueParamDef paramDef = (ValueParamDef)funcDef.GetParamDef(i);

					// A value parameter either has a fixed type or copies the type already found
					// for an earlier parameter, for example paramTypes[0].
					if (paramDef.GetParamType() != ValType.Undefined) {
						paramTypes[i] = paramDef.GetParamType();
					} else {
						paramTypes[i] = paramTypes[paramDef.GetParamBasedOnParamIndex()];
					}

					// An optional parameter omitted before ")" gets its default value. A comma is
					// added only if the previous parameter did not already emit one, and types
					// outside the switch emit nothing.
					if (_token == Utility.Token.rightParenTkn && paramDef.IsOptional()) {
						if (!firstParam) _invStrm.Append(",");
						switch (paramTypes[i]) {
							case ValType.Number:
								_invStrm.Append(Util.EscapeIllegalChars(paramDef.GetDefValue(paramTypes[i]), "<BR>", "<BR>", "\\'", true, "\\\""));
								break;
							case ValType.Text:
								_invStrm.Append("\"", TranslationParser.EscapeControlCharacters(paramDef.GetDefValue(paramTypes[i])), "\"");
								break;
							case ValType.Date:
								// An unparseable default falls back to the current date.
								// JavaScript months are zero-based, so month 3 is written as 2.
								DateTime? date = Util.StrToDate(paramDef.GetDefValue(paramTypes[i]), DateTime.Now);
								_invStrm.Append(string.Format("new Date({0},{1},{2})",
									date.Value.Year,
									date.Value.Month - 1,
									date.Value.Day));
								break;
							case ValType.TrueFalse:
								bool val = Util.StrToBool(paramDef.GetDefValue(paramTypes[i]), false);
								_invStrm.Append(val);
								break;
							case ValType.MultipleChoice:
								_invStrm.Append("\"", Util.EscapeIllegalChars(paramDef.GetDefValue(paramTypes[i]), "<BR>", "<BR>", "\\'", true, "\\\""), "\"");
								break;
							default:
								break;
						}
					} else {
						int start = GetTokenStart();

						// List parameters are parsed untyped so Expression does not reject them;
						// their types are checked afterwards.
						ValType UseValType = paramTypes[i] == ValType.TextList || paramTypes[i] == ValType.NumberList ? ValType.Undefined : paramTypes[i];
						Value v = Expression(UseValType);
						if (v == null) {
							success = false;
						} else {
							// more type checking for lists
							if (paramTypes[i] == ValType.TextList) {
								// A text-list parameter accepts undefined, text, or any list type.
								if (v.Type() != ValType.Undefined && v.Type() != ValType.Text && !Value.IsListType(v.Type())) {
									SetError(ParserResourceStrings.WRONG_EXPR_TYPE1, ScriptRange.Create(start, GetPrevTokenEnd()), Value.ValueName(v.Type()), Value.ValueName(ValType.TextList));
									success = false;
								} else if (v.Type() != ValType.Undefined && i == 1 && paramTypes[0] != ValType.Undefined && !CParser.ListTypesMatch(v.Type(), paramTypes[0])) {
									SetError(ParserResourceStrings.WRONG_EXPR_TYPE1, ScriptRange.Create(start, GetPrevTokenEnd()), Value.ValueName(v.Type()), Value.ValueName(paramTypes[0] == ValType.UntypedList ? ValType.TextList : paramTypes[0]));
									success = false;
								}
								paramTypes[i] = v.Type();

								// call the list variant of the function
								if (i == 1 && paramTypes[0] != ValType.Text && paramTypes[1] != ValType.Text) {
									_invStrm.Insert(funcIndex, "l");
								}
							} else if (paramTypes[i] == ValType.NumberList) {
								// A number-list parameter accepts any formattable type, and the
								// actual type replaces the declared one.
								if (!Value.IsFormattableType(v.Type())) {
									SetError(ParserResourceStrings.WRONG_EXPR_TYPE1, ScriptRange.Create(start, GetPrevTokenEnd()), Value.ValueName(v.Type()), Value.ValueName(ValType.NumberList));
									success = false;
								}
								paramTypes[i] = v.Type();
							}

							v = null;
						}
					}
				}

				// A comma is required between parameters unless ")" arrives early for trailing
				// optional ones. In f(a) with an optional second parameter, firstParam becomes
				// false, so the default is preceded by ",".
				if (success && (i < numParams - 1) && (_token != Utility.Token.rightParenTkn)) {	// There are more params
					if (_token != Utility.Token.commaTkn) {
						SetSyntaxError(ParserResourceStrings.COMMA_EXPECTED);
						success = false;
					} else {
						_invStrm.Append(",");
						firstParam = true;
						GetNextToken(true);
					}
				} else {	// that's all the params
					firstParam = false;
				}
			}

			// Restores the flag saved before the loop.
			if (funcDef.AllowUnans()) {
				_emitGetVarValueAllowUnans = oldEmitGetVarValueAllowUnans;
			}

			// Verify paren after params
			if (success && (numParams > 0)) {
				if (_token != Utility.Token.rightParenTkn) {
					SetSyntaxError(ParserResourceStrings.R_PAREN_EXPECTED);
					success = false;
				} else {
					GetNextToken(true);
				}
			}

			// Always closes the argument list, even after an error.
			_invStrm.Append(")");

			Value retVal = null;
			if (success) {
				// determine return type
				if (funcDef.GetResType() == ValType.Undefined) {			// to be determined by other parameters
					ValType basedOnParamType = paramTypes[funcDef.GetResBasedOnParamIndex()];
					ValType resType = funcDef.GetResTypeBasedOnRefParamType(basedOnParamType);

					if (dummyResult != null && basedOnParamType == ValType.None && resType == ValType.Record && dummyResult.Type() == ValType.None && ((RecordListValue)dummyResult).Count > 0) {
						retVal = ((RecordListValue)dummyResult)[0].ValueCopy();
					} else {
						retVal = Value.DummyValue(resType);
					}
				} else if (funcDef.GetResType() == ValType.TextList) {			// based on val params list
					retVal = Value.DummyValue(funcDef.GetResTypeBasedOnValParamTypes(paramTypes));
				} else {
					retVal = Value.DummyValue(funcDef.GetResType());
				}
			}

			paramTypes = null;
			return retVal;
		}

		/// <summary>
		/// Delegates to the base block opener, with "{" as the default.
		/// </summary>
		string BeginJSONBlock(string beginToken = "{") {
			return base.BeginBlock(beginToken);
		}

		/// <summary>
		/// Removes a trailing comma before closing. If FindBack finds a comma searching back from
		/// the end, the stream is truncated at that point and a newline appended, so the closing
		/// "};" follows the last member cleanly.
		/// </summary>
		string EndJSONBlock(string endToken = "};") {
			int pos = _invStrm.GetPos();
			if (_invStrm.FindBack(ref pos, ",", false, false)) {
				_invStrm.SetPos(pos);
				_invStrm.Truncate();
				_invStrm.Append(NEWL());
			}
			return base.EndBlock(endToken);
		}

		/// <summary>
		/// Returns a short code for each mapped component type; unmapped types, and static-text
		/// items of an unlisted kind, return an empty string.
		/// </summary>
		string HDToJSCompCode(Component comp) {
			switch (comp.CompType) {
				case CompType.textVarType: return "VTX";
				case CompType.numberVarType: return "VNU";
				case CompType.dateVarType: return "VDA";
				case CompType.trueFalseVarType: return "VTF";
				case CompType.multChoiceVarType: return "VMC";
				case CompType.singleSelectVarType: return "VSE";
				case CompType.multiSelectVarType: return "VMS";
				case CompType.compVarType: return "VCO";
				
				case CompType.recordVarType: return "VRE";
				case CompType.tableVarType: return "VTB";

				case CompType.imageVarType: return "VIM";

				case CompType.staticTextType:
					// The cast assumes static-text components are dialog elements, and the code
					// depends on the element kind.
					switch (((Components.DialogElements.DialogElement)comp).Type) {
						case DialogItemType.TextDialogElement:									return "LTX";
						case DialogItemType.HorizontalDividerDialogElement:							return "LHD";
						case DialogItemType.VerticalSpacingDialogElement:
						// Vertical spacing and application-link items share one code.
						case DialogItemType.ApplicationLinkDialogElement:						return "LVS";
						case DialogItemType.ScriptLinkDialogElement:						return "LSL";
						case DialogItemType.InterviewEventDialogElement:			return "LIE";
						case DialogItemType.WebLinkDialogElement:					return "LWL";
						case DialogItemType.ImageDialogElement:		return "LIM";
						default:
							return string.Empty;
					}

				case CompType.textFormatType: return "FTX";
				case CompType.numberFormatType: return "FNU";
				case CompType.dateFormatType: return "FDA";
				case CompType.trueFalseFormatType: return "FTF";
				case CompType.multChoiceFormatType: return "FMC";
				case CompType.groupFormatType: return "FGR";

				case CompType.variableListType: return "VDI";
				case CompType.preferenceType: return "PRF";

				case CompType.fixedTableType: return "OPT";
			}
			return "";

		}

		string HDToJSValueCode(ValType valType) {
			// Delegates to AnswerJSUtils for value-type codes.
			return AnswerJSUtils.ValTypeToJSValueCode(valType);
		}

		// Map a value type onto the prefix of its JavaScript local variable.
		string GetJSLocalIdent(ValType valType) {

			// Every type other than number, date and true/false, including lists, falls through to
			// "tx".
			switch (valType) {

				case ValType.Number: return "nu";
				case ValType.Date: return "da";
				case ValType.TrueFalse: return "tf";
				default: return "tx";

			}
		}

	}

}
