/*
 * Translates parsed script statements into JavaScript text by appending to the stream in
 * `_invStrm`, with each construct reading its tokens through `GetNextToken` and reporting problems
 * through `SetError`. `CompVarScript` and `DialogScript` point `_invStrm` at `_methodStrm`, emit a
 * `<name>_Script:function()` member, and call `Statements()`, which dispatches to the statement
 * overrides here; every Append made during that call lands in the method stream until the saved
 * stream is restored. Expressions go through `Expression`, then `OrExpression`, then
 * `AndExpression`, then `ComparisonExpression`, which check operand types and wrap already-emitted
 * text by inserting at a saved stream position. `_compVarType` is shared state: expression
 * statements infer it, and `CompVarScript` checks it once the body is parsed.
 */
using System;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Parser.Properties;

namespace EvmeDex.Platform.Parser
{
	public partial class TranslateToJavascriptParser: TranslationParser
	{
		#region Compute Var Statements & Dialog Script

		/// <summary>
		/// Emits the computed variable as a function member whose body is the translated script.
		/// Number variables also get a companion `_Sum` property that accumulates results. Once the
		/// body is emitted, it checks that a result type was inferred and whether tokens were left
		/// unconsumed.
		/// </summary>
		protected override void CompVarScript(ComputedVariable compVar)
		{
            // Captured before any body token is consumed, so it can be handed to
            // `DetectExtraCompRefs` if tokens remain at the end.
            ParseOrigin parseOrigin = GetParseOrigin();
            SourceCodeStream curInvStrm = null;
            // The saved stream is restored at the end of the method, and there is no early return
            // in between, so everything emitted by `Statements()` goes to the method stream.
            curInvStrm = _invStrm;
            _invStrm = _methodStrm;

            string script = compVar.Script ?? string.Empty;

			// Only a non-empty script that is not a text list must yield a typed result. An empty
			// script or a TextList variable skips the check at the end of the method.
			bool needResult = script.Length > 0 &&
				compVar.ValType != ValType.TextList;

			string compName = EscapeIdent(compVar.Name);

            string sumVar = string.Empty;
			// For a Number variable named `Total`, this emits an integer property `Total_Sum` set
			// to 0 before the function member.
			if (compVar.ValType == ValType.Number) {
				sumVar = compName + "_Sum";
				EmitIntProp(sumVar, 0);
				_invStrm.Append(NEWL());
			}

            _invStrm.Append(compName, "_Script:function()", NEWL());
			_invStrm.Append(BeginBlock("{"));
			EmitLocalVariable(Result);
			EmitLocalVariables(compVar);
			// Text lists start from an empty string rather than an unassigned local, so later
			// appends have something to build on.
			if (compVar.ValType == ValType.TextList)
			{
				_invStrm.Append(Result, "=\"\";", NEWL());
			}
			// This early return comes before `$.PsS`, so no `$.PpS` is needed on that path.
			_invStrm.Append("if($.GtU())return ", Result, ";", NEWL(), NEWL());

			// Check if this computed variable has already been invoked on this same
			// interview item by one of its parent computed variables
			_invStrm.Append("$.PsS(\"", EscapeName(compVar), "\",\"C\");", NEWL());
			// The sum is cleared only when `$.InR()` is true and `$.TRN()` is at most 1. `TRN()`
			// is the same counter the repeat loop condition compares against `$.TRC()`, so
			// accumulation restarts on the first pass and adds up over later passes.
			if (!string.IsNullOrEmpty(sumVar))
			{
				_invStrm.Append("if($.InR()&&$.TRN()<=1)", NEWL());
				_invStrm.Append(BeginBlock("{"));
				_invStrm.Append("this.", sumVar, "=0;", NEWL());
				_invStrm.Append(EndBlock("}"));
			}
			// Parses the whole body; each statement appends to the redirected stream.
			Statements();
			if (!string.IsNullOrEmpty(sumVar))
			{
				_invStrm.Append("if($.InR())", NEWL());
				_invStrm.Append(BeginBlock("{"));
				_invStrm.Append("this.", sumVar, "+=", Result, ";", NEWL());
				_invStrm.Append(EndBlock("}"));
			}
			// Pairs with the `$.PsS` call emitted above on the normal path, before the value is
			// returned.
			_invStrm.Append("$.PpS();", NEWL());
			_invStrm.Append("return ", Result, ";", NEWL());

            _invStrm.Append(EndBlock(RB_COMMA));

			_invStrm.Append(NEWL());
			_invStrm = curInvStrm;

			//Enforce a result type for computed variables other than text lists
			if (ContParsing() && needResult && _compVarType == ValType.Unanswered)
			{
				SetError(Resources.DA_EOF_EXPECT_RESULT_TYPE,
					ScriptRange.Create(script.Length));
			}

			//Check if all tokens consumed
			if (_token != Token.endOfSrcTkn && ErrorSet())
			{
				DetectExtraCompRefs(compVar, GetTokenStart(), parseOrigin);
			}
		}


