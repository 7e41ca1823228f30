/*
 * Parses and carries out template directives for inserts, repeat regions, assignments, increments
 * and decrements, paragraph numbers, unanswered placeholders and hidden field data, all on one
 * shared parser state. The Parse methods read the current _token and advance the stream. When
 * EvalOn() holds, they produce results such as an InsertType and insert object (passed back
 * through ref parameters), a repeat component, or an lvalue description. Companion methods then
 * consume those results: ProcessInsert hands an insert to the matching writer, and AssignVarLValue
 * or AssignParaNumLValue commits a value to the target that ParseVarLValue or ParseParaNumLValue
 * described. Names are resolved in the same order throughout: script locals in _localVals first,
 * then column names in _optSrcComp, then ordinary components. The repeat helpers all read the top
 * entry of _pRptDataStack, so they must run while that level is still pushed.
 */
using EvmeDex.Platform.Utility;
namespace EvmeDex.Core.Assembler.Parsers;

using System;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using Platform.Answers;
using Platform.Components;
using Platform.Components.DialogElements;
using Platform.Language;
using Platform.Parser;
using EvmeDex.Platform.Parser.Properties;

/// <summary>
/// This class contains functionality common to script parsers (in particular, AssemblyParser and ConditionParser)
/// </summary>
internal abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
{
    #region Private Methods

    #region Variable Insert Related

    /// <summary>
    /// Handles the older «name» insert form, where fileText is the whole token including its
    /// delimiters. Only a text-typed value produces a result, as a deprecatedTextVariable insert
    /// carrying the raw text. Any other outcome leaves insertType and insertObject as the caller
    /// passed them.
    /// </summary>
    private void ParseDeprecatedVariableInsert(string fileText, ref InsertType insertType, ref string insertObject)
    {
        var varName = fileText;
        // These two Substring calls drop the first and last characters, so "«Client»" becomes
        // "Client".
        varName = varName.Substring(1, varName.Length - 1); //remove opening «
        varName = varName.Substring(0, varName.Length - 1); //remove closing »

        // Script locals and parameters are checked only in a script parse context. The isParam and
        // index out values locate the slot for the later GetLocalType and GetValParam calls.
        if (_localVals != null && InScriptParseContext() && _localVals.IsLocalName(varName, out var isParam, out var index))
        {
            // A local that is not text is reported as a syntax error naming the local. No insert
            // is produced for it.
            if (_localVals.GetLocalType(isParam, index) != ValType.Text)
            {
                var errMsg = BuildSyntaxErrorMsg(Token.errTkn, varName);
                errMsg += GetCompExpectedText(CompMask.M_ALL_VARIABLES);
                SetError(errMsg, GetTokenRange());
            }
            else if (EvalOn())
            {
                // The value is read only while evaluating. A null or non-text value leaves the
                // insert unset without reporting an error.
                var val = _localVals.GetValParam(isParam, index).Val();
                if ((val != null) && (val.Type() == ValType.Text))
                {
                    insertType = InsertType.deprecatedTextVariable;
                    insertObject = ((TextValue)val).GetText();
                }
            }
            GetNextToken();
        }
        else if (_optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName(varName, out index))
        {
            // Column names from _optSrcComp are type-checked like locals. A text column still
            // cannot be inserted and reports DA_NO_COLUMN_SUPPORTED_YET when evaluating.
            if (GetLocalType(_optSrcComp, index) != ValType.Text)
            {
                var errMsg = BuildSyntaxErrorMsg(Token.errTkn, varName);
                errMsg += GetCompExpectedText(CompMask.M_ALL_VARIABLES);
                SetError(errMsg, GetTokenRange());
            }
            else if (EvalOn())
            {
                SetError(EvmeDex.Core.Assembler.Properties.Resources.DA_NO_COLUMN_SUPPORTED_YET, GetTokenRange());
            }
            GetNextToken();
        }
        else
        {
            // If the name is neither a local nor a column, it is looked up as a component. An
            // unknown name yields null and quietly produces no insert.
            var variable = (Variable)GetComponent(varName, CompMask.M_ALL_VARIABLES);
            if (variable != null)
            {
                if (EvalOn())
                {
                    var val = GetValuePtr(variable,null,AnswerUsage.Tested | AnswerUsage.Referenced);
                    if ((val != null) && (val.Type() == ValType.Text))
                    {
                        insertType = InsertType.deprecatedTextVariable;
                        insertObject = ((TextValue)val).GetText();
                    }
                }
            }
            // Every branch consumes exactly one token, so the parser moves past the insert
            // whatever the outcome.
            GetNextToken();
        }
    }

    /// <summary>
    /// Handles the current insert form, where the variable name comes from the token stream rather
    /// than from fileText. Text and multiple-choice values are accepted. An answered value becomes
    /// a genericFile insert whose text is resolved as a file path. An unanswered value becomes a
    /// textLiteral placeholder.
    /// </summary>
    private void ParseVariableInsert(string fileText, ref InsertType insertType, ref string insertObject)
    {
        Value val = null;
        Variable variable = null;
        var lvName = string.Empty;
        // ParseVariableReference sets this value. When it is non-null, the unanswered branch below
        // discards the variable, so the placeholder is formatted with lvName, which is still empty
        // on that path.
        string lvolPrefix = null;

        /*
        * If the current token is a name, check to see if it is the name of a
        * local variable
        */
        bool isLocal;
        int index;
        if(_localVals != null && _token == Token.identTkn && InScriptParseContext() && _localVals.IsLocalName(GetTokenText(), out isLocal, out index))
        {
            switch(_localVals.GetLocalType(isLocal, index))
            {
                case ValType.Text:
                case ValType.MultipleChoice:
                    if(EvalOn())
                    {
                        lvName = _localVals.GetLocalName(isLocal, index);
                        val = _localVals.GetValParam(isLocal, index).Val().ValueCopy();
                    }
                    break;

                default:
                    var errMsg = BuildSyntaxErrorMsg(Token.errTkn, null);
                    errMsg += GetCompExpectedText(CompMask.M_ALL_VARIABLES | CompMask.M_EXPRESSION);
                    SetError(errMsg, GetTokenRange());
                    break;
            }
            // The local's name is a single token, consumed here whether or not its type was
            // accepted.
            GetNextToken();
        }
        else if(_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
        {
            switch(GetLocalType(_optSrcComp, index))
            {
                case ValType.Text:
                case ValType.MultipleChoice:
                    if(EvalOn())
                    {
                        lvName = _optSrcComp.GetLocalName(index);
                        // Text or multiple-choice columns are still rejected when evaluating, and
                        // val stays null, so no insert results.
                        SetError(EvmeDex.Core.Assembler.Properties.Resources.DA_NO_COLUMN_SUPPORTED_YET, GetTokenRange());
                    }
                    break;

                default:
                    var errMsg = BuildSyntaxErrorMsg(Token.errTkn, null);
                    errMsg += GetCompExpectedText(CompMask.M_ALL_VARIABLES | CompMask.M_EXPRESSION);
                    SetError(errMsg, GetTokenRange());
                    break;
            }
            GetNextToken();
        }
        else
        {
            // Computed variables are allowed by the mask but are accepted below only when their
            // type is Text.
            variable = ParseVariableName(CompMask.M_ALL_VARIABLES | CompMask.M_COMPUTED_VAR);
            if(variable != null)
            {
                if(variable.CompType == CompType.compVarType && variable.ValType != ValType.Text)
                {
                    SetError(Platform.Parser.Properties.Resources.INS_NON_TEXT_COMPUTED_VARIABLE, GetTokenRange());
                }
                else
                {
                    // A fresh stack receives any repeat indices for this one reference. It is not
                    // kept after the call.
                    var indexInfo = new RepeatPtrStack();
                    val = ParseVariableReference(variable,indexInfo,out _,out lvolPrefix,false, AnswerUsage.Tested | AnswerUsage.Referenced);
                }
            }
        }

        // val is null when nothing resolved, when an error was reported, or when a local was read
        // with evaluation off. In each of those cases the insert stays unset.
        if(val != null)
        {
            if(EvalOn())
            {
                // Choice of placeholder text: a local uses its own name as the format. A variable
                // with DefUnansText inserts that text verbatim. Otherwise the variable's name is
                // the format, so an unanswered "ClientName" becomes FormatValue(unanswered,
                // ["ClientName"]).
                if(val.Type() == ValType.Unanswered)
                {
                    if((lvolPrefix != null))
                    {
                        variable = null;
                    }
                    insertType = InsertType.textLiteral;
                    if(variable == null)
                    {
                        // A one-entry HDStringTable serves as the format list for FormatValue,
                        // with the name placed at index 0.
                        var fmt = new HDStringTable(1);
                        fmt[0] = lvName;
                        insertObject = FormatValue(val,fmt,null,null);
                    }
                    else if(!string.IsNullOrEmpty(variable.DefUnansText))
                    {
                        insertObject = variable.DefUnansText;
                    }
                    else
                    {
                        var fmt = new HDStringTable(1);
                        fmt[0] = variable.Name;
                        insertObject = FormatValue(val,fmt,null,null);
                    }
                    val = null;
                }
                else
                {
                    TextValue txtVal = null;
                    // A multiple-choice answer is converted to text first, so the selected text
                    // also becomes a file path.
                    if(val.Type() == ValType.MultipleChoice)
                    {
                        txtVal = Value.MultipleChoiceToText((MultipleChoiceValue)val);
                        val = null;
                    }
                    else
                    {
                        txtVal = (TextValue)val;
                    }
                    if(txtVal != null)
                    {
                        insertType = InsertType.genericFile;
                        // The answer text is treated as a file path, not inserted as content. What
                        // goes into the document is whatever file ResolveGenericFileInsertPath
                        // points to.
                        insertObject = ResolveGenericFileInsertPath(txtVal.GetText());
                        txtVal = null;
                    }
                }
            }
            else
            {
                val = null;
            }
        }
    }

    /// <summary>
    /// fileText is already the path, so it is resolved only while evaluating. The token is consumed
    /// in every case, so skipped regions still advance the parser.
    /// </summary>
    private void ParseGenericFileInsert(string fileText, ref InsertType insertType, ref string insertObject)
    {
        if(EvalOn())
        {
            insertType = InsertType.genericFile;
            insertObject = ResolveGenericFileInsertPath(fileText);
        }
        GetNextToken();
    }

    /// <summary>
    /// Sends a parsed insert to its writer. No other InsertType value has a case here, so anything
    /// else inserts nothing, and insertOptions is passed on only for generic files.
    /// </summary>
    private void ProcessInsert(
        InsertType insertType,
        string insertObject,
        INSERT_FILE_OPTIONS insertOptions)
    {
        switch(insertType)
        {
            case InsertType.textLiteral:
                InsertTextLiteral(insertObject);
                break;

            case InsertType.deprecatedTextVariable:
                InsertDeprecatedVariable(insertObject);
                break;


            case InsertType.genericFile:
                InsertGenericFile(insertObject,insertOptions);
                break;
        }

    }

    /// <summary>
    /// Inserts the raw text of a deprecated variable with pre-parse mode switched on, then switches
    /// it off again afterwards. When the text is non-empty, the write position is set back to
    /// _marker after inserting it.
    /// </summary>
    private void InsertDeprecatedVariable(string insertObject)
    {
        ((ITextFormProc)_formProc).SetPreParseMode(true);
        if(!string.IsNullOrEmpty(insertObject))
        {
            var goodValue = insertObject;
            // Each pair of adjacent markup characters is collapsed by removing the second one.
            // "A««B«C" becomes "A«B«C". A run of three leaves two, because the search resumes
            // after the kept character.
            var index = goodValue.IndexOf('«');
            if(index != -1)
            {
                const char markupChar = '«';
                do
                {
                    // The length check keeps a trailing « from reading past the end of the string.
                    if(index < goodValue.Length-1 &&
                        goodValue[index + 1] == markupChar)
                    {
                        goodValue = goodValue.Remove(index + 1, 1);
                    }
                    index = goodValue.IndexOf(markupChar, index+1);
                } while(index != -1);
            }
            InsertFormText(_formProc, goodValue);
            ((ITextFormProc)_formProc).SetPos(_marker);
        }
        ((ITextFormProc)_formProc).SetPreParseMode(false);
    }


    /// <summary>
    /// Writes a literal only for RTF targets, or for text targets in template assembly or preview
    /// mode. Because &amp;&amp; binds tighter than ||, the mode test applies only to text targets.
    /// In every other case the literal is dropped.
    /// </summary>
    private void InsertTextLiteral(string insertObject)
    {
        //
        // when the target document is an rtf doc, the inserted value is already
        // in rtf format and should not need additional munging. When the
        // destination format is text, inserted strings are prepared by avoiding
        // cr/lf display characters and by inserting a blank if a null value was inserted

        if(_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_RTF ||
            _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT &&
            (GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY || GetFormProcMode() == FormProcMode.Preview))
        {
            InsertFormText(insertObject, false);
            if ( InHiddenFieldInsertMode() ) {
              // In hidden-field insert mode, the literal is followed by an "END INSERT" hidden
              // field, which marks where the inserted text ends.
              InsertHiddenFormField("END INSERT");
            }
        }
    }

    #endregion

    #region Repeat Related

    /// <summary>
    /// Parses the variable list that drives a repeat and checks it against the repeat context. The
    /// flags record, before ParseComponent consumes the token, whether the name was actually a
    /// script local, parameter or column.
    /// </summary>
    private Component ParseRepeatComponent()
    {
        var localVarUsed = false;
        var paramUsed = false;
        var listVarUsed = false;
        int index;

        bool isLocal;
        if (_localVals != null && _token == Token.identTkn && InScriptParseContext() && _localVals.IsLocalName(GetTokenText(),out isLocal,out index))
        {
            if(isLocal)
            {
                // The boolean out value here is the same one other calls in this class name
                // isParam, so true means a parameter and sets paramUsed.
                paramUsed = true;
            }
            else
            {
                localVarUsed = true;
            }
        }
        else if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
        {
            listVarUsed = true;
        }

        //
        // Parse the loop variable
        var repeatComp = ParseComponent(CompMask.M_VARIABLE_LIST, null);

        if(repeatComp != null && EvalOn())
        {
            // A list that is already on the repeat stack cannot be repeated inside itself.
            // Returning null stops the caller from pushing the list a second time.
            if(RepeatStackContains(repeatComp))
            {
                SetError(Platform.Parser.Properties.Resources.DA_NO_NESTED_REPEAT_WITHIN_ITSELF,GetTokenRange(),repeatComp.Name);
                return null;
            }

            // These three errors are reported, but the component is still returned.
            if (paramUsed)
            {
                SetError(Platform.Parser.Properties.Resources.DA_NO_PARAMS_EXPECTED, GetTokenRange());
            }
            else if (localVarUsed )
            {
                SetError(Platform.Parser.Properties.Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
            }
            else if (listVarUsed)
            {
                SetError(Platform.Parser.Properties.Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
            }

            /*
            *  See if any context variable lists are nesting-dialog lists.  If so,
            *  verify that the repeat loop variable matches one of those lists.
            */
            if(_pRptDataStack.StackLevelValid() &&  !HasAsNestedRepeatDlg(_pRptDataStack.GetTopLevelData()._repeatVarList,repeatComp))
            {
                // Under an active repeat level, the new list must be a nesting-dialog list of the
                // enclosing level's _repeatVarList. If it is not, the repeat is rejected with
                // null.
                SetError(Platform.Parser.Properties.Resources.DA_VARLIST_NO_MATCH_REP,GetTokenRange(), repeatComp.Name,_pRptDataStack.GetTopLevelData()._repeatVarList.Name);
                return null;
            }

        }

        return repeatComp;
    }

    /// <summary>
    /// Ends a repeat level using its saved data, so that data has to be read before
    /// PopUnscriptedRepeat removes it. The evaluation state saved at the start of the repeat is
    /// restored first, and the end-repeat markup is emitted before the pop.
    /// </summary>
    private void PopRepeatLevel()
    {
        var data = _pRptDataStack.GetTopLevelData();
        SetEval(data._savedEval);
        // For unscripted text output, contiguous delete mode is set to the opposite of the
        // restored evaluation state. The only exception is a table repeat while in hidden-field
        // insert mode, where the mode is left as it is.
        if(_scriptComp == null && _formProc != null && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
        {
            var formproc = (ITextFormProc)_formProc;
            if(!InHiddenFieldInsertMode() || !data._repeatInTable)
                (_formProc as ITextFormProc).SetContiguousDeleteMode(!data._savedEval);
        }

        if (InMarkupInsertMode()) {
          InsertBlockMarkup(Token.endRepeatTkn);
        }

        PopUnscriptedRepeat();
    }

    /// <summary>
    /// Inserts the appropriate text that begins the repeat region. When the REPEAT
    /// directive is used with no parameters (no punctuation part, etc.) the line that
    /// contains the directive is automatically deleted.
    /// </summary>
    private void InsertPreRepeatText()
    {
        // In markup insert mode no pre-text is written. Otherwise it is written only under the
        // same RTF, assembly or preview condition used when generating.
        if (!InMarkupInsertMode()) {
          // Make this behave as it would while generating.
          if(_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_RTF || GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY || GetFormProcMode() == FormProcMode.Preview)
          {
            // The pre-part belongs to the innermost repeat, which is the top of _pRptDataStack.
            var preText = _pRptDataStack.GetTopLevelData()._repeatPart.PrePart;
            if(!string.IsNullOrEmpty(preText))
            {
              InsertFormText(preText, false);
            }
          }
        }
    }

    /// <summary>
    /// Inserts the body of the repeated iteration
    /// </summary>
    private void InsertRepeatBody()
    {
        // The write position is reset to _marker for every format except DOCX before the body is
        // copied.
        var fp = (ITextFormProc)_formProc;
        if(fp.GetSpecificType() != FORMPROC_SPECIFIC_TYPE.FST_DOCX)
        {
            fp.SetPos(_marker);
        }
        if(fp.InTable())
        {
            var pData = _pRptDataStack.GetTopLevelData();
            // _repeatInTable is read later by PopRepeatLevel when it decides whether to change
            // contiguous delete mode.
            pData._repeatInTable = true;
            // If the matching end-repeat lies in the same table cell, only the cell text is
            // repeated. Otherwise the whole table row is repeated.
            if(FindMatchingEndRepeatInTableCell())
            {
                pData._repeatInTableCell = true;
                InsertRepeatedBodyText();
            }
            else
            {
                InsertRepeatedTableRow();
            }
        }
        else if(FindMatchingEndRepeatInText())
        {
            InsertRepeatedBodyText();
        }
    }

    /// <summary>
    /// Inserts the punctuation that separates repeated items  
    /// </summary>
    private void InsertInterRepeatText()
    {
        if(_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_RTF || GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY || GetFormProcMode() == FormProcMode.Preview)
        {
            // The separator text comes from GetInterRepeatPunctuation and is inserted with the
            // flag set to true, whereas the pre-text uses false.
            var interText = GetInterRepeatPunctuation();
            if(!string.IsNullOrEmpty(interText))
            {
                InsertFormText(interText, true);
            }
        }
    }

    private void InsertPostRepeatText()
    {
        if (!InMarkupInsertMode()) {
          // Make this behave as it would while generating.
          if (_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_RTF || GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY || GetFormProcMode() == FormProcMode.Preview) {
            var data = _pRptDataStack.GetTopLevelData();
            // The post text is the part for the last position of _repeatCnt items. With three
            // items, this call is GetPart(2, 3).
            var postText = data._repeatPart.GetPart(data._repeatCnt - 1, data._repeatCnt);
            if(!string.IsNullOrEmpty(postText))
            {
              InsertFormText(postText, true);
            }
          }
        }
    }
    #endregion

    #region Variable Assignment
    /// <summary>
    /// Always reports a Number target and consumes exactly one token. For example, paraNum1Tkn
    /// gives level 0 and the token after it gives level 1.
    /// </summary>
    private ValType ParseParaNumLValue(out int paraNumLevel)
    {
        // The paragraph-number level is the token's offset from Token.paraNum1Tkn, so the level
        // tokens must stay contiguous and in order after it in the Token enum. Reordering them
        // would silently change which level gets assigned.
        paraNumLevel = (int)_token - (int)Token.paraNum1Tkn;
        GetNextToken();

        return ValType.Number;
    }

    private void AssignParaNumLValue(int paraNumLevel, Value val)
    {
        if(val.Type() == ValType.Number)
        {
            // The stored counter is one less than the assigned number, truncated to an int,
            // because InsertFormattedParaNumText increments before printing. Assigning 3 stores 2,
            // so the next paragraph number printed is 3. Values that are not numbers are ignored.
            _paraNum[paraNumLevel] = (int)((NumberValue)val).GetNumber().GetDouble() - 1;
        }
        val = null;
    }

    /// <summary>
    /// Parses an assignment target and returns its value type for the caller's type check. The out
    /// values and the filled indexInfo are meant to be passed unchanged to AssignVarLValue.
    /// Undefined is returned when no variable could be parsed or its manual index failed.
    /// </summary>
    private ValType ParseVarLValue(
        bool defaulted,
        out Variable variable,
        out bool isLocal,
        out bool isParam,
        out int index,
        RepeatPtrStack indexInfo,
        ref bool unansIndexParsed)
    {
        if(_localVals != null && _token == Token.identTkn && InScriptParseContext() && _localVals.IsLocalName(GetTokenText(),out isParam,out index))
        {
            // For a local, variable is the owner from _localVals.Var(). The slot is identified by
            // isParam and index, and manual indexing is never parsed for locals.
            variable = _localVals.Var();
            isLocal = true;
            GetNextToken();
            return _localVals.GetLocalType(isParam,index);
        }

        if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
        {
            // A column target reports an error and has no variable, but the column's type is still
            // returned for the caller's type check.
            SetError(EvmeDex.Core.Assembler.Properties.Resources.DA_NO_COLUMN_SUPPORTED_YET, GetTokenRange());
            variable = null;
            isLocal = true;
            isParam = false;
            GetNextToken();
            return GetLocalType(_optSrcComp, index);
        }

        isLocal = false;
        isParam = false;
        index = 0;

        // Because the result is cast with as, a component that is not a Variable makes the method
        // return Undefined.
        variable = ParseComponent(CompMask.M_ALL_VARIABLES | CompMask.M_COMPUTED_VAR | CompMask.M_VARIABLE_LIST | CompMask.M_RECORD_VAR,null) as Variable;
        if(variable == null)
        {
            return ValType.Undefined;
        }

        var valType = variable.ValType;

        // Computed variables are exempt from the Undefined and None type errors.
        if(EvalOn() && variable.CompType != CompType.compVarType && valType == ValType.Undefined)
        {
            SetError(Platform.Parser.Properties.Resources.UNDEFINED_LVALUE_TYPE, GetTokenRange());
        }
        else if(EvalOn() && variable.CompType != CompType.compVarType && valType == ValType.None)
        {
            SetError(Platform.Parser.Properties.Resources.WRONG_LVALUE_TYPE, GetTokenRange(), Value.ValueName(valType));
        }

        // The end of the name token is captured before advancing, so that a following [ counts as
        // an index only when it sits on the same text line.
        var tokenEnd = GetTokenEnd();

        GetNextToken();

        if(_token == Token.leftSqrBrktTkn && variable.CompType != CompType.staticTextType && IsOnSameTextLine(tokenEnd, GetTokenStart()))
        {
            // A failed manual index returns Undefined. When there is no bracket and evaluation is
            // on, indexInfo is filled from the enclosing repeat levels instead.
            if(!ParseManualIndex(indexInfo,ref unansIndexParsed))
            {
                return ValType.Undefined;
            }
        }
        else if(EvalOn())
        {
            GetRepeatIndices(variable,indexInfo);
        }

        // A period, or any token in the enum range from punctBeginDotCmdTkn to
        // mergeParagraphReverseDotCmdTkn, counts as field or column access. That access is
        // rejected for record, table and select variables. The range test depends on those tokens
        // being declared contiguously.
        if(_token == Token.periodTkn || 
            (Token.punctBeginDotCmdTkn <= _token && _token <= Token.mergeParagraphReverseDotCmdTkn))
        {
            if(variable.CompType == CompType.recordVarType ||
               variable.CompType == CompType.tableVarType ||
               variable.CompType == CompType.singleSelectVarType || 
               variable.CompType == CompType.multiSelectVarType)
            {
                SetError((variable.CompType == CompType.recordVarType)? Platform.Parser.Properties.Resources.RECORD_FIELD_NOT_SUPPORTED : Platform.Parser.Properties.Resources.COLUMN_NOT_SUPPORTED, GetTokenRange());
            }
        }

        return valType;
    }

    /// <summary>
    /// Shorthand overload for a target that is neither defaulted nor local.
    /// </summary>
    private void AssignVarLValue(Variable variable,RepeatPtrStack indexInfo, bool unansIndexParsed, Value val)
    {
        AssignVarLValue(false,variable,false,false,0,indexInfo,unansIndexParsed,val);
    }
    /// <summary>
    /// Commits val to one of three target kinds, checked in this order: a local slot, a static-text
    /// prompt, or a regular variable answer. No value is written when unansIndexParsed is set or
    /// when a static-text value is not text.
    /// </summary>
    private void AssignVarLValue(bool defaulted,Variable variable,bool isLocal,bool isParam,int index, RepeatPtrStack indexInfo, bool unansIndexParsed,Value val)
    {
        if(isLocal)
        {
            var tempVal = _localVals.GetValParam(isParam,index).Val();
            // A defaulted assignment to a local writes only when the slot is still unanswered.
            if(!defaulted || tempVal.Type() == ValType.Unanswered)
            {
                _localVals.SetValParam(isParam,index,val);
            }
            else
            {
                val = null;
            }
        }
        else if(variable.CompType == CompType.staticTextType)
        {
            if(val.Type() == ValType.Text)
            {
                // Static text is changed on a shadow copy. A deep copy is created and registered
                // on first use, and a failed copy or registration is reported as OUT_OF_MEMORY.
                var dlgElem = (DialogElement)GetShadowComponent(variable.Name,CompMask.M_STATIC_TEXT_VAR);
                if(dlgElem == null)
                {
                    dlgElem = (DialogElement)variable.DeepCopy(false);
                    if((dlgElem == null) || !AddShadowComponent(dlgElem,variable.CompLib))
                    {
                        SetError(Platform.Parser.Properties.Resources.OUT_OF_MEMORY,GetTokenRange());
                        dlgElem = null;
                    }
                }
                if(dlgElem != null)
                {
                    dlgElem.SetPrompt(((TextValue)val).GetText());
                }
            }
        }
        else if(!unansIndexParsed)
        {
            // Compound variables first pass the value through their type-specific validator, which
            // returns the value that is then compared and stored.
            if(variable.CompType == CompType.recordVarType)
            {
                val = ValidateRecordValue((RecordVariable)variable,val);
            }
            else if(variable.CompType == CompType.tableVarType)
            {
                val = ValidateRecordListValue((TableVariable)variable,val);
            }
            else if(variable.CompType == CompType.singleSelectVarType)
            {
                val = ValidateKey((SingleSelectVariable)variable,val);
            }
            else if(variable.CompType == CompType.multiSelectVarType)
            {
                val = ValidateKeys((MultiSelectVariable)variable,val);
            }

            /*
                * Commit new value if:
                * 1. Assignment doesn't use DEFAULT or keyword OLDVALUE or
                * 2. Assignment uses DEFAULT and over-ride condition isn't met.
                * (Over-ride condition is: Old value is not unanswered (before assignment).
                */
            if(!defaulted || GetValuePtr(variable,indexInfo,AnswerUsage.NotTested).Type() == ValType.Unanswered)
            {
                // IsModified is captured before SetValue, so that a defaulted assignment to an
                // answer that was not modified can clear the dirty flag again. This lets a default
                // avoid marking the answer as changed.
                var oldModified = GetAnswer(variable, null, AnswerUsage.NotTested).IsModified;
                var tempVal = GetValuePtr(variable,indexInfo, AnswerUsage.NotTested);
                /*
                    * Assume they're equal. Make NOT equal if old value's or
                    * new value's type unanswered.
                    */
                if(val.Type() != ValType.Unanswered || tempVal.Type() != ValType.Unanswered)
                {
                    Value eq = null;
                    /*
                        * Special case: Always take new LHS value of text variables.
                        * This ensures that closing and reopening a document causes callback
                        * interview to reappear.
                        */
                    if(val.Type() == ValType.Text && tempVal.Type() == ValType.Text)
                    {
                        // Text is compared ordinally and case-sensitively, so changing "abc" to
                        // "ABC" counts as different and is written.
                        eq = new TrueFalseValue((string.Compare(((TextValue)val).GetText(),((TextValue)tempVal).GetText(),StringComparison.Ordinal) == 0));
                    }
                    else
                    {
                        eq = tempVal.Equal(val);
                    }

                    if(eq != null)
                    {
                        // A null equality result skips the write. A result that is not TrueFalse,
                        // or one that is false, counts as different, and the new value is stored.
                        if(eq.Type() != ValType.TrueFalse || !((TrueFalseValue)eq).GetBool())
                        {
                            SetValue(variable,indexInfo,val);
                            val = null;
                            if(defaulted && !oldModified)
                            {
                                GetAnswer(variable, null, AnswerUsage.NotTested).ClearDirty();
                            }
                        }
                    }

                    eq = null;
                }
            }
        }
        val = null;
    }

    /// <summary>
    /// Applies ++ or -- to a number variable or local. theToken is saved before the operand is
    /// read, because it decides between adding and subtracting 1. Nothing is assigned when the
    /// current value is not a Number, including when it is unanswered.
    /// </summary>
    private void ParseIncrementDecrement()
    {
        var theToken = _token;
        bool isLocal, isParam;
        int index;
        Variable variable;

        GetNextToken();
        if(_localVals != null && _token == Token.identTkn && InScriptParseContext() && _localVals.IsLocalName(GetTokenText(),out isParam,out index))
        {
            isLocal = true;
            variable = _localVals.Var();
            if(_localVals.GetLocalType(isParam,index) != ValType.Number)
            {
                var errMsg = BuildSyntaxErrorMsg(Token.errTkn,null);
                errMsg += GetCompExpectedText(CompMask.M_NUMBER_VAR);
                SetError(errMsg,GetTokenRange());
                variable = null;
            }
        }
        else if(_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
        {
            isLocal = true;
            isParam = false;
            SetError(Platform.Parser.Properties.Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
            variable = null;
        }
        else
        {
            isLocal = false;
            isParam = false;
            index = 0;
            variable = (Variable)ParseComponent(CompMask.M_NUMBER_VAR, null);
        }

        if(variable != null)
        {
            var tokenEnd = GetTokenEnd();

            GetNextToken();

            var indexInfo = new RepeatPtrStack();

            var unansIndexParsed = false;
            // A manual [index] is allowed only for non-local variables written on the same line. A
            // failed index parse aborts the operation without assigning.
            if(_token == Token.leftSqrBrktTkn && !isLocal && IsOnSameTextLine(tokenEnd, GetTokenStart()))
            {
                if(!ParseManualIndex(indexInfo,ref unansIndexParsed))
                {
                    return;
                }
            }
            else if(EvalOn())
            {
                GetRepeatIndices(variable,indexInfo);
            }

            if(EvalOn() && !unansIndexParsed)
            {
                Value val;
                if(isLocal)
                {
                    val = _localVals.GetValParam(isParam,index).Val();
                }
                else
                {
                    val = GetValuePtr(variable,indexInfo,AnswerUsage.NotTested);
                }
                if(val != null && val.Type() == ValType.Number)
                {
                    if(theToken == Token.incrementTkn)
                    {
                        val = val.Plus(new NumberValue(1));
                    }
                    else
                    {
                        val = val.Minus(new NumberValue(1));
                    }
                    if(val != null)
                    {
                        // The result goes through the non-defaulted assignment path. For example,
                        // decrementing 4 stores 3, provided the equality check sees the values as
                        // different.
                        AssignVarLValue(false, variable,isLocal,isParam,index,indexInfo,unansIndexParsed,val);
                    }
                }
            }
        }
    }

    #endregion

    #region Paranum Support

    /// <summary>
    /// Inserts the paranum value - if we're generating a document.
    /// </summary>
    /// <param name="paraNumLevel">17-perlevel numbering</param>
    private void InsertFormattedParaNumText(int paraNumLevel)
    {
        Platform.Logging.Logger.Log.InsertFormattedParaNumText(paraNumLevel.ToString());

        //
        // parse format;
        // required for side effects of ParseFormat function,
        // which clears markup insertion if generating a document
        var format = new HDStringTable(1);
        bool hasFormat;
        // If the format cannot be parsed, the method returns before any counter changes.
        if(!ParseFormat(ValType.Number,format,out hasFormat))
        {
            return;
        }

        // In markup insert mode only generic markup is written, and the paragraph counters are
        // left unchanged.
        if (InMarkupInsertMode()) {
          InsertGenericMarkup();
          return;
        }

        // Deeper levels are reset before this level is advanced. With counters [2, 5] at level 0,
        // level 1 is cleared and level 0 becomes 3.
        ClearParaNums(paraNumLevel + 1);
        _paraNum[paraNumLevel]++;

        /*
         * If we're formatting, check/use the level-specific format string
         */
        {
            /*
             * This parsing was done for the side effect of parsing the <FORMAT> directive
             * and turning off the Unparsed Text Mode if needed. It was not done to check
             * for syntax before we know whether or not the Paranum value will be inserted.
             */
            if(!string.IsNullOrEmpty(format[0]))
            {
                // An explicit format is remembered for its level, and later calls that give no
                // format reuse it.
                _paraNumFmt[paraNumLevel] = format[0];
            }
            else if(!string.IsNullOrEmpty(_paraNumFmt[paraNumLevel]))
            {
                format[0] = _paraNumFmt[paraNumLevel];
            }
        }


        //  Determine what to insert
        if (_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_RTF || GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY || GetFormProcMode() == FormProcMode.Preview)
        {
            var str = string.Empty;
            // "9.9" joins the counters of all levels from 0 to this one with dots, so counters [1,
            // 2] at level 1 give "1.2". "9.9.a" writes the outer levels the same way and then
            // formats only the last level with the format string "abc".
            var insertAlpha = format[0] == "9.9.a";

            if(format[0] == "9.9" || insertAlpha)
            {
                for(var i = 0; i <= paraNumLevel; i++)
                {
                    if(i > 0)
                    {
                        str += ".";
                    }

                    if(i < paraNumLevel || !insertAlpha)
                    {
                        str += _paraNum[i].ToString();
                    }
                    else
                    {
                        format[0] = "abc";
                        break;
                    }
                }
                if(!insertAlpha)
                {
                    InsertFormText(str, false);
                    return;
                }
            }
            // For any other format, only the current level's counter is formatted. In the "9.9.a"
            // case, that formatted text is added after the dotted prefix.
            var tempVal = new NumberValue(_paraNum[paraNumLevel]);
            str += FormatValue(tempVal,format,null,null);
            InsertFormText(str, false);
        }
    }

    #endregion

    #region Unanswered Text Support
    private void InsertFormattedUnansText(string fieldText)
    {
        Platform.Logging.Logger.Log.InsertFormattedUnansText(fieldText);

        /*
         * When the target document is an rtf doc, the inserted value is already
         * in rtf format and should not need additional munging. When the
         * destination format is text, inserted strings are prepared by avoiding
         * cr/lf display characters and by inserting a blank if a null value was inserted
         */
        if(_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_RTF || GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY || GetFormProcMode() == FormProcMode.Preview)
        {
            // fieldText becomes the format for an UnansweredValue, so the placeholder text comes
            // from FormatValue. Nothing is inserted outside the RTF, assembly and preview
            // conditions.
            var fmt = new HDStringTable();
            var val = new UnansweredValue();
            fmt[0] = fieldText;
            InsertFormText(FormatValue(val,fmt,null,null), false);
        }
    }

    #endregion

    #region Hidden Fields Support
    /// <summary>
    /// Of the parameters, only val is read. Its string form is attached to the current field unless
    /// it is unanswered.
    /// </summary>
    private void UpdateFieldWithValue(Value val, Variable variable, string recordFieldName, ValType valType, RepeatPtrStack indexInfo, bool manuallyIndexed)
    {
        /* Don't bother going any further if the value is unanswered */
        if (val.Type() == ValType.Unanswered) {
            return;
        }

        _formProc.AssociateDataWithField(val.ToString());
    }
    #endregion

    #endregion
}
