using System.Collections.Generic;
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
        private Value? GetMultiSelectVariableField(Platform.Components.MultiSelectVariable selVar, string fieldName, Value keyValue)
        {
            // gets the column values of the selected options of a multi-select variable backed by an option source
            if (!string.IsNullOrEmpty(selVar.OptionSource))
            {
                // The option source is searched first within the variable's own scope. A location
                // path is kept only in that case, so nested records resolve against the right
                // instance.
                var tableRec = selVar.FindChildComponent(selVar.OptionSource, CompMask.M_ALL_OPTION_SOURCES);
                Component[]? pathLoc = null;
                // if not found within our own scope, search globally as well
                if (tableRec == null)
                {
                    // The global search also accepts a plain record as the option source.
                    tableRec = GetComponent(selVar.OptionSource, CompMask.M_ALL_OPTION_SOURCES | CompMask.M_RECORD_VAR);
                }
                else
                {
                    pathLoc = Component.CombineLocation(selVar, null, tableRec);
                }

                if (tableRec is IOptionSourceComponent maybeTable)
                {
                    int fieldIndex;
                    if (!maybeTable.IsLocalName(fieldName, out fieldIndex))
                    {
                        SetError(Resources.DA_COLUMN_NOT_FOUND, GetTokenRange(), fieldName);
                        return null;
                    }

                    // Columns of an invalid value type produce an unanswered value instead of an
                    // error.
                    var localType = GetLocalType(maybeTable, fieldIndex);
                    if (!Value.IsValidColumnType(localType))
                    {
                        return new UnansweredValue();
                    }
                    var listIndex = fieldIndex;

                    var tableAns = GetTableValue(tableRec);
                    // The keys are validated against the table's answers before any column lookup.
                    // "None of the above" affects which keys are accepted.
                    keyValue = ValidateKeys(tableRec, pathLoc, tableAns, keyValue, selVar.NoneOfTheAboveAllowed);

                    IList<Value>? fieldValues;
                    // The list type of the selection decides which overload matches keys to rows.
                    // An unanswered selection is passed through unchanged.
                    switch (keyValue.Type())
                    {
                        case ValType.TextList:
                            fieldValues = GetFieldValues<TextListValue>(tableRec, pathLoc, tableAns, keyValue as TextListValue,
                                localType, listIndex, selVar.NoneOfTheAboveAllowed);
                            break;
                        case ValType.NumberList:
                            fieldValues = GetFieldValues<NumberListValue>(tableRec, pathLoc, tableAns, keyValue as NumberListValue,
                                localType, listIndex, selVar.NoneOfTheAboveAllowed);
                            break;
                        case ValType.DateList:
                            fieldValues = GetFieldValues<DateListValue>(tableRec, pathLoc, tableAns, keyValue as DateListValue,
                                localType, listIndex, selVar.NoneOfTheAboveAllowed);
                            break;
                        case ValType.TrueFalseList:
                            fieldValues = GetFieldValues<TrueFalseListValue>(tableRec, pathLoc, tableAns, keyValue as TrueFalseListValue,
                                localType, listIndex, selVar.NoneOfTheAboveAllowed);
                            break;
                        case ValType.RecordList:
                            fieldValues = GetFieldValues<RecordListValue>(tableRec, pathLoc, tableAns, keyValue as RecordListValue,
                                localType, listIndex, selVar.NoneOfTheAboveAllowed);
                            break;
                        case ValType.Unanswered:
                            return keyValue;
                        default:
                            return new UnansweredValue();
                    }

                    if (fieldValues != null)
                    {
                        // The result list takes the column's type. Any column type not handled
                        // here falls through to an unanswered value.
                        switch (localType)
                        {
                            case ValType.Text:
                                return new TextListValue(fieldValues);
                            case ValType.Number:
                                return new NumberListValue(fieldValues);
                            case ValType.Date:
                                return new DateListValue(fieldValues);
                            case ValType.TrueFalse:
                                return new TrueFalseListValue(fieldValues);
                        }
                    }
                }
            }

            return new UnansweredValue();
        }

        private Value? ParseSingleSelectVariableField(Platform.Components.SingleSelectVariable selVar, Value keyValue,
            out string fieldName)
        {
            // The out value must be assigned even when a syntax error returns early. Callers read
            // fieldName only after a non-null result.
            fieldName = null!;

            if (_token == Token.periodTkn)
            {
                // first, swallow the '.'
                GetNextToken(true);

                // fieldName must be an identifier or a reserved word token
                if (_token != Token.identTkn && _token != Token.varTkn)
                {
                    SetSyntaxError(Resources.DA_EXPECT_COLUMN_NAME);
                    return null;
                }

                fieldName = GetTokenText();
            }
            else
            {
                // Reached when the column name arrived fused into one keyword token rather than as
                // '.' plus a name. The first character of the token text is dropped and the rest
                // is read straight from the source, so a 5-character token yields a 4-character
                // column name.
                fieldName = _scanner.GetSourceText()!.Substring(_scanner.GetTokenStart() + 1, GetTokenText().Length - 1);
            }

            var val = GetSingleSelectVariableField(selVar, fieldName, keyValue);
            // The advance past the column name happens after the lookup, so error ranges set
            // inside the lookup still point at the column token.
            GetNextToken(true);
            return val;
        }

        private Value? ParseMultiSelectVariableField(Platform.Components.MultiSelectVariable selVar, Value keyValue, out string fieldName)
        {
            fieldName = null!;

            if (_token == Token.periodTkn)
            {
                GetNextToken(true);

                if (_token != Token.identTkn && _token != Token.varTkn)
                {
                    SetSyntaxError(Resources.DA_EXPECT_COLUMN_NAME);
                    return null;
                }

                fieldName = GetTokenText();
            }
            else
            {
                // Same fused-token case as in the single-select parser: the first character is
                // skipped and the remaining token length is taken from the source text.
                fieldName = _scanner.GetSourceText()!.Substring(_scanner.GetTokenStart() + 1, GetTokenText().Length - 1);
            }

            var val = GetMultiSelectVariableField(selVar, fieldName, keyValue);
            GetNextToken(true);
            return val;
        }

        /// <summary>
        /// Parses a variable reference with an optional manual index and column, and returns its
        /// value. Returns null after reporting an error, or an unanswered value when the answer or
        /// index is missing.
        /// </summary>
        private Value? ParseVariableReference(
            Platform.Components.Variable variable, RepeatPtrStack? indexInfo,
            out bool manuallyIndexed, out string? recordFieldName, bool mergeRef = false,
            AnswerUsage usage = AnswerUsage.Tested | AnswerUsage.Referenced)
        {
            Logger.Log.ParseVariableReference(variable?.Name, variable?.CompType.ToString());
            Value? val = null;
            manuallyIndexed = false;
            recordFieldName = null;

            // The parser will call this routine in InMarkupInsertMode.  InMarkupInsertMode is a mode
            // the parser is in when we're parsing text that may or may not eventually be added to
            // the markup builder (via AddText or whatever).  So when we're here, we know we haven't
            // gotten to the text in the script that is being added, we're just trying to parse ahead
            // so we know what we'll be getting.  So - if we don't handle this properly, user variable
            // and computed variable values will be updated no matter what.  With InRepeat=true (being
            // parsed within a repeat loop), there would be no external changes, since this parser is
            // only parsing anyway - however for example if there's a state change we would see bad
            // results when the same text gets output again.  So to set the value without updating we
            // use the DummyValue and these flag checks are so we don't pick up anything invalid -
            // like an undefined component or anything like that.

            // We will also do this when eval is off, i.e. within a repeat loop in a future rotation 
            // the pRptDataStack is at a deeper level than the index stack (indices are chopped off
            // when we get to the end of a rotated repeat loop and rotate through the repeat data stack
            // recursively).
            if (InMarkupInsertMode() || EvalOff())
            {
                // The end of the name is captured before advancing, so the bracket check can tell
                // an index on the same line from a '[' that starts a later line.
                var tokenOffset = GetTokenEnd();
                GetNextToken(true); // get past variable name
                if (variable!.CompType != CompType.compVarType)
                {
                    // A '[' only counts as a manual index when it is on the same text line as the
                    // variable name. Otherwise the index comes from the enclosing repeat.
                    if (_token == Token.leftSqrBrktTkn && IsOnSameTextLine(tokenOffset, GetTokenStart()))
                    {
                        manuallyIndexed = true;
                        var isDummy = false;
                        if (!ParseManualIndex(indexInfo, ref isDummy))
                        {
                            return null;
                        }
                    }
                    else
                    {
                        GetRepeatIndices(variable, indexInfo);
                    }

                    // Now, if after the variable, we have a '.' followed by an identifier, it
                    // represents a record or table column name, so we have more parsing to do.
                    if (_token == Token.periodTkn || _token >= Token.punctBeginDotCmdTkn && _token <= Token.mergeParagraphReverseDotCmdTkn)
                    {
                        if (variable.CompType == CompType.recordVarType)
                        {
                            return ParseRecordVariableField((Platform.Components.RecordVariable)variable,
                                ((Platform.Components.RecordVariable)variable).DummyValue(), out recordFieldName);
                        }

                        if (variable.CompType == CompType.tableVarType)
                        {
                            return ParseTableVariableField((Platform.Components.TableVariable)variable,
                                ((Platform.Components.TableVariable)variable).DummyValue(), out recordFieldName);
                        }

                        if (variable.CompType == CompType.singleSelectVarType)
                        {
                            // Selection columns are resolved against an unanswered dummy key, so
                            // only the column name and its validity matter in this mode.
                            return ParseSingleSelectVariableField((Platform.Components.SingleSelectVariable)variable, Value.DummyValue(ValType.Unanswered), out recordFieldName);
                        }

                        if (variable.CompType == CompType.multiSelectVarType)
                        {
                            return ParseMultiSelectVariableField((Platform.Components.MultiSelectVariable)variable, Value.DummyValue(ValType.Unanswered), out recordFieldName);
                        }
                        SetError(Resources.RECORD_FIELD_NOT_SUPPORTED, GetTokenRange());
                        return null;
                    }
                }
                else // (fRootVariable->CompType() == CompType.compVarType)
                {
                    // There might be parameters
                    if (((ComputedVariable)variable!).HasParameters())
                    {
                        var pVar = (ComputedVariable)variable;
                        var parameters = new CParameters(pVar.GetParamsCount());
                        bool bParensProvided;
                        // Parameters are parsed here only to move the scanner past them. The
                        // result is discarded, because look-ahead mode must not run the script.
                        ParseParameters(new CompFunctionDef(pVar), parameters, out bParensProvided);
                    }
                }

                // In look-ahead or eval-off mode no answer is read or updated. A dummy of the
                // variable's type stands in, so repeated output of the same text sees no state
                // change.
                val = DummyValue(variable);
                val = MCValToTextVal(val, mergeRef);

                // After the first conversion the value may still be multiple-choice. The variable
                // name is attached so the second conversion can produce the first item's text
                // instead of the joined "a,b,c" form.
                if (val!.Type() == ValType.MultipleChoice)
                {
                    ((MultipleChoiceValue)val).SetVarName(variable.Name);
                    // some script relies on passing a merge reference to a MC variable into a scripting function, and
                    // expects the string value of the first item to be returned, rather than the string representation
                    // of the MC value (in format "a,b,c")
                    val = MCValToTextVal(val, mergeRef);
                }
            }
            else // Not InMarkupInsertMode
            {
                ParsePurposeType parsePurpose; // Tell GetValueType what to assume if it can't figure:

                if (mergeRef) // after a '^'
                {
                    // The fallback type for a merge reference depends on whether a package dialog
                    // or a document is being processed.
                    parsePurpose = (_formProc.GetClass() == FORMPROC_CLASS.FC_GRAPHIC) ? ParsePurposeType.FormFieldMerge : ParsePurposeType.TextFieldMerge;
                }
                else
                {
                    parsePurpose = ParsePurposeType.TextFieldMerge;
                }

                if (variable!.CompType == CompType.compVarType)
                {
                    var pScriptComponent = (ComputedVariable)variable;
                    // The caller's local values are saved here and restored after the script runs.
                    // Nested computed-variable calls would otherwise leave the inner parameters
                    // visible to the outer script.
                    var lvSaved = _localVals;
                    LocalValues? parmLocalValues = null;
                    var getNextToken = true; // need to get next token unless we have parameters
                    var bParensProvided = false;

                    // bump the total used for this comp.
                    var pCompTotal = GetComputationInfo(variable.Name);
                    // The computation total is reset outside a repeat and at repeat index 0. Inside a repeat,
                    // later rotations keep adding to the same total in IncrementTotal below.
                    if (pCompTotal != null && (!_pRptDataStack!.StackLevelValid() || _pRptDataStack.GetTopLevelData()!._repeatInd == 0))
                    {
                        // Reset total if not within repeat loop
                        pCompTotal.ResetTotal();
                    }

                    GetRepeatIndices(variable, indexInfo);

                    if (pScriptComponent.HasParameters() || pScriptComponent.HasLocalVars())
                    {
                        // Create a stack of local values
                        parmLocalValues = new LocalValues(pScriptComponent, false);

                        // parse the parameters
                        if (pScriptComponent.HasParameters())
                        {
                            GetNextToken(true);
                            // ParseParameters consumes the tokens through the argument list, so
                            // the usual advance past the name after evaluation must be skipped.
                            getNextToken = false;

                            if (ParseParameters(new CompFunctionDef(pScriptComponent), parmLocalValues.Params(), out bParensProvided))
                            {
                                _localVals = parmLocalValues;
                                val = Script(pScriptComponent, parsePurpose);
                            }
                            else
                            {
                                val = null;
                            }
                        }
                        else
                        {
                            _localVals = parmLocalValues;
                            val = Script(pScriptComponent, parsePurpose);
                        }

                        // Only this reference is dropped. The pushed locals stay on the stack
                        // until they are popped elsewhere.
                        parmLocalValues = null;
                        // local vars were parsed and initialized on the stack, they will be popped off later
                    }
                    else
                    {
                        // A computed variable without parameters or locals runs with no local
                        // scope. The caller's locals must not leak into it.
                        _localVals = null;
                        val = Script(pScriptComponent, parsePurpose);
                    }

                    _localVals = lvSaved;

                    if (val != null)
                    {
                        // The token is advanced only when evaluation succeeded. On failure the
                        // parser stays on the current token for error reporting.
                        if (getNextToken)
                        {
                            GetNextToken(true);
                        }

                        if (pCompTotal != null)
                        {
                            pCompTotal.IncrementTotal(val);
                        }
                    }
                }
                else // not ComputedVar
                {
                    var valType = variable.ValType;
                    var varRange = GetTokenRange();

                    // this check should be redundant as we check in ParseComponent for these (which calls this function), but just in case:
                    if (valType == ValType.Undefined)
                    {
                        SetError(Resources.UNDEFINED_VALUE_TYPE, varRange, variable.Name!);
                        return null;
                    }

                    if (valType == ValType.None)
                    {
                        SetError(Resources.WRONG_VALUE_TYPE, varRange, variable.Name!, Value.ValueName(valType));
                        return null;
                    }

                    // Image variables cannot be merged into component text, and elsewhere only in
                    // an interview form (next check).
                    if (variable.CompType == CompType.imageVarType && IsParsingComponentText())
                    {
                        SetError(Resources.CANNOT_MERGE_IMAGE_VAR, varRange, variable.Name!);
                        return null;
                    }

                    if ((variable.CompType == CompType.imageVarType)
                        && _formProc != null
                        && _formProc.GetSpecificType() != FORMPROC_SPECIFIC_TYPE.FST_DOCX)
                    {
                        SetError(Resources.CANNOT_MERGE_IMAGE_VAR, varRange, variable.Name!);
                        return null;
                    }

                    GetNextToken(true); // get past compName
                    // varRange.EndPos was taken before the advance, so it still marks the end of
                    // the variable name for the same-line check.
                    if ((_token == Token.leftSqrBrktTkn && IsOnSameTextLine(varRange.EndPos, GetTokenStart())))
                    {
                        manuallyIndexed = true;
                        var isDummy = false;
                        if (!ParseManualIndex(indexInfo, ref isDummy))
                        {
                            return null;
                        }
                        // A manual index that is itself unanswered makes the whole reference
                        // unanswered without reading any answer.
                        if (isDummy) // unanswered index
                        {
                            return new UnansweredValue();
                        }
                    }
                    else
                    {
                        GetRepeatIndices(variable, indexInfo);
                    }

                    // Same test as in the look-ahead branch: a '.' or a fused keyword token means
                    // a record, table or selection column follows.
                    if (_token == Token.periodTkn || _token >= Token.punctBeginDotCmdTkn && _token <= Token.mergeParagraphReverseDotCmdTkn)
                    {
                        if (variable.CompType == CompType.recordVarType)
                        {
                            return ParseRecordVariableField((Platform.Components.RecordVariable)variable, GetValuePtr(variable, indexInfo, usage), out recordFieldName);
                        }

                        if (variable.CompType == CompType.tableVarType)
                        {
                            return ParseTableVariableField((Platform.Components.TableVariable)variable, GetValuePtr(variable, indexInfo, usage), out recordFieldName);
                        }

                        if (variable.CompType == CompType.singleSelectVarType)
                        {
                            return ParseSingleSelectVariableField((Platform.Components.SingleSelectVariable)variable, GetValuePtr(variable, indexInfo, usage), out recordFieldName);
                        }

                        if (variable.CompType == CompType.multiSelectVarType)
                        {
                            return ParseMultiSelectVariableField((Platform.Components.MultiSelectVariable)variable, GetValuePtr(variable, indexInfo, usage), out recordFieldName);
                        }

                        SetError(Resources.RECORD_FIELD_NOT_SUPPORTED, GetTokenRange());
                        return null;
                    }

                    // Can't use a merge reference to read whole records or record lists:
                    if ((mergeRef)
                        && (valType == ValType.Record || valType == ValType.RecordList))
                        {
                            ScriptRange typeErrorRange = varRange;
                            string resourceID;
                            if (valType == ValType.Record)
                            {
                                resourceID = (variable.CompType == CompType.recordVarType)
                                    ? Resources.CANNOT_MERGE_RECORD_VARIABLE
                                    : Resources.CANNOT_MERGE_RECORD_VALUE;
                            }
                            else
                            {
                                resourceID = (variable.CompType == CompType.tableVarType)
                                    ? Resources.CANNOT_MERGE_TABLE_VARIABLE
                                    : Resources.CANNOT_MERGE_RECORD_LIST_VALUE;
                            }
                            SetError(resourceID, typeErrorRange);
                            return null;
                        }

                    // The value is fetched only while parsing continues, so after an earlier error
                    // the result stays null.
                    if (ContParsing())
                    {
                        val = MCValToTextVal(GetValueCopy(variable, indexInfo, usage), mergeRef);
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Parses one by-reference argument: a local name, an option-source column, or a component
        /// with an optional index and column. On success it appends a VariableParameter. A false
        /// return means an error was set. unansIndexParsed reports an unanswered manual index.
        /// </summary>
        private bool ParsePassByRefParam(ReferenceParamDef paramDef, CParameters parameters, out bool unansIndexParsed)
        {
            var bSucceeded = false;
            unansIndexParsed = false;
            // See if a local name has been used as a reference param
            if (_localVals != null &&
                _token == Token.identTkn && InScriptParseContext() &&
                _localVals.IsLocalName(GetTokenText(), out var isParam, out var localValuesIndex))
            {
                if (paramDef.AllowLocals())
                {
                    var compType = Platform.Components.Component.ValTypeToCompType(_localVals.GetLocalType(isParam, localValuesIndex));
                    var validVarMask = paramDef.ValidVarMask();
                    if ((validVarMask & Platform.Components.Component.CompTypeToMask(compType)) != 0)
                    {
                        var pVarParam = new VariableParameter(
                            isParam ? _localVals.Params().GetParam(localValuesIndex) : _localVals.LocalVars().GetParam(localValuesIndex));
                        parameters.AppendParam(pVarParam);
                        GetNextToken(true);
                        return true;
                    }

                    // throw wrong var type error
                    var sz = BuildSyntaxErrorMsg(Token.varTkn, null);
                    sz += GetCompExpectedText(validVarMask);
                    SetError(sz, GetTokenRange());
                    return false;

                }
                SetError(isParam ? Resources.DA_NO_PARAMS_EXPECTED : Resources.DA_NO_LOCALVARS_EXPECTED,
                    GetTokenRange());
                return false;
            }

            // see if we're dealing with a columns, which may have the same reference name as a scripting function.
            // if the parameter may specify a column, handle it, otherwise throw the appropriate error
            if (_optSrcComp != null &&
                _token == Token.identTkn && InScriptParseContext() &&
                _optSrcComp.IsLocalName(GetTokenText(), out var optionIndex))
            {
                if (paramDef.AllowLocals())
                {
                    var iType = GetLocalType(_optSrcComp, optionIndex);
                    var compType = Platform.Components.Component.ValTypeToCompType(iType);
                    var validVarMask = paramDef.ValidVarMask();
                    if (iType != ValType.Undefined &&
                        (validVarMask & Platform.Components.Component.CompTypeToMask(compType)) != 0)
                    {
                        // right now doesn't support columns
                        SetError(EvmeDex.Core.Assembler.Properties.Resources.DA_NO_COLUMN_SUPPORTED_YET, GetTokenRange());
                        // The column is reported as unsupported but the token is consumed and true
                        // is returned, so parsing of the argument list can continue.
                        GetNextToken(true);
                        return true;
                    }

                    var msg = BuildSyntaxErrorMsg(Token.varTkn, null);
                    msg += GetCompExpectedText(validVarMask);
                    SetError(msg, GetTokenRange());
                    return false;
                }
                else
                {
                    SetError(Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                    return false;
                }
            }

            // Parse a component as a variable parameter
            var component = ParseComponent(paramDef.ValidVarMask(), null);

            if (component != null)
            {
                // Type check against proc param type
                if (EvalOn())
                {
                    var compVar = (Platform.Components.Variable)component;
                    var valType = compVar.ValType;

                    if (compVar.CompType != CompType.compVarType && valType == ValType.Undefined)
                    {
                        SetError(Resources.UNDEFINED_VALUE_TYPE, GetTokenRange(), compVar.Name!);
                        return false;
                    }

                    if (compVar.CompType != CompType.compVarType && valType == ValType.None)
                    {
                        SetError(Resources.WRONG_VALUE_TYPE, GetTokenRange(), compVar.Name!, Value.ValueName(valType));
                        return false;
                    }
                }

                var componentEnd = GetTokenEnd();
                GetNextToken(true); // Gets past variable name
                RepeatPtrStack? pManualIndex = null;
                string? field = null;

                if (_token == Token.leftSqrBrktTkn && IsOnSameTextLine(componentEnd, GetTokenStart()))
                {
                    pManualIndex = new RepeatPtrStack();
                    bSucceeded = ParseManualIndex(pManualIndex, ref unansIndexParsed);
                }
                else
                {
                    bSucceeded = true;
                }

                if (bSucceeded)
                {
                    // Same column test as in ParseVariableReference. Here the column is only
                    // parsed for its name, against dummy values, because the parameter stores a
                    // reference, not a value.
                    if (_token == Token.periodTkn || _token >= Token.punctBeginDotCmdTkn && _token <= Token.mergeParagraphReverseDotCmdTkn)
                    {
                        if (paramDef.AllowRecordFields() && component.CompType == CompType.recordVarType)
                        {
                            if (ParseRecordVariableField((Platform.Components.RecordVariable)component, ((Platform.Components.RecordVariable)component).DummyValue(), out field) ==
                                null)
                            {
                                return false;
                            }
                        }
                        else if (paramDef.AllowRecordFields() && component.CompType == CompType.tableVarType)
                        {
                            if (ParseTableVariableField((Platform.Components.TableVariable)component, ((Platform.Components.TableVariable)component).DummyValue(), out field) ==
                                null)
                            {
                                return false;
                            }
                        }
                        else if (paramDef.AllowRecordFields() && component.CompType == CompType.singleSelectVarType)
                        {
                            if (ParseSingleSelectVariableField((Platform.Components.SingleSelectVariable)component, Value.DummyValue(ValType.Unanswered), out field) == null)
                            {
                                return false;
                            }
                        }
                        else if (paramDef.AllowRecordFields() && component.CompType == CompType.multiSelectVarType)
                        {
                            if (ParseMultiSelectVariableField((Platform.Components.MultiSelectVariable)component, Value.DummyValue(ValType.Unanswered), out field) == null)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            SetError(component.CompType == CompType.recordVarType
                                    ? Resources.RECORD_FIELD_NOT_SUPPORTED
                                    : Resources.COLUMN_NOT_SUPPORTED, GetTokenRange());
                            return false;
                        }
                    }
                }

                if (bSucceeded)
                {
                    var pVarParam = new VariableParameter((Platform.Components.Variable)component, pManualIndex, field);
                    parameters.AppendParam(pVarParam);
                }
                else
                {
                    pManualIndex = null;
                }
            }

            return bSucceeded;
        }

        private void SetAskMode(AskMode askMode)
        {
            _askMode = askMode;
        }

        private AskMode GetAskMode()
        {
            return _askMode;
        }
    }
}