		/// <summary>
		/// Follows the same pattern as `CompVarScript` for a dialog, with three differences: it
		/// tags the `$.PsS` call with "D", declares an `ErrorText` local, and passes that local to
		/// `$.Err` after the body. It has no result or sum handling.
		/// </summary>
		protected override void DialogScript(Dialog varList)
		{
            ParseOrigin parseOrigin = GetParseOrigin();
            SourceCodeStream curInvStrm = null;
            curInvStrm = _invStrm;
            _invStrm = _methodStrm;
            _invStrm.Append(EscapeIdent(varList.Name), "_Script:function()", NEWL());
			_invStrm.Append(BeginBlock("{"));
			EmitLocalVariables(varList);
			EmitLocalVariable(ErrorText);
			_invStrm.Append(NEWL());
			_invStrm.Append("$.PsS(\"", EscapeName(varList), "\",\"D\");", NEWL());
			Statements();
			_invStrm.Append("$.Err(", ErrorText, ");", NEWL());
			_invStrm.Append("$.PpS();", NEWL());
            _invStrm.Append(EndBlock(RB_COMMA));
			_invStrm.Append(NEWL());
			_invStrm = curInvStrm;
			//Check if all tokens consumed
			if (_token != Token.endOfSrcTkn && ErrorSet())
			{
				DetectExtraCompRefs(varList, GetTokenStart(), parseOrigin);
			}
		}

		#endregion

		#region AddStatement()

		/// <summary>
		/// Translates `ADD expr TO target`. The value expression is wrapped in a parenthesised
		/// function that is handed to `$.Add` rather than called here. After that come the escaped
		/// target name and, for tables, an optional index, before the call closes. The target is
		/// checked against the value's type only after both have been parsed.
		/// </summary>
		protected override void AddStatement()
		{
			GetNextToken(true);
            _invStrm.Append("$.Add(", NEWL());
            _invStrm.Append("(function()", NEWL());
			_invStrm.Append(BeginBlock("{"));
			_invStrm.Append("$.PsU();", NEWL());
			// A single local identifier holds the value whatever its actual type, and the wrapping
			// function returns it.
			_invStrm.Append("var ", GetJSLocalIdent(ValType.Text), "=");
			int exprStart = GetTokenStart();

			Value val = Expression(ValType.Undefined);
			// A null value means `Expression` has already reported the error.
			if (val == null)
			{
				return;
			}
			_invStrm.Append(";", NEWL());
			_invStrm.Append("$.PpU();", NEWL());
			_invStrm.Append("return ", GetJSLocalIdent(ValType.Text), ";", NEWL());
            _invStrm.Append(EndBlock("}"));
			_invStrm.Append(")");
			if (_token != Token.toTkn)
			{
				SetSyntaxError(Token.toTkn, "TO");
				return;
			}
			// This range spans only the value expression, so the type errors found later, once the
			// target is known, point at the value.
			ScriptRange range = ScriptRange.Create(exprStart, GetPrevTokenEnd());
			// The target mask follows the value type: text is added to a multiple choice variable as
			// an option, and a record to a table.
			CompMask mask =
				(val.Type() == ValType.Text) ? CompMask.M_MULT_CHOICE_VAR :
				(val.Type() == ValType.Record) ? CompMask.M_TABLE_VAR :
				CompMask.M_MULT_CHOICE_VAR;

			GetNextToken(true);
            bool lFound;
            int nIndex;
			// A parameter or local variable of the script component cannot be a target. `lFound`
			// selects which of the two messages is reported.
			if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() &&
				_scriptComp.IsLocalName(GetTokenText(), out lFound, out nIndex))
			{
				SetError((lFound) ? Resources.DA_NO_PARAMS_EXPECTED :
					Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
				return;
			}

			// A column name of the option source component is rejected the same way.
			if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out nIndex))
			{
				SetError(Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
				return;
			}
            Variable v = ParseVariableName(mask);

            if (v == null)
			{
				return;
			}

			ProcessComponentReference(v);

            // A table needs a Record or Undefined value. A record must also pass
            // `CanAppendRecordValue`, whose own message is reported. A multiple choice variable
            // needs Text or Undefined. Undefined passes both checks unexamined.
            if (v.CompType == CompType.tableVarType)
			{
				if (val.Type() != ValType.Undefined && val.Type() != ValType.Record)
				{
					SetError(Resources.WRONG_EXPR_TYPE1, range,
						Value.ValueName(val.Type()),
						Value.ValueName(ValType.Record));
					return;
				}
                string error;
                if (val.Type() == ValType.Record
					&& !CParser.CanAppendRecordValue(
					(TableVariable)v, (RecordValue)val, out error))
				{
					SetError(error, range);
					return;
				}
            }
            else if (v.CompType == CompType.multChoiceVarType)
			{
				if (val.Type() != ValType.Undefined && val.Type() != ValType.Text)
				{
					SetError(Resources.WRONG_EXPR_TYPE1, range,
						Value.ValueName(val.Type()),
						Value.ValueName(ValType.Text));
					return;
				}
			}

			_invStrm.Append(",\"");
			int varEnd = GetTokenEnd();
			GetNextToken(true);
			// The index is taken only for tables, and only when `[` is on the same text line as
			// the name. For example, `ADD r TO T[2]` on one line emits the name plus an index. A
			// bracket on the next line is left as the next token.
			if (v.CompType == CompType.tableVarType &&
				_token == Token.leftSqrBrktTkn && IsOnSameTextLine(varEnd, GetTokenStart()))
			{
				_invStrm.Append(EscapeName(v), "\",");
				EmitManualIndex();
				_invStrm.Append(");", NEWL());
			}
			else
			{
				_invStrm.Append(EscapeName(v), "\");", NEWL());
			}
		}

