/*
 * Parses a short comparison expression (a variable, an operator and a literal value) into its
 * parts, and exposes the variable, column, operator, value and computation arguments as read-only
 * properties. ParseExpression is the entry point: it resets state, reads the first token from a
 * text scanner, and resolves the identifier through the component context. It then dispatches on
 * the variable's component type to a helper that reads the operator and value and requires the end
 * of the source. A leading NOT goes to ParseNotToken instead. The helpers share one scanner and
 * pass the current token by reference, recording Operator and Value as they go; unmatched input is
 * cleared and reported as the general expression type.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer.Common {
    public class ComparisonParser : IComparisonParser {

        /// <summary>
        /// Resolves identifiers, both the compared variable and identifier arguments, to
        /// components. Lookups are cast to Variable, so a name that finds some other kind of
        /// component is treated as not found.
        /// </summary>
        readonly IFieldEditorComponentContext _componentContext;

        /// <summary>
        /// Backing field for Error. It starts empty, so HasError is false, and ParseExpression
        /// resets it to empty at the start of every call.
        /// </summary>
        string _error = "";

        public ComparisonParser(IFieldEditorComponentContext componentContext) {
            _componentContext = componentContext;
            this.MultipleSelectedOptions = null;
            // Created once here and afterwards cleared in place by each parse rather than
            // replaced.
            this.Parameters = new List<ComputationParmValue>();
        }

        public string VariableName { get; private set; }
        /// <summary>
        /// Column named after a period on a selection variable, as in Var.Column; empty when the
        /// expression names no column.
        /// </summary>
        public string SelVarColumn { get; private set; }

        /// <summary>
        /// lastType is used throughout as the marker for "no recognised variable".
        /// </summary>
        public CompType VariableType { get; private set; }
        public EvmeDex.Platform.Answers.ValType ValType { get; private set; }
        public ComparisonOperator Operator { get; private set; }
        public string Value { get; private set; }
        /// <summary>
        /// Null when the name is not found or names a component that is not a Variable.
        /// </summary>
        public Variable Variable { get; private set; }

        public Dictionary<string, object> MultipleSelectedOptions { get; private set; }
        public List<ComputationParmValue> Parameters { get; set; }

        public string Error {
            get { return _error; }
            private set { _error = value; }
        }

        public bool HasError {
            get { return !string.IsNullOrEmpty(_error); }
        }


        /// <summary>
        /// Returns the kind of field the expression was recognised as. For example, with a text
        /// variable Name, the input Name = "Smith" reads the identifier, the equal operator, the
        /// text literal and end of source. That sets VariableName to Name, Operator from the text
        /// operator table and Value to the literal's token text, and returns textVarType.
        /// </summary>
        public ExpressionValueFieldType ParseExpression(string expression) {

            if (expression == null) throw new ArgumentNullException("expression");

            // Resets outputs so nothing from a previous call leaks through. VariableName, Operator
            // and Value are assigned along a matching path or cleared by the fallback at the end.
            Error = "";
            Parameters.Clear();
            VariableType = CompType.lastType;
            ValType = Answers.ValType.Undefined;
            SelVarColumn = string.Empty;

            IScanner scanner = ScannerFactory.CreateTextScanner(expression);
            // The first token decides the shape: an identifier starts a variable comparison, NOT
            // starts a negated test, and anything else drops straight to the fallback.
            Token token = scanner.GetToken(true);

            if (token == Token.identTkn || token == Token.identTkn) {

                VariableName = scanner.GetTokenText();
                Variable = _componentContext.FindComponent(VariableName) as Variable;

                if (Variable != null) {

                    // Copied from the variable before dispatch; the multi-select path later
                    // replaces ValType with the effective list type.
                    VariableType = Variable.CompType;
                    ValType = Variable.ValType;

                    switch (Variable.CompType) {

                        case CompType.textVarType:

                            // For text, number and date variables, the next token must be an
                            // operator valid for the variable's value type. The value helper then
                            // turns that same token into Operator before reading the literal.
                            token = scanner.GetToken(true);
                            if (!ComparisonOperatorInfo.IsTokenValidForType(Variable.ValType, token))
                                break;

                            if (ParseTextValues(ref token, scanner))
                                return ExpressionValueFieldType.textVarType;
                            break;

                        case CompType.numberVarType:

                            token = scanner.GetToken(true);
                            if (!ComparisonOperatorInfo.IsTokenValidForType(Variable.ValType, token))
                                break;

                            if (ParseNumberValues(ref token, scanner))
                                return ExpressionValueFieldType.numberVarType;
                            break;

                        case CompType.dateVarType:

                            token = scanner.GetToken(true);
                            if (!ComparisonOperatorInfo.IsTokenValidForType(Variable.ValType, token))
                                break;

                            if (ParseDateValues(ref token, scanner))
                                return ExpressionValueFieldType.dateVarType;
                            break;

                        case CompType.trueFalseVarType:

                            // True/false variables take no operator or value. Only the bare name
                            // is accepted, which the helper checks by requiring end of source at
                            // this token, and it is recorded as IsTrue.
                            token = scanner.GetToken(true);
                            if (ParseTrueFalseValues(ref token, scanner))
                                return ExpressionValueFieldType.trueFalseVarType;
                            break;

                        case CompType.compVarType:

                            // Computations read their own tokens from just after the name, because
                            // an optional parenthesised argument list may come before the
                            // operator.
                            var computationFieldType = ParseComputationValues(scanner);
                            if (computationFieldType != ExpressionValueFieldType.none)
                                return computationFieldType;
                            break;

                        case CompType.singleSelectVarType:

                            var singleSelectFieldType = ParseSingleSelectValues(scanner);
                            if (singleSelectFieldType != ExpressionValueFieldType.none)
                                return singleSelectFieldType;
                            break;

                        case CompType.multiSelectVarType:
                            // false because an un-negated multi-select has no enclosing
                            // parenthesis to close.
                            ExpressionValueFieldType multiSelectFieldType = ParseMultiSelectValues(scanner, false);
                            if (multiSelectFieldType != ExpressionValueFieldType.none) {
                                // A recognised multi-select comparison becomes the equality
                                // operator for the effective list type, replacing whatever
                                // operator the value helper recorded.
                                Operator = ComparisonOperatorInfo.GetOperator(Token.equalTkn, this.ValType);
                                return multiSelectFieldType;
                            }
                            break;
                    }

                }

            }
            else if (token == Token.notTkn) {
                // A result other than expressionType means a negated form was recognised. On
                // expressionType, the fallback below clears whatever the NOT parser had set.
                var notFieldType = ParseNotToken(scanner);
                if (notFieldType != ExpressionValueFieldType.expressionType)
                    return notFieldType;
            }

            // Fallback for anything not recognised above. It clears the parsed parts so a partial
            // match is not left visible through the properties.
            Operator = ComparisonOperator.none;
            Value = "";
            VariableName = "";
            VariableType = EvmeDex.Platform.Components.CompType.lastType;
            Variable = null;
            Parameters.Clear();

            return HasError ? ExpressionValueFieldType.none : ExpressionValueFieldType.expressionType;
        }

        /// <summary>
        /// Accepts Var op value or Var.Column op value. The value type comes from the effective
        /// type of the selection, or of the named column, rather than from the variable's own
        /// ValType.
        /// </summary>
        private ExpressionValueFieldType ParseSingleSelectValues(IScanner scanner) {
            var ssVar = Variable as SingleSelectVariable;

            if (ssVar != null) {
                Token token = scanner.GetToken(true);
                // A period must be followed by a column identifier; anything else rejects the
                // expression.
                if (token == Token.periodTkn) {

                    token = scanner.GetToken(true);
                    if (token == Token.identTkn) {

                        SelVarColumn = scanner.GetTokenText();
                        token = scanner.GetToken(true); // Read past identifier
                    }
                    else
                        return ExpressionValueFieldType.none;
                }

                bool valueParsed = false;

                // Get the ValType from the effective value type
                var valType = ComponentHelper.GetEffectiveSingleSelectValueType(_componentContext.FindComponent, VariableName, SelVarColumn);
                // On return, token is wherever the value helper stopped. valueParsed is true only
                // if the operator, the literal and the terminal check all succeeded.
                ParseValueType(scanner, valType, ref token, ref valueParsed);

                // One more token is read and must be end of source. The helper has already stopped
                // on end of source, so this succeeds only if reading past it yields end of source
                // again.
                token = scanner.GetToken(true);
                if (token == Token.endOfSrcTkn && valueParsed)
                    return ExpressionValueFieldType.singleSelectVarType;
                else if (!valueParsed)
                    return ExpressionValueFieldType.none;
            }
            return ExpressionValueFieldType.none;
        }

        /// <summary>
        /// requireRightParen is true when called for NOT ( ... ), so the value must be followed by
        /// the closing parenthesis before end of source.
        /// </summary>
        private ExpressionValueFieldType ParseMultiSelectValues(IScanner scanner, bool requireRightParen) {
            if (Variable is MultiSelectVariable) {
                Token token = scanner.GetToken(true);
                if (token == Token.periodTkn) {
                    // Multiple select variable can't be qualified with a column.
                    return ExpressionValueFieldType.none;
                }

                bool valueParsed = false;

                // Get the ValType from the effective value type
                var valType = ComponentHelper.GetEffectiveMultiSelectValueType(_componentContext.FindComponent, VariableName);
                // Stored on the property so that both ParseExpression and ParseNotToken build the
                // equality operator for this list type.
                this.ValType = valType;
                if (ValType == EvmeDex.Platform.Answers.ValType.UntypedList) {
                    // The value type of the list can't be determined from the expression.
                    return ExpressionValueFieldType.none;
                }

                ParseValueType(scanner, ValType, ref token, ref valueParsed, requireRightParen);

                token = scanner.GetToken(true);
                if (token == Token.endOfSrcTkn && valueParsed)
                    return ExpressionValueFieldType.multiSelectVarType;
                else if (!valueParsed)
                    return ExpressionValueFieldType.none;
            }
            return ExpressionValueFieldType.none;
        }

        // Try to parse the tokens for a computation
        private ExpressionValueFieldType ParseComputationValues(IScanner scanner) {
            // The cast throws if a component reports compVarType but is not a ComputedVariable.
            var compVar = (ComputedVariable)Variable;

            var computationResultType = compVar.ResultType;
            Parameters.Clear();

            var token = scanner.GetToken(true);

            // After this call, token is the first token past the argument list, or the first token
            // after the name when no parenthesis follows it.
            var parsingParamsSucceeded = ParseParameters(ref token, compVar, scanner);
            // A bare computation is one where nothing follows its parameters.
            var endsAfterParams = token == Token.endOfSrcTkn;

            bool valueParsed = false;
            // Tries to read an operator and value after the arguments, using the computation's
            // result type to choose how the value is read.
            ParseValueType(scanner, computationResultType, ref token, ref valueParsed);

            token = scanner.GetToken(true);
            if (token == Token.endOfSrcTkn && valueParsed) {
                return ExpressionValueFieldType.compVarType;
            }
            else if (parsingParamsSucceeded && endsAfterParams) {
                Operator = ComparisonOperator.none;
                Value = "";
                return ExpressionValueFieldType.compVarType;
            }
            else
                return ExpressionValueFieldType.none;
        }

        private void ParseValueType(IScanner scanner, EvmeDex.Platform.Answers.ValType computationResultType, ref Token token, ref bool valueParsed) {
            ParseValueType(scanner, computationResultType, ref token, ref valueParsed, false);
        }

        /// <summary>
        /// Reads the value part for the given type and sets valueParsed only on success. Scalar
        /// types require the current token to be a valid operator first. List types skip that check
        /// and go straight to the value helper, which still turns the current token into Operator.
        /// </summary>
        private void ParseValueType(IScanner scanner, EvmeDex.Platform.Answers.ValType computationResultType, ref Token token, ref bool valueParsed, bool requireRightParen) {

            // For a date, number or text the current token is the operator, so its value is read
            // only after an operator valid for the type.
            var operatorValid = ComparisonOperatorInfo.IsTokenValidForType(computationResultType, token);

            switch (computationResultType) {

                case EvmeDex.Platform.Answers.ValType.Date:
                    if (operatorValid && ParseDateValues(ref token, scanner)) valueParsed = true;
                    break;

                case EvmeDex.Platform.Answers.ValType.Number:
                    if (operatorValid && ParseNumberValues(ref token, scanner)) valueParsed = true;
                    break;

                case EvmeDex.Platform.Answers.ValType.TrueFalse:
                    // TrueFalse takes no operator and no value: it succeeds only when the current
                    // token already ends the expression.
                    if (ParseTrueFalseValues(ref token, scanner)) valueParsed = true;
                    break;

                case EvmeDex.Platform.Answers.ValType.Text:
                    if (operatorValid && ParseTextValues(ref token, scanner)) valueParsed = true;
                    break;

                case EvmeDex.Platform.Answers.ValType.DateList:
                    if (ParseDateValues(ref token, scanner, requireRightParen)) valueParsed = true;
                    break;

                case EvmeDex.Platform.Answers.ValType.NumberList:
                    if (ParseNumberValues(ref token, scanner, requireRightParen)) valueParsed = true;
                    break;
                case EvmeDex.Platform.Answers.ValType.TrueFalseList:

                    // For a true/false list, the current token is passed over unchecked and the
                    // next must be TRUE or FALSE, stored as upper-case text. The token after it
                    // must then pass the terminal check; Operator is not set in this branch.
                    token = scanner.GetToken(true);
                    if (token == Token.trueTkn)
                        this.Value = "TRUE";
                    else if (token == Token.falseTkn)
                        this.Value = "FALSE";
                    else {
                        valueParsed = false;
                        break;
                    }

                    token = scanner.GetToken(true);

                    if (ParseTerminalToken(ref token, scanner, requireRightParen))
                        valueParsed = true;
                    break;

                case EvmeDex.Platform.Answers.ValType.TextList:

                    if (ParseTextValues(ref token, scanner, requireRightParen))
                        valueParsed = true;
                    break;
            }
        }

        /// <summary>
        /// Reads an optional parenthesised argument list and matches each argument by position
        /// against the computation's declared parameters, appending each match to Parameters. It
        /// succeeds only when the number of values read equals the number declared. A computation
        /// with parameters but no parentheses therefore fails, and one without parameters passes
        /// with no list. Without a list, token is returned unchanged; after a complete list it is
        /// the token past the closing parenthesis.
        /// </summary>
        private bool ParseParameters(ref Token token, ComputedVariable compVar, IScanner scanner) {

            var result = true;

            if (token == Token.leftParenTkn) {

                var currentNum = 0;
                token = scanner.GetToken(true);

                // Stops at the closing parenthesis or end of source, so an empty () records no
                // values.
                while (token != Token.rightParenTkn && token != Token.endOfSrcTkn) {

                    // Surplus arguments stop the loop and fail the parse.
                    if (currentNum >= compVar.Parameters.Count) { result = false; break; }

                    var expectedParm = compVar.Parameters[currentNum];

                    string parmValue;
                    if (!ParseParameter(ref token, scanner, expectedParm.Type, out parmValue)) {
                        result = false;
                        break;
                    }

                    Parameters.Add(new ComputationParmValue(expectedParm.Name, expectedParm.Type, parmValue));

                    // Each argument must be followed by a comma or the closing parenthesis. After
                    // a comma the next token is read, so (1,) reaches the closing parenthesis and
                    // ends the loop, and the count check below decides the result.
                    token = scanner.GetToken(true);
                    if (token != Token.commaTkn && token != Token.rightParenTkn) {
                        result = false;
                        break;
                    }
                    else {
                        if (token == Token.commaTkn)
                            token = scanner.GetToken(true); // Read past listDelimiter
                    }

                    currentNum++;
                }

                if (token == Token.rightParenTkn)
                    token = scanner.GetToken(true);
            }

            // Catches both missing arguments and a list cut short by an error.
            if (compVar.Parameters.Count != Parameters.Count)
                result = false;

            return result;
        }

        private bool ParseTrueFalseValues(ref Token token, IScanner scanner) {
            return ParseTrueFalseValues(ref token, scanner, false);
        }

        /// <summary>
        /// Success means the expression ends at this token, optionally after a required closing
        /// parenthesis. It is recorded as IsTrue with an empty Value.
        /// </summary>
        private bool ParseTrueFalseValues(ref Token token, IScanner scanner, bool requireRightParen) {
            if (ParseTerminalToken(ref token, scanner, requireRightParen)) {
                // this is the terminal token (with or without a right paren()
                Operator = ComparisonOperator.IsTrue;
                Value = "";
                return true;
            }
            return false;
        }

        private bool ParseTextValues(ref Token token, IScanner scanner) {
            return ParseTextValues(ref token, scanner, false);
        }

        private bool ParseTextValues(ref Token token, IScanner scanner, bool requireRightParen) {
            // The current token is taken as the operator before the literal is read; callers that
            // need an operator check its validity beforehand.
            Operator = ComparisonOperatorInfo.GetOperator(token, EvmeDex.Platform.Answers.ValType.Text);

            token = scanner.GetToken(true);
            // Only a quoted text literal is accepted as the value; an identifier or a number
            // fails.
            if (token == Token.textTkn) {

                Value = scanner.GetTokenText();
                token = scanner.GetToken(true);

                return ParseTerminalToken(ref token, scanner, requireRightParen);
            }

            return false;
        }

        private bool ParseNumberValues(ref Token token, IScanner scanner) {
            return ParseNumberValues(ref token, scanner, false);
        }

        /// <summary>
        /// Builds the value text from an optional sign and a number literal. For example, the
        /// tokens &gt; - 12.5 give Operator from the &gt; token and Value -12.5, and the terminal
        /// check then runs on the following token.
        /// </summary>
        private bool ParseNumberValues(ref Token token, IScanner scanner, bool requireRightParen) {

            var valueText = string.Empty;
            Operator = ComparisonOperatorInfo.GetOperator(token, EvmeDex.Platform.Answers.ValType.Number);

            token = scanner.GetToken(true);
            if (token == Token.plusTkn || token == Token.minusTkn) {
                valueText += scanner.GetTokenText();
                token = scanner.GetToken(true);
            }

            if (token == Token.integerTkn || token == Token.decimalTkn) {
                valueText += scanner.GetTokenText();
                Value = valueText;
                token = scanner.GetToken(true);
                return ParseTerminalToken(ref token, scanner, requireRightParen);
            }

            return false;
        }

        private bool ParseDateValues(ref Token token, IScanner scanner) {
            return ParseDateValues(ref token, scanner, false);
        }

        private bool ParseDateValues(ref Token token, IScanner scanner, bool requireRightParen) {
            Operator = ComparisonOperatorInfo.GetOperator(token, EvmeDex.Platform.Answers.ValType.Date);
            token = scanner.GetToken(true);
            if (token == Token.textTkn)
                return false; // Having date part work enclosed in quotes is pointless.

            string dateText;
            // The value must be unquoted day-number, month-name and year-number tokens, which are
            // joined into Value.
            if (ParseDMonthYValue(out dateText, scanner, token)) {
                Value = dateText;
                token = scanner.GetToken(true);

                return ParseTerminalToken(ref token, scanner, requireRightParen);
            }

            return false;
        }

        /// <summary>
        /// When requireRightParen is set, a closing parenthesis must come first and is consumed. In
        /// every case, the check passes only at end of source.
        /// </summary>
        private bool ParseTerminalToken(ref Token token, IScanner scanner, bool requireRightParen) {
            if (requireRightParen) {
                if (Token.rightParenTkn == token)
                    token = scanner.GetToken(true);
                else
                    return false;
            }
            return Token.endOfSrcTkn == token ? true : false;
        }

        /// <summary>
        /// Handles NOT Var, NOT Var.Column, NOT Comp(args) and NOT (MultiVar op value). Returning
        /// expressionType tells ParseExpression that no negated form was recognised. Any other
        /// result names the recognised field kind, with Operator set to a negated operator.
        /// </summary>
        private ExpressionValueFieldType ParseNotToken(IScanner scanner) {

            var hasParens = false;
            var token = scanner.GetToken(true);

            // A parenthesis after NOT is only useful for a multi-select. The matching closing
            // parenthesis is enforced by passing true to ParseMultiSelectValues.
            if (Token.leftParenTkn == token) {
                token = scanner.GetToken(true);
                hasParens = true;
            }

            if (token == Token.identTkn || token == Token.identTkn) {

                VariableName = scanner.GetTokenText();
                Variable = _componentContext.FindComponent(VariableName) as Variable;

                var multiselectVar = Variable as MultiSelectVariable;
                if (multiselectVar != null) {

                    VariableType = multiselectVar.CompType;

                    var multiSelectType = ParseMultiSelectValues(scanner, true);
                    if (ExpressionValueFieldType.none != multiSelectType) {
                        // Combines equality with NOT to get the negated operator for the effective
                        // list type.
                        Operator = ComparisonOperatorInfo.GetOperator(Token.equalTkn, Token.notTkn, ValType);
                        return ExpressionValueFieldType.multiSelectVarType;
                    }

                    return ExpressionValueFieldType.expressionType;
                }
                else if (hasParens) // but not a multiselect var, so no need to continue
                    return ExpressionValueFieldType.expressionType;

                if (Variable != null) {

                    // Set before the form is known to succeed; if the result is expressionType,
                    // ParseExpression clears it again.
                    Operator = ComparisonOperator.IsNotTrue;
                    Value = "";

                    token = scanner.GetToken(true);

                    // NOT Var.Column is accepted only for a selection variable whose column has a
                    // TrueFalse effective type, and only when nothing follows the column.
                    if (token == Token.periodTkn) {
                        token = scanner.GetToken(true);

                        if (token == Token.identTkn) {

                            SelVarColumn = scanner.GetTokenText();

                            var selectionVar = Variable as SelectionVariable;
                            if (selectionVar != null) {
                                if (ValType.TrueFalse == ComponentHelper.GetEffectiveSingleSelectValueType(_componentContext.FindComponent, VariableName, SelVarColumn))
                                    return ParseTFSelectionVariable(scanner, selectionVar.CompType);
                            }
                        }

                        return ExpressionValueFieldType.expressionType;
                    }
                    else if (token == Token.endOfSrcTkn) {

                        // A bare negated name is recognised only for true/false, computation and
                        // single-select variables; any other kind falls through to expressionType.
                        switch (Variable.CompType) {

                            case EvmeDex.Platform.Components.CompType.trueFalseVarType:
                                VariableType = EvmeDex.Platform.Components.CompType.trueFalseVarType;
                                return ExpressionValueFieldType.trueFalseVarType;

                            case EvmeDex.Platform.Components.CompType.compVarType:
                                VariableType = EvmeDex.Platform.Components.CompType.compVarType;
                                return ExpressionValueFieldType.compVarType;

                            case EvmeDex.Platform.Components.CompType.singleSelectVarType:
                                return ParseTFSelectionVariable(scanner, Variable.CompType);
                        }
                    }
                    else {

                        // Here the token is neither a period nor end of source. It is accepted
                        // only as the argument list of a computation with a TrueFalse result, and
                        // success is judged by reaching end of source right after the list.
                        var computationVar = Variable as ComputedVariable;

                        if (computationVar != null && computationVar.ResultType == EvmeDex.Platform.Answers.ValType.TrueFalse) {

                            ParseParameters(ref token, computationVar, scanner);
                            if (Token.endOfSrcTkn == token) {
                                VariableType = EvmeDex.Platform.Components.CompType.compVarType;
                                return ExpressionValueFieldType.compVarType;
                            }
                        }
                    }
                }

            }

            VariableType = EvmeDex.Platform.Components.CompType.lastType;
            return ExpressionValueFieldType.expressionType;
        }

        /// <summary>
        /// Accepts a selection variable in a negated test only if the expression ends at the next
        /// token. The component type is then mapped to its field type, and any other type maps to
        /// expressionType.
        /// </summary>
        ExpressionValueFieldType ParseTFSelectionVariable(IScanner scanner, CompType compType) {
            if (scanner.GetToken(true) != Token.endOfSrcTkn)
                return ExpressionValueFieldType.expressionType;

            VariableType = compType;
            return VariableType == CompType.singleSelectVarType ? ExpressionValueFieldType.singleSelectVarType :
                VariableType == CompType.multiSelectVarType ? ExpressionValueFieldType.multiSelectVarType : ExpressionValueFieldType.expressionType;
        }

        // for each parameter, get the corresponding type and return that value.
        private bool ParseParameter(ref Token token, IScanner scanner, EvmeDex.Platform.Answers.ValType expectedParmType, out string parm) {

            // Returns false when the token's kind does not fit expectedParmType; in that case parm
            // stays empty.
            parm = "";

            // Raw slice of the source between the token's start and end, so the stored argument is
            // exactly the text as typed.
            var tokenText = scanner.GetSourceText().Substring(scanner.GetTokenStart(), scanner.GetTokenEnd() - scanner.GetTokenStart());

            switch (token) {

                case Token.textTkn: {

                        // the expected type must be string
                        if (expectedParmType != EvmeDex.Platform.Answers.ValType.Text) return false;
                        parm = tokenText;
                        break;
                    }

                // An identifier argument must name a variable whose value type equals the expected
                // type. Its name, not its value, is stored.
                case Token.identTkn: {

                        // is the variable type a match for expected type
                        var component = _componentContext.FindComponent(tokenText);
                        var variable = component as Variable;
                        if (component == null || (variable == null)) return false;
                        if (variable.ValType != expectedParmType) return false;
                        parm = tokenText;
                        break;
                    }

                case Token.integerTkn:
                case Token.decimalTkn: {

                        scanner.GetTokenText();
                        // An integer where a date is expected starts a day, month, year sequence.
                        // On success the scanner has moved past the year, so the caller's next
                        // read continues after it.
                        if (token == Token.integerTkn && expectedParmType == Answers.ValType.Date) {

                            string dateStr;
                            if (!ParseDMonthYValue(out dateStr, scanner, token)) return false;
                            parm = dateStr;
                        }
                        else if (expectedParmType == Answers.ValType.Number) {

                            parm = tokenText;
                        }
                        else
                            return false; // Don't know what to do with a date, time stamp or some such.

                        break;
                    }

                // TRUE and FALSE are accepted whatever the expected type is.
                case Token.trueTkn:
                case Token.falseTkn: {

                        parm = tokenText;
                        break;
                    }

                default:
                    return false; // Any other token, such as TODAY, is no argument read here.
            }

            return true;
        }

        /// <summary>Checks if it is a date value.</summary>

        private bool ParseDMonthYValue(out string dateValue, IScanner scanner, Token curToken) {

            // On failure the scanner is rewound to this position, so no tokens are consumed.
            var startScanPos = scanner.GetScanPosition();

            var token = curToken;

            switch (token) {
                case Token.integerTkn: {
                        var dayText = scanner.GetTokenText();
                        var day = 0;
                        Int32.TryParse(dayText, out day);
                        token = scanner.GetToken(true);
                        // Month tokens are matched as a contiguous range of the Token enumeration,
                        // from the January token to the December token.
                        if (token >= Token.janTkn && token <= Token.decTkn) {
                            var monthText = scanner.GetTokenText();
                            token = scanner.GetToken(true);
                            if (token == Token.integerTkn) {
                                var yearText = scanner.GetTokenText();
                                var year = 0;
                                Int32.TryParse(yearText, out year);
                                // The three texts are joined with spaces and must also parse with
                                // DateTime.TryParse under the current culture. A day number that
                                // does not exist in the given month therefore fails.
                                dateValue = dayText + " " + monthText + " " + yearText;
                                DateTime d;
                                if (DateTime.TryParse(dateValue, out d))
                                    return true;
                            }
                        }
                        break;
                    }
            }

            scanner.SetScanPosition(startScanPos);
            dateValue = "";
            return false;
        }
    }
}
