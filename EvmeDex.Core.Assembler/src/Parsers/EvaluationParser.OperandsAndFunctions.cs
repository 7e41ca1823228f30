/*
 * Parses the operands, unary and postfix operators, and intrinsic function calls of
 * answer-evaluation expressions, turning the current token into a Value and advancing past it.
 * Each operand method reads the shared current token (_token and its text), builds its result, and
 * calls GetNextToken before returning so the caller sees the following token. When evaluation is
 * off (EvalOff), most operands and every function call return a dummy value of the right type, so
 * expressions can be type-checked without real answers. Each function method passes its definition
 * and evaluator delegate to ParseFunction, which calls ParseParameters to read and check the
 * arguments and then runs the evaluator only when real evaluation is on and no unanswered argument
 * blocks it.
 */
using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Parsers
{
    /// <summary>
    ///   This is the base parser class for answer evaluation.
    /// </summary>
    internal abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
    {
        /*****************************************************************************
        ** PrefixExpression()
        **      Handles unary +, -, and NOT operators.
        *****************************************************************************/
        protected override Value PrefixExpression() {
            // The operator token and its source range are captured before advancing, because error
            // messages below must point at the operator, not at the operand that follows it.
            Token op = _token;
            ScriptRange opRange = GetTokenRange();
            GetNextToken(true);

            // NOT asks Operand for a true/false value and every other prefix operator asks for a
            // number, so the expected type follows from the operator alone.
            Value result = Operand((op == Token.notTkn) ? ValType.TrueFalse : ValType.Number);

            if (result != null) {
                // Plus and dollar only check that the operand is a number or unanswered. The
                // value itself is passed through unchanged.
                if (op == Token.plusTkn || op == Token.dollarTkn) {
                    // An unanswered operand is accepted here as well as a number, so "+x" stays
                    // unanswered when x has no answer rather than raising an error.
                    if (result.Type() != ValType.Number && result.Type() != ValType.Unanswered) {
                        // The reserved spelling of the operator is looked up so the message shows
                        // the symbol that was actually used.
                        string token = ScannerFactory.GetReservedSymbol(op).ToString();
                        SetError(Resources.SYMBOL_FOLLOWED_BY, opRange,
                            token, Value.ValueName(ValType.Number));
                        result = null;
                    }
                }

                else if (result.Type() != ValType.Unanswered) {
                    // An unanswered operand skips this block and is returned as is, so minus and
                    // NOT of an unanswered value stay unanswered.
                    Value operand = result;
                    // Minus negates and NOT calls Not(); the type error below is reported when
                    // that gives null.
                    if (op == Token.minusTkn)
                        result = operand.Minus();
                    else
                        result = operand.Not();
                    // A null from Minus or Not means the operand type has no such operation, for
                    // example NOT applied to text; the error uses the operand's type captured
                    // beforehand.
                    if (result == null)
                        UnaryOpError(op, operand.Type(), opRange);
                    operand = null;
                }
            }
            // Null here means either Operand failed or an error was just reported.
            return result;
        }


        /*****************************************************************************
        ** PostfixExpression()
        **      Handles postfix percent and date-unit operators.
        *****************************************************************************/
        protected override Value PostfixExpression(Value result) {
            // A percent sign changes a number in place through ApplyPercent, so the same value
            // object is returned with its number adjusted.
            if (_token == Token.percentTkn) {
                // An unanswered value just consumes the percent token and stays unanswered; any
                // other type reports an error at the percent token and leaves it unconsumed.
                if (result.Type() == ValType.Number) {
                    // apply percent, get next token
                    ((NumberValue)result).ApplyPercent();
                    GetNextToken(true);
                }
                else if (result.Type() != ValType.Unanswered)  {
                    // The token text is taken before any advance, so the message names the percent
                    // symbol.
                    SetError(Resources.OPER_PRECEDED_BY, GetTokenRange(), GetTokenText(), Value.ValueName(ValType.Number));
                    result = null;
                }
                else
                    GetNextToken(true);
            }
            else if (_token == Token.daysTkn || _token == Token.monthsTkn || _token == Token.yearsTkn) {
                if (result.Type() == ValType.Number) {
                    // get new value, get next token
                    double n = ((NumberValue)result).GetNumber().GetDouble();
                    if (_token == Token.daysTkn)
                        result = new DMYValue(n, DateUnit.dateDays);
                    else if (_token == Token.monthsTkn)
                        result = new DMYValue(n, DateUnit.dateMonths);
                    else
                        result = new DMYValue(n, DateUnit.dateYears);
                    GetNextToken(true);
                }
                else if (result.Type() != ValType.Unanswered) {
                    // A non-number, non-unanswered value before a date unit is an error reported
                    // at the unit keyword, and the result becomes null.
                    SetError(Resources.KEYWORD_PRECEDED_BY, GetTokenRange(), GetTokenText());
                    result = null;
                }
                else
                    GetNextToken(true);
            }
            // Any other token leaves the value untouched and unconsumed, so this method is a no-op
            // when no postfix operator follows.
            return result;
        }
            
        protected override Value TextLitOperand() {
            // The literal's token text goes through ParseLiteralText before becoming a text value.
            Value result = new TextValue(ParseLiteralText(GetTokenText()));
            GetNextToken(true);
            return result;
        }

        protected override Value DecimalLitOperand() {
            // Decimal literals are converted with a default of 0 when the text cannot be
            // converted.
            Value result = new NumberValue(Util.StrToDouble(GetTokenText(), 0d));
            GetNextToken(true);
            return result;
        }

        /// <summary>
        /// Reads an integer literal, which may also start a day-month-year date such as "12 jan
        /// 2020"; every date error returns null.
        /// </summary>
        protected override Value IntegerLitOperand() {
            Value v = null;
            int lit;
            // Only a literal that fits in an int can begin a date; larger literals become a plain
            // number right away.
            if (!int.TryParse(GetTokenText(), out lit)) {
                // Handling of integer literals with more than 10 digits.
                double lit2 = Util.StrToDouble(GetTokenText(), 0d);

                // Consume GetTokenText and get the next token.
                GetNextToken(true);

                // The token was consumed above, so no further advance happens on this path.
                return new NumberValue(lit2);
            }
            // The token after the integer is read now to see whether a month name follows.
            GetNextToken(true);
            
            // A date is attempted only when a month token directly follows a literal from 1 to 31;
            // for example "40 jan" stays the number 40 and the month token is left for the caller.
            if (_token >= Token.janTkn && _token <= Token.decTkn &&
                lit >= 1 && lit <= 31) {
                // possible day-month-year date
                int day = lit;
                // The month is the offset from the January token plus one, which relies on the
                // month tokens being consecutive, so January gives 1 and the twelfth month token
                // gives 12.
                int month = ((int) _token - (int) Token.janTkn) + 1;
                GetNextToken(true);
                // The year must be an integer literal; any other token is a syntax error and null
                // is returned.
                if (_token != Token.integerTkn) {
                    SetSyntaxError(Resources.YEAR_EXPECTED);
                    return v;
                }
                // Year text that does not fit in an int becomes 0, which then fails the range
                // check below.
                lit = int.TryParse(GetTokenText(), out int temp) ? temp : 0;
                // The year must lie within Util.MIN_YEAR and Util.MAX_YEAR before the day and
                // month are checked against it.
                if (lit < Util.MIN_YEAR || lit > Util.MAX_YEAR) {
                    SetError(Resources.YEAR_RANGE, GetTokenRange());
                    return v;
                }
                // IsValidDate checks day, month and year together, since a day such as 31 is
                // allowed above for any month token.
                if (!Util.IsValidDate(day, month, lit)) {
                    SetError(Resources.NOT_A_VALID_DATE, GetTokenRange());
                    return v;
                }
                // For "12 jan 2020" this builds DateValue(12, 1, 2020), and only then is the year
                // token consumed.
                v = new DateValue(day, month, lit);
                GetNextToken(true);
            }
            else {
                v = new NumberValue(lit);
            }
            return v;
        }

        protected override Value BooleanLitOperand() {
            // The literal is true exactly when the token is the true keyword, so any other boolean
            // token yields false.
            Value result = new TrueFalseValue(_token == Token.trueTkn);
            GetNextToken(true);
            return result;
        }

        /// <summary>
        /// A name is resolved in a fixed order: a script local or parameter first, then a source
        /// component column, then a component variable; the first match wins.
        /// </summary>
        protected override Value VariableOperand() {
            Value val = null;

            // Is it a local's name?
            bool bVarLocal;
            int index;
            // Locals are looked up only when local values exist and parsing is inside a script;
            // bVarLocal and index then pick the entry for the calls below.
            if (_localVals != null && InScriptParseContext() &&
                _localVals.IsLocalName(GetTokenText(), out bVarLocal, out index)) {
                // Yes
                if (EvalOff()) {
                    // When evaluation is off, only the declared type of the local matters, so a
                    // dummy value of that type is built.
                    val = Value.DummyValue(_localVals.GetLocalType(bVarLocal, index));
                }
                else {
                    // Under evaluation the local's current value is read through ValueCopy.
                    val = _localVals.GetValParam(bVarLocal, index).Val().ValueCopy();
                }
                GetNextToken(true);
            }
            else if (_optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index)) {
                // Source Component Column
                if (EvalOff()) {
                    // Columns of the source component are type-checked when evaluation is off, but
                    // under evaluation they raise the not-supported error and val stays null.
                    val = Value.DummyValue(GetLocalType(_optSrcComp, index));
                }
                else {
                    SetError(EvmeDex.Core.Assembler.Properties.Resources.DA_NO_COLUMN_SUPPORTED_YET, GetTokenRange());
                }
                // The column name is consumed in both cases, so parsing continues after an error.
                GetNextToken(true);
            }
            else {
                // Is it a variable name?
                Variable c = ParseVariableName((CompMask.M_ALL_COMPONENTS & ~(CompMask.M_TABLE_VAR | CompMask.M_FIXEDTABLE)));

                if (c != null) {
                    // Yes
                    RepeatPtrStack repeatStack = new RepeatPtrStack();
                    bool notScript;
                    string errorText;
                    // The reference is recorded as both tested and referenced; notScript and
                    // errorText are not used afterward.
                    val = ParseVariableReference(c, repeatStack, out notScript, out errorText, false, AnswerUsage.Tested | AnswerUsage.Referenced);
                }
                else
                    val = null;
            }
            return val;
        }

        protected override Value ResultOperand() {
            Value result = null;
            // Without a stored result the operand is unanswered; with one, evaluation returns its
            // copy and type-checking a dummy of its type.
            if (_compVarResult != null) {
                if (EvalOn())
                    result = _compVarResult.ValueCopy();
                else
                    result = Value.DummyValue(_compVarResult.Type());
            }
            else
                result = new UnansweredValue();
            GetNextToken(true);
            return result;
        }

        protected override Value ErrorTextOperand() {
            Value result = null;

            // Works like the result operand, but the dummy is always text because only the error
            // text is returned.
            if (_variableListErrorText != null) {
                if (EvalOn())
                    result = _variableListErrorText.ValueCopy();
                else
                    result = Value.DummyValue(ValType.Text);
            }
            else
                result = new UnansweredValue();
            GetNextToken(true);
            return result;
        }

        protected override Value UnansweredOperand() {
            GetNextToken(true);
            return new UnansweredValue();
        }

        protected override Value CounterOperand() {
            int n;

            // The counter is the zero-based repeat index of the innermost repeat plus one, so the
            // first repetition gives 1; outside any valid repeat level it is 0.
            if (_pRptDataStack.StackLevelValid())
                n = _pRptDataStack.GetTopLevelData()._repeatInd + 1;
            else
                n = 0;

            NumberValue val = new NumberValue(n);
            GetNextToken(true);

            return val;
        }

        protected override Value PiOperand() {
            GetNextToken(true);
            // PI comes from the parser's own constant, not the token.
            return new NumberValue(PI);
        }

        protected override Value TauOperand() {
            GetNextToken(true);
            // Tau is computed as twice PI.
            return new NumberValue(2 * PI);
        }

        protected override Value ParaNumOperand() {
            // Paragraph-number tokens are assumed to be consecutive from paraNum1Tkn, so the token
            // offset indexes _paraNum.
            Value val = new NumberValue(_paraNum[_token - Token.paraNum1Tkn]);
            GetNextToken(true);

            return val;
        }

        protected override Value MyOperand() {
            /******
             * This operand is resolved during a pre-parse phase to guarantee that
             * "MY" computed variables are parsed before other components that might
             * refer to them.
             ******/
            SetSyntaxError(Resources.EXPECTING_EXPRESSION);
            // No token is consumed, so the caller sees the same token after the error.
            return null;
        }

        protected override Value AnswerFileOperand() {
            // Returns null without consuming the token or setting an error.
            return null; 
        }

        protected override Value LanguageOperand() {
            // The keyword is consumed before the language is looked up, because the result depends
            // only on the current language.
            GetNextToken(true);
            var cLangDesc = GetCurLang();
            // The ID comes from the built-in language code when one is set, otherwise from the
            // custom language info's ID, and when neither exists from the English code.
            return new TextValue((cLangDesc._languageCode != LanguageCode.noLanguage)
                                        ? Lang.GetLangID(cLangDesc._languageCode)
                                        : (cLangDesc._langInfo != null) ? cLangDesc._langInfo._id: 
                                        Lang.GetLangID(LanguageCode.enu)) ;
        }

        protected override Value LanguageCodeOperand() {
            string s = GetTokenText();
            // A recognised language code is rewritten to its standard ID; text that is not a known
            // code is kept as written.
            LanguageCode l = Lang.GetLanguage(s);
            if (l != LanguageCode.noLanguage)
                s = Lang.GetLangID(l);
            Value result = new TextValue(s);
            GetNextToken(true);
            return result;
        }

        protected override Value AbsoluteValueFunction() {
            // Each function method below follows this pattern: its Intrinsics definition gives the
            // parameter list and result type, and its evaluator computes the value once the
            // arguments are parsed.
            return ParseFunction(Intrinsics.AbsoluteValueFuncDef,
                new FunctionEvaluator(AbsoluteValueFuncEval));
        }

        protected override Value AgeFunction() {
            return ParseFunction(Intrinsics.AgeFuncDef,
                new FunctionEvaluator(AgeFuncEval));
        }

        protected override Value AnsweredFunction() {
            return ParseFunction(Intrinsics.AnsweredFuncDef,
                new FunctionEvaluator(AnsweredFuncEval));
        }

        protected override Value CountFunction() {
            return ParseFunction(Intrinsics.CountFuncDef,
                new FunctionEvaluator(CountFuncEval));
        }

        protected override Value DateOfFunction() {
            return ParseFunction(Intrinsics.DateOfFuncDef,
                new FunctionEvaluator(DateOfFuncEval));
        }

        protected override Value DayOfFunction() {
            return ParseFunction(Intrinsics.DayOfFuncDef,
                new FunctionEvaluator(DayOfFuncEval));
        }

        protected override Value DayOfWeekFunction() {
            return ParseFunction(Intrinsics.DayOfWeekFuncDef,
                new FunctionEvaluator(DayOfWeekFuncEval));
        }

        protected override Value DaysFromFunction() {
            return ParseFunction(Intrinsics.DaysFromFuncDef,
                new FunctionEvaluator(DaysFromFuncEval));
        }

        protected override Value FirstFunction() {
            return ParseFunction(Intrinsics.FirstFuncDef,
                new FunctionEvaluator(FirstFuncEval));
        }

        protected override Value FormatFunction() {
            return ParseFunction(Intrinsics.FormatFuncDef,
                new FunctionEvaluator(FormatFuncEval));
        }

        protected override Value IntegerFunction() {
            return ParseFunction(Intrinsics.IntegerFuncDef,
                new FunctionEvaluator(IntegerFuncEval));
        }

        protected override Value LastFunction() {
            return ParseFunction(Intrinsics.LastFuncDef,
                new FunctionEvaluator(LastFuncEval));
        }

        protected override Value LengthFunction() {
            return ParseFunction(Intrinsics.LengthFuncDef,
                new FunctionEvaluator(LengthFuncEval));
        }

        protected override Value MaxFunction() {
            return ParseFunction(Intrinsics.MaxFuncDef,
                new FunctionEvaluator(MaxFuncEval));
        }

        protected override Value MidFunction() {
            return ParseFunction(Intrinsics.MidFuncDef,
                new FunctionEvaluator(MidFuncEval));
        }

        protected override Value MinFunction() {
            return ParseFunction(Intrinsics.MinFuncDef,
                new FunctionEvaluator(MinFuncEval));
        }

        protected override Value MonthOfFunction() {
            return ParseFunction(Intrinsics.MonthOfFuncDef,
                new FunctionEvaluator(MonthOfFuncEval));
        }

        protected override Value MonthsFromFunction() {
            return ParseFunction(Intrinsics.MonthsFromFuncDef,
                new FunctionEvaluator(MonthsFromFuncEval));
        }

        /// <summary>
        /// As with the other wrappers, all argument checking happens in ParseFunction, so the
        /// evaluator itself gets only parameters that were parsed successfully.
        /// </summary>
        protected override Value OtherFunction() {
            return ParseFunction(Intrinsics.OtherFuncDef,
                new FunctionEvaluator(OtherFuncEval));
        }
        protected override Value PositionFunction() {
            return ParseFunction(Intrinsics.PositionFuncDef,
                new FunctionEvaluator(PositionFuncEval));
        }

        protected override Value PowerFunction() {
            return ParseFunction(Intrinsics.PowerFuncDef,
                new FunctionEvaluator(PowerFuncEval));
        }

        protected override Value ExpFunction() {
            return ParseFunction(Intrinsics.ExpFuncDef,
                new FunctionEvaluator(ExpFuncEval));
        }

        protected override Value LnFunction() {
            return ParseFunction(Intrinsics.LnFuncDef,
                new FunctionEvaluator(LnFuncEval));
        }

        protected override Value LogFunction() {
            return ParseFunction(Intrinsics.LogFuncDef,
                new FunctionEvaluator(LogFuncEval));
        }

        protected override Value SqrtFunction() {
            return ParseFunction(Intrinsics.SqrtFuncDef,
                new FunctionEvaluator(SqrtFuncEval));
        }

        protected override Value FloorFunction() {
            return ParseFunction(Intrinsics.FloorFuncDef,
                new FunctionEvaluator(FloorFuncEval));
        }

        protected override Value CeilingFunction() {
            return ParseFunction(Intrinsics.CeilingFuncDef,
                new FunctionEvaluator(CeilingFuncEval));
        }

        protected override Value FutureValueFunction() {
            return ParseFunction(Intrinsics.FutureValueFuncDef,
                new FunctionEvaluator(FutureValueFuncEval));
        }

        protected override Value PresentValueFunction() {
            return ParseFunction(Intrinsics.PresentValueFuncDef,
                new FunctionEvaluator(PresentValueFuncEval));
        }

        protected override Value RateFunction() {
            return ParseFunction(Intrinsics.RateFuncDef,
                new FunctionEvaluator(RateFuncEval));
        }

        protected override Value TermFunction() { 
            return ParseFunction(Intrinsics.TermFuncDef,
                new FunctionEvaluator(TermFuncEval));
        }

        protected override Value PaymentFunction() {
            return ParseFunction(Intrinsics.PaymentFuncDef,
                new FunctionEvaluator(PaymentFuncEval));
        }

        protected override Value RemainderFunction() {
            return ParseFunction(Intrinsics.RemainderFuncDef,
                new FunctionEvaluator(RemainderFuncEval));
        }

        protected override Value ReplaceFunction() {
            return ParseFunction(Intrinsics.ReplaceFuncDef,
                new FunctionEvaluator(ReplaceFuncEval));
        }

        protected override Value RoundFunction() {
            return ParseFunction(Intrinsics.RoundFuncDef,
                new FunctionEvaluator(RoundFuncEval));
        }

        protected override Value SelectionFunction() {
            return ParseFunction(Intrinsics.SelectionFuncDef,
                new FunctionEvaluator(SelectionFuncEval));
        }

        protected override Value SpaceFunction() {
            return ParseFunction(Intrinsics.SpaceFuncDef,
                new FunctionEvaluator(SpaceFuncEval));
        }

        protected override Value StripFunction() {
            return ParseFunction(Intrinsics.StripFuncDef,
                new FunctionEvaluator(StripFuncEval));
        }
        
        protected override Value TrimFunction() {
            return ParseFunction(Intrinsics.TrimFuncDef,
                new FunctionEvaluator(TrimFuncEval));
        }

        protected override Value SumNumFunction() {
            return ParseFunction(Intrinsics.SumNumFuncDef,
                new FunctionEvaluator(SumNumFuncEval));
        }

        /// <summary>
        /// The definition decides whether parentheses are required; a function whose definition has
        /// no parameters is parsed without them.
        /// </summary>
        protected override Value TodayFunction() {
            return ParseFunction(Intrinsics.TodayFuncDef,
                new FunctionEvaluator(TodayFuncEval));
        }
        protected override Value TruncateFunction() {
            return ParseFunction(Intrinsics.TruncateFuncDef,
                new FunctionEvaluator(TruncateFuncEval));
        }

        protected override Value UnionFunction() {
            return ParseFunction(Intrinsics.UnionFuncDef,
                new FunctionEvaluator(UnionFuncEval));
        }

        protected override Value ValueFunction() {
            return ParseFunction(Intrinsics.ValueFuncDef,
                new FunctionEvaluator(ValueFuncEval));
        }

        protected override Value YearOfFunction() {
            return ParseFunction(Intrinsics.YearOfFuncDef,
                new FunctionEvaluator(YearOfFuncEval));
        }

        protected override Value YearsFromFunction() {
            return ParseFunction(Intrinsics.YearsFromFuncDef,
                new FunctionEvaluator(YearsFromFuncEval));
        }

        /// <summary>
        /// The last of the wrappers; adding a function means a definition in Intrinsics, a method
        /// here, and an evaluator taking CParameters.
        /// </summary>
        protected override Value ZeroFunction() {
            return ParseFunction(Intrinsics.ZeroFuncDef,
                new FunctionEvaluator(ZeroFuncEval));
        }

        /*****************************************************************************
        ** ParseParameters()
        *****************************************************************************/
        private bool ParseParameters(IFunctionDef funcDef, CParameters parameters, out bool hasUnansParam) {
            bool success = true;
            // With no parameters no parentheses are read at all; otherwise a left parenthesis is
            // required and its absence stops parsing.
            int numParams = funcDef.GetNumParams();

            if (numParams > 0) {
                if (_token != Token.leftParenTkn) {
                    SetSyntaxError(Resources.L_PAREN_EXPECTED);
                    success = false;
                }
                else
                    GetNextToken(true);
            }

            // hasUnans collects whether any argument is unanswered, and exprType keeps the type of
            // the first argument for the list check below.
            bool hasUnans = false;
            bool bPassedByRef;
            Value val;
            ValueParameter pValParam;
            ValType exprType = ValType.Undefined;

            for (int i = 0; success && i < numParams; i++) {
                // A by-reference parameter is parsed by ParsePassByRefParam, which adds it to
                // parameters itself; when it reports bPassedByRef, the call is marked as having an
                // unanswered parameter.
                if (funcDef.GetParamDef(i).GetPassType() == ParameterDef.PassType.passByReference) {
                    if (ParsePassByRefParam((ReferenceParamDef)funcDef.GetParamDef(i), parameters, out bPassedByRef)) {
                        if (bPassedByRef)
                            hasUnans = true;
                    }
                    else
                        success = false;
                }
                else {
                    ValueParamDef pValDef = (ValueParamDef)funcDef.GetParamDef(i);
                    Variable pVar = null;
                    val = null;

                    // The argument's start position is kept so a type error can span the whole
                    // argument expression.
                    int wereauBeg = GetTokenStart();
                    ValType myParamType;
                    if (pValDef.GetParamType() != ValType.Undefined) {
                        myParamType = pValDef.GetParamType();
                    }
                    else {
                        // A parameter with no fixed type takes its type from an earlier parameter:
                        // the referenced variable's type when it has one, otherwise the type of
                        // its value.
                        int basedOnParamIdx = pValDef.GetParamBasedOnParamIndex();
                        VariableParameter varParam = parameters.GetVarParam(basedOnParamIdx);
                        pVar = varParam.Var();
                        if (pVar != null)
                            myParamType = pVar.ValType;
                        else
                            myParamType = varParam.Val().GetValType();
                    }

                    // An optional parameter is defaulted only when the closing parenthesis is
                    // already the current token, so omitted arguments must come at the end.
                    if (_token == Token.rightParenTkn && pValDef.IsOptional()) {
                        // argument defaulted
                        switch (myParamType) {
                            // The default is built for the resolved type; for a type not listed,
                            // such as a list, val stays null and the call fails below.
                            case ValType.Text:
                                val = new TextValue(pValDef.GetDefValue(myParamType));
                                break;
                            case ValType.Number:
                                val = new NumberValue(pValDef.GetDefValue(myParamType));
                                break;
                            case ValType.Date:
                                val = new DateValue(pValDef.GetDefValue(myParamType));
                                break;
                            case ValType.TrueFalse:
                                val = new TrueFalseValue(pValDef.GetDefValue(myParamType));
                                break;
                            case ValType.MultipleChoice:
                                // Multiple-choice defaults are converted from text, with the
                                // component's name passed only when the type came from a variable.
                                val = Value.TextToMultipleChoice(
                                    new TextValue(pValDef.GetDefValue(myParamType)),
                                    // Pass the component's name if we have it
                                    pVar != null ? pVar.Name : String.Empty);
                                break;
                        }
                    }
                    else {
                        // A list parameter is parsed with no expected type, so any expression is
                        // accepted and checked against list rules just below.
                        val = Expression((myParamType == ValType.List) ? ValType.Undefined : myParamType);
                    }

                    // A null argument ends the loop through success, leaving later parameters
                    // unparsed.
                    if (val == null)
                        success = false;
                    else {
                        // check for Unans 
                        if (i == 0)
                            exprType = val.Type();

                        // An unanswered argument is still appended; ParseFunction decides later
                        // whether it blocks evaluation.
                        if (val.Type() == ValType.Unanswered)
                            hasUnans = true;

                        // A list argument must be multiple-choice or a list type, and the second
                        // argument must also match the first argument's list type unless the first
                        // was unanswered; these errors are reported, but success stays true and
                        // the argument is still appended.
                        if (myParamType == ValType.List) { 
                            if (val.Type() != ValType.MultipleChoice && !Value.IsListType(val.Type())) {
                                // issue wrong expr type error
                                SetError(Resources.WRONG_EXPR_TYPE1, ScriptRange.Create(wereauBeg, GetPrevTokenEnd()), Value.ValueName(val.Type()), Value.ValueName(ValType.List));
                            }
                            else if (i == 1) {
                                /* 2nd and greater parameters need to be a list or we need to
                                 * issue a wrong expr type error.
                                 */
                                if (exprType != ValType.Unanswered && !CParser.ListTypesMatch(val.Type(), exprType)) {
                                    // issue wrong expr type error
                                    SetError(Resources.WRONG_EXPR_TYPE1, ScriptRange.Create(wereauBeg, GetPrevTokenEnd()), Value.ValueName(val.Type()), Value.ValueName((exprType != ValType.List ? exprType : ValType.List)));
                                }
                            }
                        }
                        // Value arguments are appended in order, so an evaluator can read them by
                        // index.
                        pValParam = new ValueParameter(val);
                        parameters.AppendParam(pValParam);
                    }
                }

                // A comma is needed between arguments unless the closing parenthesis arrives
                // early, which lets later optional parameters be defaulted on the next pass.
                if (success && i < numParams - 1 && _token != Token.rightParenTkn) {
                    if (_token != Token.commaTkn) {
                        SetSyntaxError(Resources.COMMA_EXPECTED);
                        success = false;
                    }
                    else {
                        GetNextToken(true);
                    }
                }
            }

            // After all arguments the closing parenthesis must follow; extra arguments therefore
            // fail here with a right-parenthesis error.
            if (success && numParams > 0) {
                if (_token != Token.rightParenTkn) {
                    SetSyntaxError(Resources.R_PAREN_EXPECTED);
                    success = false;
                }
                else
                    GetNextToken(true);
            }
            // When a call with parameters fails, one more token is consumed before returning.
            if (success == false && numParams > 0)
                GetNextToken(true);
            // The out flag is set on every path, including failure.
            hasUnansParam = hasUnans;

            return success;
        }

        /*****************************************************************************
        ** ParseFunction()
        *****************************************************************************/
        private Value ParseFunction(IFunctionDef funcDef, FunctionEvaluator funcEvaluator) {
            Value val = null;
            // The parameter list is sized from the definition before parsing begins.
            CParameters parameters = new CParameters(funcDef.GetNumParams());

            // This skips the function-name token, so ParseParameters starts at the left
            // parenthesis.
            GetNextToken(true);

            bool hasUnans;
            if (ParseParameters(funcDef, parameters, out hasUnans)) {
                // When evaluation is off, a successful parse yields a dummy of the declared result
                // type and the evaluator never runs.
                if (EvalOff()) {
                    val = Value.DummyValue(funcDef.GetResType());
                }
                else if (hasUnans && !funcDef.AllowUnans()) {
                    val = new UnansweredValue();
                }
                else {
                    // A failed parse leaves val null, which the caller takes as an error already
                    // reported.
                    val = funcEvaluator(parameters);
                }
            }

            return val;
        }

        /*****************************************************************************
        ** Function Evaluators
        *****************************************************************************/

        private Value AbsoluteValueFuncEval(CParameters parameters) {
            // Reads the first argument as a number; ParseFunction only calls this after the
            // argument parsed as a number and was not unanswered.
            return new NumberValue(Math.Abs(parameters.GetValParam(0).NumberVal().GetNumber().GetDouble()));
        }

        private Value AgeFuncEval(CParameters parameters) {
            // Don't subtract a date from Now
            // This will protect against Daylight Saving Time issues
            var arg = parameters.GetValParam(0).DateVal().GetDate();
            // Age is measured with Util.YearsFrom from today's date to the argument's date.
            return arg.HasValue
                ? new NumberValue(Util.YearsFrom(DateTime.Today, arg.Value))
                : new UnansweredValue();
        }
    }
}