		#endregion

		#region AskStatement()

		protected override void AskStatement()
		{
			EmitAsk();
		}

		#endregion

		#region Assemble Statement

		protected override void AssembleStatement()
		{
			EmitAssemble();
		}

		#endregion

		#region ClearStatement()

		/// <summary>
		/// Emits `$.Clr` for a table or multiple choice variable, optionally with a same-line table
		/// index. It applies the same local-name and column-name rejections as `AddStatement`.
		/// </summary>
		protected override void ClearStatement()
		{
			GetNextToken(true);
            bool lFound;
            int nIndex;
			if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() &&
				_scriptComp.IsLocalName(GetTokenText(), out lFound, out nIndex))
			{
				SetError((lFound) ? Resources.DA_NO_PARAMS_EXPECTED :
					Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
				return;
			}

			if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out nIndex))
			{
				SetError(Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
				return;
			}

            // Only tables and multiple choice variables can be cleared.
            Variable v = ParseVariableName(CompMask.M_TABLE_VAR | CompMask.M_MULT_CHOICE_VAR);

            if (v == null)
			{
				return;
			}
			ProcessComponentReference(v);

			_invStrm.Append("$.Clr(\"");
			int varEnd = GetTokenEnd();
			GetNextToken(true);
			if (v.CompType == CompType.tableVarType &&
				_token == Token.leftSqrBrktTkn && IsOnSameTextLine(varEnd, GetTokenStart()))
			{
				_invStrm.Append(EscapeName(v), "\",");
				EmitManualIndex();
				_invStrm.Append(");", NEWL());
			}
			else
			{
				_invStrm.Append(EscapeName(v), "\");", NEWL());
			}
		}

		#endregion

		#region DecrementStatement()

		protected override void DecrementStatement()
		{
			EmitIncrementDecrement();
		}

		#endregion

		#region ErasetStatement()

		/// <summary>
		/// Unlike Add and Clear, a parameter or local variable is accepted here. It is nulled
		/// directly in the generated code, and a text or number component is passed to `$.Ers`.
		/// </summary>
		protected override void EraseStatement()
		{
			GetNextToken(true);
            bool lFound;
            int nIndex;
			if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() &&
				_scriptComp.IsLocalName(GetTokenText(), out lFound, out nIndex))
			{
				_invStrm.Append(GetLocalIdent(lFound, nIndex), "=null;", NEWL());
				GetNextToken(true);
				return;
			}
			if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out nIndex))
			{
				SetError(Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
				return;
			}
			Component comp = ParseComponent(CompMask.M_TEXT_VAR | CompMask.M_NUMBER_VAR, null);
			// When `ParseComponent` returns null, the token is not advanced past the name.
			if (comp != null)
			{
				_invStrm.Append("$.Ers(\"", EscapeName(comp), "\");", NEWL());
				ProcessComponentReference(comp);
				GetNextToken(true);
			}
		}

		#endregion

		#region ExpressionStatement()

		/// <summary>
		/// Translates a bare expression. In a computed variable script that is not a text list, the
		/// value is assigned to `Result`. The first typed value fixes `_compVarType`, and later
		/// values must agree with it and with the declared type.
		/// </summary>
		protected override void ExpressionStatement()
		{
			_invStrm.Append("$.PsU();", NEWL());
			if (ParsingCompVarScript() && _scriptComp.ValType != ValType.TextList)
			{
				_invStrm.Append(Result, "=");
			}

			int exprStart = GetTokenStart();
			// Inside a computed variable script the declared type governs; elsewhere the type
			// inferred so far is used.
			ValType scriptValType = (ParsingCompVarScript()) ?
				_scriptComp.ValType : _compVarType;

            Value val = OrExpression(scriptValType);
			if (val != null)
			{
				ValType valValType = val.Type();
				val = null;
				// Records and lists can never be a statement's value; they are rejected before any
				// type inference.
				if (valValType == ValType.Record)
				{
					SetError(Resources.WRONG_RECORD_VALUE,
						ScriptRange.Create(exprStart, GetPrevTokenEnd()));
				}
				else if (Value.IsListType(valValType))
				{
					SetError(Resources.WRONG_LIST_VALUE,
						ScriptRange.Create(exprStart, GetPrevTokenEnd()));
				}
				else if (ParsingCompVarScript() &&
					scriptValType != ValType.TextList &&
					valValType != ValType.TextList)
				{
					switch (valValType)
					{
						case ValType.Undefined:
						case ValType.Text:
						case ValType.Number:
                        case ValType.Date:
						case ValType.TrueFalse:
						case ValType.DocText:
							// DocText counts as Text for all of the comparisons below.
							if (valValType == ValType.DocText)
							{
								valValType = ValType.Text;
							}
							// For example, a variable declared Number with a Text expression
							// reports Text against Number. An Undefined expression never fails
							// here, and if the type is still Unanswered it sets `_compVarType` to
							// Undefined, which also satisfies the end-of-script check.
							if (valValType != ValType.Undefined && valValType != scriptValType)
							{
								SetError(Resources.SCR_EXPECTING_OTHER_TYPE,
									ScriptRange.Create(exprStart, GetPrevTokenEnd()),
									Value.ValueName(valValType),
									Value.ValueName(scriptValType));

							}
							else if (_compVarType == ValType.Unanswered ||
								_compVarType == ValType.Undefined)
							{
								_compVarType = valValType;
							}
							else if (valValType != ValType.Undefined && valValType != _compVarType)
							{
								SetError(Resources.SCR_EXPECTING_OTHER_TYPE,
									ScriptRange.Create(exprStart, GetPrevTokenEnd()),
									Value.ValueName(valValType),
									Value.ValueName(_compVarType));
							}
							break;
						default:
							SetError(Resources.WRONG_TYPE,
								ScriptRange.Create(exprStart, GetPrevTokenEnd()));
							break;
					}
				}

                _invStrm.Append(";", NEWL());
				_invStrm.Append("$.PpU();", NEWL());
			}
		}

		#endregion

		#region IfStatement()

		/// <summary>
		/// Translates an IF/ELSEIF/ELSE/ENDIF chain into nested JavaScript. Each condition is
		/// stored in `CondResult`, and its branch runs only when that value is not null and is
		/// truthy. Each ELSEIF opens an `else{` attached to the previous inner `if`, so nesting
		/// deepens by two blocks per extra condition.
		/// </summary>
		protected override void IfStatement()
		{
			ScriptRange ifRange = GetTokenRange();

			//If commands can be chained together. 
			//Parse a series of conditions/allowances (the If/Else-If's)
			int structureCount = 0;
			do
			{
				if (structureCount > 0)
				{
					// This `else` attaches to the previous `if(CondResult)`, inside its non-null
					// check. So when a condition is null, none of the later branches, including
					// the final ELSE, run.
					_invStrm.Append("else", NEWL());
					_invStrm.Append(BeginBlock("{"));
				}
				_invStrm.Append("$.PsU();", NEWL());
				_invStrm.Append(CondResult, "=");

				GetNextToken(true);
                ValType retVal = EmitExpression(ValType.TrueFalse);
				if (retVal != ValType.TrueFalse && retVal != ValType.Undefined)
				{
					return;
				}
				_invStrm.Append(";", NEWL());
				_invStrm.Append("$.PpU();", NEWL());

				//null means some parameter is null so no value should be allowed.
				//Parameters become null when modify contents command produces a null answer.
				_invStrm.Append("if(", CondResult, "!==null)", NEWL());
				_invStrm.Append(BeginBlock("{"));

				_invStrm.Append("if(", CondResult, ")", NEWL());
				_invStrm.Append(BeginBlock("{"));

				Statements();
				if (!ContParsing())
				{
					return;
				}

                // This closes only the `if(CondResult)` block; the `!==null` block stays open for
                // a following ELSEIF or ELSE.
                _invStrm.Append(EndBlock("}"));
				structureCount++;
			}
			while (_token == Token.elseIfTkn);
			if (_token == Token.elseTkn)
			{
				_invStrm.Append("else", NEWL());
				_invStrm.Append(BeginBlock("{"));
				GetNextToken(true);
				Statements();
				if (!ContParsing())
				{
					return;
				}
				_invStrm.Append(EndBlock("}"));
			}
			// Each extra condition leaves its own non-null block and its enclosing `else` block
			// open. For IF/ELSEIF/ELSE, `structureCount` is 2, so this loop closes two braces
			// once, and the line after closes the first non-null block.
			while (structureCount > 1)
			{
				_invStrm.Append(EndBlock("}"));
				_invStrm.Append(EndBlock("}"));
				structureCount--;
			}
			_invStrm.Append(EndBlock("}"));

			//Check for ENDIF
			if (_token == Token.endIfTkn)
			{
				GetNextToken(true);
			}
			else if (_token == Token.endOfSrcTkn)
			{
				SetError(Resources.DA_NO_MATCHING_ENDIF, ifRange);
			}
			else
			{
				SetError(Resources.DA_EXPECT_ENDIF, GetTokenRange());
			}
		}

		#endregion

		#region IncrementStatement()

		protected override void IncrementStatement()
		{
			EmitIncrementDecrement();
		}

		#endregion

		#region InsertStatement()

		/// <summary>
		/// `INSERT` is refused when the base parse item is an interview item. Otherwise emission is
		/// delegated.
		/// </summary>
		protected override void InsertStatement()
		{
			if (_baseParseItem.ParseItemType == ParseItemType.InterviewItem)
			{
				SetError(Resources.CPT_COMP_INSERT_NOT_ALLOWED_IN_SERVER,
					GetTokenRange(), GetTokenText() );
				return;
			}
			EmitInsert();
		}

		#endregion

		#region LimitStatement()

		/// <summary>
		/// Emits `$.StL` with the script component's escaped name and a numeric expression. Only an
		/// exact Number result continues; Undefined is not accepted here, unlike in IF and WHILE
		/// conditions.
		/// </summary>
		protected override void LimitStatement()
		{
			GetNextToken(true);
			_invStrm.Append("$.PsU();", NEWL());
            _invStrm.Append("$.StL(\"", EscapeName(_scriptComp), "\",");
            ValType retVal = EmitExpression(ValType.Number);
			if (retVal != ValType.Number)
			{
				return;
			}
			_invStrm.Append(");", NEWL());
			_invStrm.Append("$.PpU();", NEWL());
		}

		#endregion

		#region RepeatStatement()

		protected override void RepeatStatement()
		{
			// The enclosing repeat's component, or null at the top level, is used to resolve the
			// table named by this repeat.
			Component outerComp = (GetRepeatStackDepth() > 0) ?
				GetTopRepeatComponent() : null;

			// A false result from `PushRepeat` emits nothing. `PopRepeat` runs only when a
			// matching ENDREPEAT is found.
			if (PushRepeat())
			{
				ScriptRange repeatRange = GetTokenRange();
				GetNextToken(true);
				Component table = ParseRepeatComponent(outerComp);
				if (table != null)
				{
					GetNextToken(true);
					HDStringTable headerFooter = new EvmeDex.Platform.Utility.HDStringTable();
					if (ParseRepeatFormat(headerFooter))
					{
						_invStrm.Append("$.Ask(\"", EscapeName(table), "\",true);", NEWL());

						_invStrm.Append("$.PsR(\"", EscapeName(table), "\",\"",
							EscapeControlCharacters(headerFooter[0]), "\",");
						// Entries 1 and 2 each hold a one-character direction prefix followed by a
						// field name. For example, `>Name` emits `"Name","A"`, any other prefix
						// gives `"D"`, and an empty entry emits `"","N"`.
						for (int k = 1; k <= 2; k++)
						{
							if (string.IsNullOrEmpty(headerFooter[k]))
							{
								_invStrm.Append("\"\",\"N\",");
							}
							else
							{
								//WITH WHERE Or WITH SORT on Fields, Grid Variable, Table Variables
								string fieldName = headerFooter[k].Substring(1,
									headerFooter[k].Length - 1);
								_invStrm.Append("\"", EscapeControlCharacters(fieldName), "\",\"");
								string modifier = headerFooter[k].Substring(0, 1);
								_invStrm.Append((modifier == ">") ? "A\"," : "D\",");
								//HANDLE WITH WHERE field
								ProcessComponentReference(GetComponent(fieldName,
									CompMask.M_ALL_VARIABLES | CompMask.M_TABLE_VAR | CompMask.M_TABLE_VAR));
							}
						}
						// Entry 3 is the filter name. It must be a true/false variable, a
						// parameterless true/false computed variable, or a true/false selection.
						string filterComp = headerFooter[3];
						_invStrm.Append("\"", EscapeControlCharacters(filterComp), "\",false);", NEWL());

						if (!string.IsNullOrEmpty(filterComp))
						{
							Component comp = GetComponent(filterComp,
								M_FILTER_COMPS);
							ProcessComponentReference(comp);

							if (comp == null)
							{
								SetError(Resources.DA_COMP_NOT_FOUND,
									GetTokenRange(), filterComp);
							}
							else if (comp.CompType == CompType.compVarType &&
								(((ComputedVariable)comp).HasParameters() ||
								comp.ValType != ValType.TrueFalse))
							{
								SetError(Resources.DA_BAD_FILTER, GetTokenRange());
							}
							else if (comp.CompType == CompType.singleSelectVarType && comp.ValType != ValType.TrueFalse)
							{
								SetError(Resources.DA_BAD_FILTER_VAR, GetTokenRange());
							}
						}

						// The body runs once per pass while `$.TRN()` is at most `$.TRC()`.
						// `$.IcR()` runs at the end of each pass, and `$.PpR()` runs after the
						// loop.
						_invStrm.Append("while($.TRN()<=$.TRC())", NEWL());
						_invStrm.Append(BeginBlock("{"));
						Statements();
						if (!ContParsing())
						{
							return;
						}
						// When the inferred result type is Text, each pass feeds `result` through
						// `$.ApRes`.
						if (_compVarType == ValType.Text)
						{
							_invStrm.Append("result=$.ApRes(result);", NEWL());
						}
						_invStrm.Append("$.IcR();", NEWL());
						_invStrm.Append(EndBlock("}"));
						_invStrm.Append("$.PpR();", NEWL());

						//Check for endrepeat
						if (_token == Token.endRepeatTkn)
						{
							PopRepeat();
							GetNextToken(true);
						}
						else if (_token == Token.endOfSrcTkn)
						{
							SetError(Resources.DA_NO_MATCHING_ENDREPEAT, repeatRange);
						}
						else
						{
							SetError(Resources.DA_EXPECT_ENDREPEAT, GetTokenRange());
						}
					}
				}
			}
		}

        #endregion

        #region SetStatement()

        protected override void SetStatement()
        {
            EmitSet();
        }

        #endregion

        #region StepStatement()

        /// <summary>
        /// `STEP` always reports an error, and the token is not advanced.
        /// </summary>
        protected override void StepStatement()
        {
            SetError(Resources.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), GetTokenText());
        }

        #endregion

        #region DebugStatement()

        /// <summary>
        /// Only the keyword is consumed; nothing is emitted.
        /// </summary>
        protected override void DebugStatement()
        {
            GetNextToken(true);
        }

        #endregion
        #region VariableModifierStatement()

        /// <summary>
        /// Four retired keywords are rejected. Otherwise the modifier keyword is kept, and it is
        /// applied either to every item of the dialog or to one named variable that the dialog must
        /// contain. The casts rely on `_scriptComp` being a Dialog.
        /// </summary>
        protected override void VariableModifierStatement()
		{
			if (_token == Token.answeredTkn || _token == Token.concealTkn ||
				_token == Token.exposeTkn || _token == Token.noTkn)
			{
				SetError(Resources.KEYWORD_NO_LONGER_SUPPORTED, GetTokenRange(), GetTokenText());
				return;
			}
			Token token = _token;
			GetNextToken(true);
			if (_token == Token.allTkn)
			{
				// With `ALL` and an empty dialog, nothing is emitted, but the token is still
				// advanced below.
				if (((Dialog)_scriptComp).ItemsCount > 0)
				{
					EmitVariableModifier(token, (Dialog)_scriptComp);
				}
			}
			else
			{
                //Variable name keywords are always Text instead of Identifier
                if (_token == Token.textTkn)
				{
					// The token is retagged as an identifier so the local-name checks and
					// `ParseComponent` treat it as a name.
					_token = Token.identTkn;
				}
                bool lFound;
                int nIndex;
				if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() &&
					_scriptComp.IsLocalName(GetTokenText(), out lFound, out nIndex))
				{
					SetError((lFound) ? Resources.DA_NO_PARAMS_EXPECTED :
						Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
					return;
				}

				if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out nIndex))
				{
					SetError(Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
					return;
				}
                Component comp = ParseComponent(
					CompMask.M_TEXT_VAR | CompMask.M_ALL_VARIABLES, null);
				if (comp != null)
				{
					if (!HasVar((Dialog)_scriptComp, comp, false))
					{
						SetError(Resources.CPT_MODIFY_CONTENTS_ONLY,
							GetTokenRange(), comp.Name);
						return;
					}
					EmitVariableModifier(token, comp);
				}
			}
			// Advances past `ALL` or the variable name; the error paths above return without
			// advancing.
			GetNextToken(true);
		}

		#endregion

		#region WhileStatement()

		/// <summary>
		/// Translates WHILE into a JavaScript do-loop that evaluates the condition at the top of
		/// each pass, runs the body only when it is truthy, and repeats while it stays truthy. A
		/// false or null condition ends the loop without running the body again.
		/// </summary>
		protected override void WhileStatement()
		{
			if (PushWhile())
			{
				ScriptRange whileRange = GetTokenRange();
				// The name comes from the depth after the push, so nested loops get distinct
				// variables; for example, a second-level loop uses `while2`. Sibling loops at the
				// same depth redeclare the same name with `var`, which JavaScript allows.
				string blockResult = "while";
				blockResult += GetWhileStackDepth().ToString();

				_invStrm.Append("var ", blockResult, "= null;", NEWL());
				_invStrm.Append("do", NEWL());

				_invStrm.Append(BeginBlock("{"));
				_invStrm.Append("$.PsU();", NEWL());
				_invStrm.Append(blockResult, "=");

				GetNextToken(true);
                ValType retVal = EmitExpression(ValType.TrueFalse);
				if (retVal != ValType.TrueFalse && retVal != ValType.Undefined)
				{
					return;
				}
				_invStrm.Append(";", NEWL());
				_invStrm.Append("$.PpU();", NEWL());
				_invStrm.Append("if(", blockResult, ")", NEWL());
				_invStrm.Append(BeginBlock("{"));
				Statements();
				if (!ContParsing())
				{
					return;
				}
				_invStrm.Append(EndBlock("}"));
				_invStrm.Append(EndBlock("}"));

				_invStrm.Append("while(", blockResult, ");", NEWL());

				if (_token == Token.endWhileTkn)
				{
					PopWhile();
					GetNextToken(true);
				}
				else if (_token == Token.endOfSrcTkn)
				{
					SetError(Resources.DA_NO_MATCHING_ENDWHILE, whileRange);
				}
				else
				{
					SetError(Resources.DA_EXPECT_ENDWHILE, GetTokenRange());
				}
			}
		}

		#endregion
        #region Expression()

        /// <summary>
        /// The stream position is saved before the operand is emitted so the whole emitted text can
        /// be wrapped afterwards. When TrueFalse is expected but Text arrives, the text is wrapped
        /// in `!$.TX.IsE(...)` and treated as TrueFalse. A Formattable expectation accepts any
        /// formattable type, and Undefined on either side passes. Any other mismatch reports an
        /// error and returns null.
        /// </summary>
        protected override Value Expression(ValType expectedValType)
		{
			int pos = GetTokenStart();
            int insertPos = _invStrm.GetPos();
            Value val = OrExpression(expectedValType);
			if (val != null) 
			{
				ValType valType = val.Type();
				if (expectedValType == ValType.TrueFalse && valType == ValType.Text)
				{
					_invStrm.Insert(insertPos, "!$.TX.IsE(");
					_invStrm.Append(")");
					val =  new TrueFalseValue();
					valType = ValType.TrueFalse;  
                }
				else if (expectedValType != ValType.Undefined &&
					valType != ValType.Undefined &&
					(expectedValType == ValType.Formattable ? !Value.IsFormattableType(valType) : valType != expectedValType))
				{
					SetError(Resources.WRONG_EXPR_TYPE1,
						ScriptRange.Create(pos, GetPrevTokenEnd()),
						Value.ValueName(val.Type()),
						Value.ValueName(expectedValType));
					val = null;
				}
			}
			return val;
		}

		#endregion

		#region OrExpression()

		/// <summary>
		/// Parses AND-level operands separated by OR. For each OR, it inserts `$.TF.LOR(` before
		/// everything emitted since `invPos` and emits the right operand inside `function($){return
		/// ...;}`, so it is passed as a callback rather than evaluated first. For example, `a OR b
		/// OR c` becomes `$.TF.LOR($.TF.LOR(a,function($){return b;}),function($){return c;})`.
		/// </summary>
		protected override Value OrExpression(ValType expectedValType)
		{
			int invPos = _invStrm.GetPos();
			Value val = AndExpression(expectedValType);
			while (val != null && _token == Token.orTkn)
			{
				Token tokOper = _token;
				ScriptRange opRange = GetTokenRange();
				GetNextToken(true);

				_invStrm.Insert(invPos, "$.TF.LOR(");
				_invStrm.Append(",function($){return ");
                // The right operand is parsed expecting the left operand's type.
                Value val2 = AndExpression(val.Type());
				if (val2 != null)
				{
					_invStrm.Append(";})");
					// A TextList on either side is an error. Undefined on either side makes the
					// result Undefined. Otherwise both operands must be TrueFalse.
					if (val.Type() == ValType.TextList || val2.Type() == ValType.TextList)
					{
						BinaryOpError(val.Type(), tokOper, val2.Type(), opRange);
						val = null;
					}
					else if (val.Type() == ValType.Undefined || val2.Type() == ValType.Undefined)
					{
                        if (val.Type() != ValType.Undefined)
						{
                            val = Value.DummyValue(ValType.Undefined);
						}
					}
					else if (val.Type() != ValType.TrueFalse || val2.Type() != ValType.TrueFalse)
					{
						BinaryOpError(val.Type(), tokOper, val2.Type(), opRange);
						val = null;
					}
					val2 = null;
				}
				else 
				{
					val = null;
				}
			}
			return val;
		}
        #endregion

        #region AndExpression()

        /// <summary>
        /// Mirrors `OrExpression` with `$.TF.LAN` and comparison-level operands. Because
        /// `OrExpression` calls this method for each of its operands, AND binds more tightly than
        /// OR, and the same type rules apply to each pair.
        /// </summary>
        protected override Value AndExpression(ValType expectedValType)
		{
			int invPos = _invStrm.GetPos();
			Value val = ComparisonExpression(expectedValType);
			while (val != null && _token == Token.andTkn)
			{
				Token tokOper = _token;
				ScriptRange opRange = GetTokenRange();
				GetNextToken(true);

				_invStrm.Insert(invPos, "$.TF.LAN(");
				_invStrm.Append(",function($){return ");
                Value val2 = ComparisonExpression(val.Type());
				if (val2 != null)
				{
					_invStrm.Append(";})");
					if (val.Type() == ValType.TextList || val2.Type() == ValType.TextList)
					{
						BinaryOpError(val.Type(), tokOper, val2.Type(), opRange);
						val = null;
					}
					else if (val.Type() == ValType.Undefined || val2.Type() == ValType.Undefined)
					{
                        if (val.Type() != ValType.Undefined)
						{
                            val = Value.DummyValue(ValType.Undefined);
						}
					}
					else if (val.Type() != ValType.TrueFalse || val2.Type() != ValType.TrueFalse)
					{
						BinaryOpError(val.Type(), tokOper, val2.Type(), opRange);
						val = null;
					}
					val2 = null;
				}
				else //Error already set by Comparison
				{
					val = null;
				}
			}
			return val;
		}
        #endregion
    }
}
