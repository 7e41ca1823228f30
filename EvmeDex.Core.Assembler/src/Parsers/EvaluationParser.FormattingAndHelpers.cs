using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Diagnostics.CodeAnalysis;

using EvmeDex.Platform;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Parsers
{
    internal abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
    {
        #region Formatting code

        /// <summary>
        /// Formats one answer value for insertion. Multiple choice and punctuation-style true/false
        /// formats go to their own formatters. Other types build a ValueFormat from a format
        /// component or the raw format string. If the current language cannot be resolved, an error
        /// is posted and an empty string is returned.
        /// </summary>
        private string FormatValue(Value val, HDStringTable format, Variable variable = null, string unansItemText = null)
        {
            // Determine the value type.
            ValType eType = val.Type();
            Logger.Log.FormatValue(variable?.Name, val?.ToString(), variable?.CompType.ToString());

            // Are we supposed to use Format components?
            bool bUseFormatComponents = UseFormatComponents();

            string insertText = null;

            LangDesc langDesc = GetCurLang();

            // If the variable is Multiple Choice or the format spec overrides the
            // variable type to MC, delegate to FormatMCValue.
            if (eType == ValType.MultipleChoice)
            {
                // A multiple choice value is handed to FormatMCValue only when no variable is
                // given or the variable is itself multiple choice. A multiple choice value from a
                // variable of another type falls through to the generic formatting below.
                if (variable == null || variable.CompType == CompType.multChoiceVarType)
                {
                    return FormatMCValue((MultipleChoiceValue)val, format, variable, langDesc._languageCode, langDesc._langInfo);
                }
            }

            // If the format string explicitly says that it's a True/False format then
            // handle it specially.
            if (eType == ValType.TrueFalse)
            {
                // The same type guard as for multiple choice applies here, so a true/false value
                // from a variable of another type uses the generic path.
                if (variable == null || variable.CompType == CompType.trueFalseVarType)
                {
                    TrueFalseFormat pTFFormat = (bUseFormatComponents ? (TrueFalseFormat)GetComponent(format[0], CompMask.M_TRUE_FALSE_FORMAT) : null);
                    string strFormat = (pTFFormat == null ? format[0] : pTFFormat.Text);
                    // A format with no "/" is passed to FormatTFPunctuation. A format containing
                    // "/" (a true/false pair of texts) or an empty format continues to the generic
                    // ValueFormat handling.
                    if (!string.IsNullOrEmpty(strFormat) && strFormat.IndexOf("/", 0, StringComparison.OrdinalIgnoreCase) == -1)
                    {
                        return FormatTFPunctuation((TrueFalseValue)val, strFormat, variable);
                    }
                }
            }

            // insertText is set only when the first format string is empty, the variable is a
            // varDRLODBCList, and the form processor is FPST_HT_CD30. It is later passed to
            // val.Format.
            if (format != null && string.IsNullOrEmpty(format[0]))
            {
                if (variable != null && variable.CompType == CompType.multiSelectVarType && _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_HFT)
                {
                    // PERF IDEA: Think about preventing this call by putting a flag somewhere.
                    // It seems that text written by user to the desktop assembler uses /n, and the document
                    // is opened later in HD Studio, where the ¶ mark is just ignored, so that the /n is lost.
                    insertText = "¶\n";
                }
            }

            // Use the fact that the ValueFormat base class does nothing.
            ValueFormat vf = null;

            // Each type looks up a format component of the matching kind only when format
            // components are in use. A null vf after the switch falls back to a plain ValueFormat
            // built from format[0].
            switch (eType)
            {
                case ValType.Date:
                {
                    DateFormat pDateFormat = (bUseFormatComponents ? (DateFormat)GetComponent(format[0], CompMask.M_DATE_FORMAT) : null);
                    if (pDateFormat != null)
                    {
                        vf = new ValueFormat(pDateFormat.Text);
                    }
                    break;
                }
                case ValType.Text:
                {
                    TextFormat pTextFormat = (bUseFormatComponents ? (TextFormat)GetComponent(format[0], CompMask.M_TEXT_FORMAT) : null);
                    if (pTextFormat != null)
                    {
                        vf = new ValueFormat(pTextFormat.Text);
                    }
                    break;
                }
                case ValType.Number:
                {
                    NumberFormat pNumberFormat = (bUseFormatComponents ? (NumberFormat)GetComponent(format[0], CompMask.M_NUMBER_FORMAT) : null);
                    if (pNumberFormat != null)
                    {
                        vf = new NumberValueFormat(pNumberFormat.Text);
                    }

                    // For numbers the raw format string is always wrapped in a NumberValueFormat,
                    // so the separator overrides below can always be applied.
                    if (vf == null)
                    {
                        // assume it's a properly constructed number format string
                        // example: $#,##0.##
                        vf = new NumberValueFormat(format[0]);
                    }

                    // The NumberFormat in parser items doesn't include custom,
                    // lang-specific separators. Those are found in the LangDesc instead.
                    ((NumberValueFormat)vf).ThousandsSeparator = langDesc._chCustomThousandsSeparator;
                    ((NumberValueFormat)vf).DecimalSeparator = langDesc._chCustomDecimalSeparator;
                    break;
                }
                case ValType.TrueFalse:
                {
                    TrueFalseFormat pTFFormat = (bUseFormatComponents ? (TrueFalseFormat)GetComponent(format[0], CompMask.M_TRUE_FALSE_FORMAT) : null);
                    if (pTFFormat != null)
                    {
                        vf = new ValueFormat(pTFFormat.Text);
                    }
                    break;
                }
                case ValType.DocText:
                {
                    TextFormat pTextFormat = (bUseFormatComponents ? (TextFormat)GetComponent(format[0], CompMask.M_TEXT_FORMAT) : null);
                    if (pTextFormat != null)
                    {
                        vf = new ValueFormat(pTextFormat.Text);
                    }
                    break;
                }
                // List types need a two-element format: format[0] formats the list and format[1]
                // formats each item. A shorter format table would not supply the item format.
                case ValType.TextList:
                case ValType.DateList:
                case ValType.TrueFalseList:
                case ValType.RecordList:
                case ValType.UntypedList:
                {
                    // The item format is stored at element 1 of the array for the 2-element
                    // format string of formatted lists.
                    vf = new ListValueFormat(format[0], new ValueFormat(format[1]), UnansweredValue.StringToUnansweredFormat(_parseItem.TemplateProperties.UnansweredVariablePlaceholder), unansItemText);
                    break;
                }
                // The item format for number lists is a NumberValueFormat, so the item separators
                // come from the language settings in the same way as for single numbers.
                case ValType.NumberList:
                {
                    NumberValueFormat nf = new NumberValueFormat(format[1]);

                    // The NumberFormat in parser items doesn't include custom,
                    // lang-specific separators. Those are found in the LangDesc instead.
                    nf.ThousandsSeparator = langDesc._chCustomThousandsSeparator;
                    nf.DecimalSeparator = langDesc._chCustomDecimalSeparator;

                    vf = new ListValueFormat(format[0], nf, UnansweredValue.StringToUnansweredFormat(_parseItem.TemplateProperties.UnansweredVariablePlaceholder), unansItemText);
                    break;
                }
                // Objects and field sets take no typed format and fall back to the plain
                // ValueFormat below.
                case ValType.DataBase:
                case ValType.Record:
                {
                    break;
                }
            }

            if (vf == null)
            {
                vf = new ValueFormat(format[0]);
            }

            // An explicit language code takes precedence over the LangInfo stored on the language
            // descriptor.
            LangInfo pLangInfo = (langDesc._languageCode != LanguageCode.noLanguage ? Lang.GetLangInfo(langDesc._languageCode) : langDesc._langInfo);
            // An unresolved language stops formatting. The caller gets an empty string and an
            // error is posted at the current token.
            if (pLangInfo == null || !pLangInfo.IsValid())
            {
                SetError(Resources.AD_NO_SUCH_LANG_DLL, GetTokenRange());
                vf = null;
                return string.Empty;
            }

            string formattedVal;
            // Unanswered values are formatted with the template's unanswered placeholder setting
            // instead of val.Format.
            if (val.Type() == ValType.Unanswered)
            {
                formattedVal = UnansweredValue.FormatUnansweredValue(vf, UnansweredValue.StringToUnansweredFormat(_parseItem.TemplateProperties.UnansweredVariablePlaceholder));
            }
            else
            {
                // if this is a FormProcDocument and it's FPST_HT_5X, encode the literal text for XML.
                formattedVal = val.Format(vf, pLangInfo, (_formProc != null ? _formProc.GetSpecificType() : FORMPROC_SPECIFIC_TYPE.FST_RTF), insertText);
            }

            vf = null;
            return formattedVal;
        }

        #endregion

        #region Misc helper methods

        /// <summary>
        /// Determines whether or not a Dialog object is a descendant of another Dialog.
        /// If the intermediate Dialog objects have no repeat loops we have one level of
        /// repeat.
        /// </summary>
        /// <param name="pParent">A pointer to the parent Dialog.</param>
        /// <param name="pDescendant">A pointer to the (potential) descendant Dialog.</param>
        /// <returns><c>true</c> if pDescendant is one level of repeat lower than pParent, <c>false</c> otherwise.</returns>
        private bool IsOneRptLevelDescendant(Dialog pParent, Dialog pDescendant)
        {
            // See if the descendant contains the variable on its own variable
            // list.  If it's not one of the immediate children, it can't be
            // a descendant, so continue.
            if (HasVar(pParent, pDescendant, true))
            {
                // Now, if this Dialog object has no repeat level, we have one
                // level of repeat.
                if (pDescendant.RepeatType == RepeatType.None || pDescendant.RepeatType == RepeatType.None)
                {
                    return true;
                }
            }

            // Now recursively search the repeated descendants.
            int iVarCount = pParent.ItemsCount;

            // Recursion goes only through child groups that repeat themselves. A path through a
            // repeating group counts as one level if the descendant is reached directly, without
            // further repeats.
            for (int i = 0; i < iVarCount; i++)
            {
                DialogItemInfo dlgItem = pParent.Items[i];

                Component pComp = GetComponent(dlgItem.Name, CompMask.M_ALL_VARIABLES);
                if (pComp != null && pComp.CompType == CompType.variableListType)
                {
                    Dialog pSubDlg = (Dialog)pComp;
                    RepeatType repeatType = pSubDlg.RepeatType;

                    if (repeatType != RepeatType.None &&
                        repeatType != RepeatType.None &&
                        IsOneRptLevelDescendant(pSubDlg, pDescendant))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Opens a repeat for a variable list that has no script of its own. The insert mode and
        /// evaluation state at entry are recorded as flags on the new top repeat. The repeat data
        /// stack is pushed only when the base repeat push succeeds, so the two stay paired for
        /// PopUnscriptedRepeat.
        /// </summary>
        private bool PushUnscriptedRepeat(Dialog pVarList)
        {
            // The markup insert mode is captured before PushRepeat, so the flag reflects the state
            // outside the new repeat.
            bool fMarkupInsertModeSaver = InMarkupInsertMode();

            if (base.PushRepeat())
            {
                base.SetTopRepeatComponent(pVarList);

                if (fMarkupInsertModeSaver)
                {
                    base.SetTopRepeatFlags(PARSE_RPT_WAS_MARKUP);
                }

                if (EvalOn())
                {
                    base.SetTopRepeatFlags(PARSE_RPT_EVAL_ON);
                }

                // When the new list is not one repeat level below the current top list, the
                // current stack is set aside and a fresh one is started. Index lookups then see
                // only the levels of the new hierarchy.
                if (_pRptDataStack.GetTopOfStack() >= 0)
                {
                    // See if the new variable list is a direct descendant of the current one.
                    // If it's not, we're in a new 'hierarchy' and need to create another
                    // stack.
                    REPEAT_DATA_STRUCT parentLvlData = _pRptDataStack.GetTopLevelData();
                    if (!IsOneRptLevelDescendant(parentLvlData._repeatVarList, pVarList))
                    {
                        _rptDataStackStack.Push(_pRptDataStack);
                        _pRptDataStack = new RepeatDataStack();
                    }
                }

                _pRptDataStack.Push();
                _pRptDataStack.GetTopLevelData()._repeatVarList = pVarList;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Undoes PushUnscriptedRepeat. Once the current repeat data stack empties, the stack saved
        /// for the enclosing hierarchy is restored.
        /// </summary>
        private void PopUnscriptedRepeat()
        {
            base.PopRepeat();

            if (_pRptDataStack.GetTopOfStack() >= 0)
            {
                _pRptDataStack.Pop();
            }

            // We may have to switch back to a previous stack if we've crossed
            // multiple hierarchies.
            if (_pRptDataStack.GetTopOfStack() < 0 && _rptDataStackStack.Count > 0)
            {
                // This restores the stack pushed in PushUnscriptedRepeat when a new hierarchy was
                // started.
                _pRptDataStack = _rptDataStackStack.Pop();
            }
        }

        /// <summary>
        /// If we're doing markup output with a formatting-preserving output system (e.g. RTF, Word XML, html)
        /// we're in unanswered mode, and we're not inside a field code keep parsing--
        /// don't turn off evaluation as normal.
        /// </summary>
        private bool CanInsertMarkup()
        {
            // Markup is inserted only when all of these hold: assembly uses markup, markup
            // insertion is enabled, a form processor is attached, and the processor is FPST_HT_5X
            // or one of the listed text types in the mode without revisions.
            if (AssembleUsingMarkup() && GetMarkupInsertEnabled() && _formProc != null)
            {
                if (_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_RTF ||
                    (GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY &&
                    (_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_WML ||
                    _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_EXT ||
                    _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_HFT)))
                {
                    // With no parse context on the stack this returns false. Otherwise the top
                    // context must be text, or a script context that is currently in text.
                    if (base.GetParseContextStackDepth() > 0)
                    {
                        return base.GetTopParseContext().IsTextParseContext() ||
                               base.GetTopParseContext().ContextType == ParseContextType.Script &&
                               ((ScriptParseContext)base.GetTopParseContext()).InText();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Used to prevent insertion of unanswered text in certain cases.
        /// </summary>
        /// <param name="enabled"><c>true</c> if Text output is enabled, <c>false</c> otherwise.</param>
        private void SetMarkupInsertEnabled(bool enabled)
        {
            _markupInsertEnabled = enabled;
        }

        /// <summary>
        /// Used to prevent insertion of unanswered text in certain cases.
        /// </summary>
        /// <returns><c>true</c> if Text output is enabled, <c>false</c> otherwise.</returns>
        private bool GetMarkupInsertEnabled()
        {
            return _markupInsertEnabled;
        }

        /// <summary>
        /// Emits block markup for the given token. Everything in the source before the token is
        /// passed as the script prefix. A closing brace is included in the prefix when the token is
        /// not the current one. On return, _deleteEndOfPara receives the generator's new value.
        /// </summary>
        private void InsertBlockMarkup(Token token)
        {
            int offset;
            if (token == this._token)
            {
                // When token is the current token, the prefix extends one character past the scan
                // position.
                offset = _scanner.GetScanPosition() + 1;
            }
            else
            {
                offset = _scanner.GetTokenStart();
                if (this._token == Token.rightBraceTkn)
                {
                    ++offset; // grab the token too
                }
            }

            string scriptPrefix = _scanner.GetSourceText().Substring(0, offset);

            // For BlockComponent tokens
            string tagContentText = string.Empty;
            if (_token == Token.mergeFieldTkn)
            {
                // TextComponentToken
                tagContentText = GetTokenText();
            }
            _markupGenerator.GenerateBlockMarkup(token, scriptPrefix, tagContentText, !this._deleteEndOfPara, out _deleteEndOfPara, false);

            if (InHiddenFieldInsertMode())
            {
                InsertHiddenFormField(string.Empty);
            }
        }

        /// <summary>
        /// Emits merge markup. The script prefix is cut at the first colon so that any tag
        /// parameters are dropped.
        /// </summary>
        private void InsertGenericMarkup()
        {
            int offset = _scanner.GetTokenStart();

            // Account for end tokens for block components
            if (_token == Token.rightBraceTkn)
            {
                ++offset;
            }

            string scriptPrefix = _scanner.GetSourceText().Substring(0, offset);
            int colonIndex = scriptPrefix.IndexOf(':');
            if (colonIndex != -1)
            {
                // Trim off any tag params they may have entered.
                scriptPrefix = scriptPrefix.Substring(0, colonIndex);
            }

            string tagContentText = string.Empty;

            if (_token == Token.mergeFieldTkn)
            {
                tagContentText = GetTokenText();
            }

            _markupGenerator.GenerateMergeMarkup(scriptPrefix, tagContentText);

            if (InHiddenFieldInsertMode())
            {
                InsertHiddenFormField(string.Empty);
            }
        }

        /// <summary>
        /// Returns whether or not we're hooked up to a formproc and doing hidden form field insertion.
        /// </summary>
        private bool AssembleUsingHiddenFields()
        {
            return false;
        }

        /// <summary>
        /// This function returns whether or not we're currently inside an unanswered condition,
        /// or within an unanswered repeat loop. This function is used heavily when assembling into
        /// HTML, or into a EvmeDex form template (ie FPST_HT_CD30, or FPST_HT_FORM_MARKERS_ONLY).
        /// </summary>
        private bool InHiddenFieldInsertMode()
        {
            // It's only valid to call this function if we're hooked up to a formproc.
            // And if we're not, we're in script validation mode.
            if (!AssembleUsingHiddenFields() || _formProc == null || GetFormProcMode() != FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY)
            {
                return false;
            }

            // If we're inserting form markers, we need to do slightly different stuff. Fortunately, we're
            // able to reuse most of the hidden fields output code.
            if (_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_WML ||
                _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_EXT ||
                _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_HFT)
            {
                if (base.GetParseContextStackDepth() > 0)
                {
                    return base.GetTopParseContext().IsTextParseContext();
                }
            }

            return false;
        }

        /// <summary>
        /// If we're marking up, this is likely a call back from FormatTitle, which means we're creating a
        /// BlockComponent, inside a RepeatingComponent. Since the output may not happen until just before we call
        /// WriteList, there will be a separate RepeatContext with the current values on the stack. We call
        /// ParseTitleText here to create that RepeatContext here, and we keep the results, because we're
        /// using them to create the BlockComponent.
        /// </summary>
        /// <param name="pVar">Contains the variable we may not be output until later.</param>
        /// <param name="psTitle">Input - psTitle possibly contains text to markup, output(psTitle possibly set to an empty string)</param>
        /// <returns>TRUE if the output is now complete, FALSE if output is going to continue as normal.</returns>
        public bool MarkupTitle(Variable pVar, ref string psTitle)
        {
            // If psTitle is at least one character, we have text we need to mark up, which will either be a
            // BlockComponent, or if it's a RepeatingComponent, called inside a RepeatingComponent or a OneTimeComponent,
            // we'll convert it into a TrueFalseComponent.
            BoolRef bAnythingParsed = new BoolRef();
            // An empty title skips parsing. bAnythingParsed then stays false and only ContParsing
            // decides the result.
            if (!string.IsNullOrEmpty(psTitle))
            {
                psTitle = this.ParseTitleText(pVar, psTitle, bAnythingParsed, ParsePurposeType.TemplateInsert);
            }

            if (ContParsing())
            {
                // When something was parsed, _textResolved is cleared so that the text is resolved
                // again.
                if (bAnythingParsed.Value)
                {
                    _textResolved = false;
                }
                return true; // true indicates the outer code shouldn't execute.
            }

            return false;
        }

        #endregion

        #region TestCond Support Functions

        /// <summary>
        /// Applies a branch condition to the evaluation state, unless flag 4 is already set on the
        /// top condition. An unanswered condition either switches to markup mode, when markup can
        /// be inserted, or turns evaluation off. A false condition only turns evaluation off.
        /// </summary>
        private void ProcessBranchCond(Value branchCond)
        {
            if ((GetTopCondFlags() & PARSE_COND_INS_MARKUP) == 0)
            {
                if (branchCond.Type() == ValType.Unanswered)
                {
                    if (CanInsertMarkup())
                    {
                        SetTopCondFlags(PARSE_COND_INS_MARKUP | PARSE_COND_WAS_MARKUP); // we're in unanswered mode where we can markup.
                    }
                    else
                    {
                        SetTopCondFlags(PARSE_EVAL_OFF); // we're using logic code (we'll indicate its unanswered thru the evalOn value)
                        SetEval(false);
                    }
                }
                else
                {
                    // Any value that is not unanswered is cast to TrueFalseValue here, so the
                    // caller must pass a true/false or unanswered value.
                    TrueFalseValue bVal = (TrueFalseValue)branchCond;
                    if (bVal.GetBool())
                    {
                        SetTopCondFlags(PARSE_EVAL_OFF); // we're using logic code (we'll indicate its unanswered thru the evalOn value)
                    }
                    else
                    {
                        SetEval(false);
                    }
                }
            }
        }

        /// <summary>
        /// A repeat with zero entries is either marked for markup output or has evaluation turned
        /// off. In the second case a text form processor may be told to delete the block's content.
        /// </summary>
        private void ProcessRepeatCond(REPEAT_DATA_STRUCT repeatLevelData)
        {
            if (repeatLevelData._repeatCnt == 0)
            {
                if (CanInsertMarkup())
                {
                    SetTopRepeatFlags(PARSE_RPT_WAS_MARKUP);
                }
                else
                {
                    SetEval(false);

                    if (_scriptComp == null && _formProc != null && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
                    {
                        // Notify FormProc we're in a delete block. The FormProc (or HTMLTextFormProc) is responsible for
                        // figuring out how much content the contiguous delete should remove.
                        // In A5+ form markers are contiguous and it causes the document
                        // to become corrupt if we do this inside a table.
                        if (!InHiddenFieldInsertMode() ||
                            !((ITextFormProc)_formProc).InTable())
                        {
                            ((ITextFormProc)_formProc).SetContiguousDeleteMode(true);
                        }
                    }
                }
            }
        }

        #endregion

        private void SetEval(bool eval)
        {
            _eval = eval;
        }

        /// <summary>
        /// The index stack and usage arguments are accepted but not used here. The answer is looked
        /// up in _ansSet by variable alone.
        /// </summary>
        private Answer GetAnswer(Variable variable, RepeatPtrStack pNdx, AnswerUsage usage = (AnswerUsage.Tested | AnswerUsage.Referenced))
        {
            return GetAnswer(variable, _ansSet);
        }

        private static Answer GetAnswer(string name, ValType type, IAnswerSet pAnsSet)
        {
            return pAnsSet.GetAnswer(name, type);
        }

        private Answer GetAnswer(string name, ValType type)
        {
            return GetAnswer(name, type, _ansSet);
        }

        [SuppressMessage("AsyncUsageAnalyzers", "AsyncFixer02:Long running or blocking operations under an async method", Justification = "Refactoring")]
        private void SetValue(Variable variable, RepeatPtrStack indexInfo, Value newValue)
        {
            if (newValue == null)
            {
                SetUnanswered(variable, indexInfo);
                return;
            }

            Answer ans = GetAnswer(variable, indexInfo, AnswerUsage.NotTested);
            if (ans != null)
            {
                RepeatPtrStack newIndexInfo = new RepeatPtrStack();

                if (indexInfo == null)
                {
                    GetRepeatIndices(variable, newIndexInfo);
                    indexInfo = newIndexInfo;
                }
                ans.SetValue(newValue, indexInfo);
            }
        }

        [SuppressMessage("AsyncUsageAnalyzers", "AsyncFixer02:Long running or blocking operations under an async method", Justification = "Refactoring")]
        private void SetUnanswered(Variable variable, RepeatPtrStack indexInfo)
        {
            RepeatPtrStack newIndexInfo = new RepeatPtrStack();

            // Indices are resolved once here, so every recursive child call receives the same
            // non-null index stack.
            if (indexInfo == null)
            {
                GetRepeatIndices(variable, newIndexInfo);
                indexInfo = newIndexInfo;
            }

            // If the var is a dialog, unanswer all its child vars
            // (actually we have to look it up, so that we get the specific type info, so we have the AskTopLevel attribute)
            if (variable.CompType == CompType.variableListType)
            {
                Dialog dlgVar = (Dialog)variable;
                int childCount = dlgVar.ItemsCount;
                for (int childIndex = 0; childIndex < childCount; childIndex++)
                {
                    if (GetVar(dlgVar, childIndex) is Variable childVar)
                    {
                        SetUnanswered(childVar, indexInfo);
                    }
                }
                return;
            }

            // Unanswer the variable
            if (variable.CompType != CompType.personalInfoType)
            {
                Answer ans = GetAnswer(variable, indexInfo, AnswerUsage.NotTested);
                if (ans != null)
                {
                    ans.SetUnanswered(indexInfo);
                }
            }
        }

        /// <summary>
        /// Resets paragraph numbers from level to the last one. Valid levels are 0 to 8, the same
        /// range as paraNum1Tkn to paraNum9Tkn. A level below 0 would index outside the array.
        /// </summary>
        private void ClearParaNums(int level)
        {
            for (int i = level; i < PARSE_MAX_PARAGRAPH_NUMBERS; ++i)
            {
                // We re-init the counter here so that it will be properly
                // recalculated when needed.
                _paraNum[i] = 0;
            }
        }

        /// <summary>
        /// Parses an INSERT target. The target can be a deprecated &lt;var&gt;, a variable name, a
        /// clause library, a clause text, or a generic file. It then reads HIDDEN INCLUDE/EXCLUDE
        /// or WITH options and validates the insert position. insertType and insertObject are set
        /// by the specific parse helpers.
        /// </summary>
        private void ParseInsert(ref InsertType insertType, ref string insertObject, ref INSERT_FILE_OPTIONS insertOptions)
        {
            // True if the current top level insert type is a file
            bool bTopLevelInsertFile = false;

            // True if the current top level insert is a file of an unknown type
            bool bValidateFileInsert = false;

            // Advance to the '{'
            GetNextToken(false);

            // We'll need this range in case we have to post an error during this method
            ScriptRange scrRange = GetTokenRange();

            // Are we parsing a conditional file insert ('{if...INSERT ...|INSERT ELSE...}')
            bool parsingIfInsert = false;
            if (_token == Token.ifTkn)
            {
                parsingIfInsert = true;
                ParseInsertIf();                    // Error handled in the virtual
            }

            if (ContParsing())
            {
                if (_token != Token.textTkn && _token != Token.identTkn)
                {
                    SetSyntaxError(Resources.INS_EXPECT_PATHNAME_OR_COMPONENT);
                }
                else
                {
                    string insertText = GetTokenText();

                    // Handle the deprecated <var> syntax
                    if (insertText.Length > 1 && insertText[0] == '<' && insertText[insertText.Length - 1] == '>')
                    {
                        ParseDeprecatedVariableInsert(insertText, ref insertType, ref insertObject);
                    }
                    else if (_token == Token.identTkn && !insertText.Contains("."))
                    {
                        // Try variable name handling
                        ParseVariableInsert(insertText, ref insertType, ref insertObject);

                        // A variable insert that did not resolve to a clause variable is treated
                        // as a file insert, so WITH is accepted after it.
                        if (insertType != InsertType.clauseVariable)
                        {
                            // Insert of a variable - it's a valid file if the value is a filename
                            bTopLevelInsertFile = true;
                        }
                        else if (parsingIfInsert)
                        {
                            insertType = InsertType.clauseVariableIf;
                        }
                    }
                    else
                    {
                        // Otherwise it's a file
                        if (!Util.IsValidFileReference(insertText, out _, out string pcSwitches, out string errorMessage))
                        {
                            SetError(errorMessage, GetTokenRange());
                            return;
                        }

                        if (!string.IsNullOrEmpty(pcSwitches))
                        {
                            SetError(Resources.NO_SWITCHES_IN_INSERT, GetTokenRange());
                            return;
                        }

                        // Determine whether the token refers to an file with a known type (.cl or .ct)
                        HDCmdLine templCmdLine = new HDCmdLine(insertText);
                        bool bHasFileExt = templCmdLine.GetExtension(out string pcFileExt);

                        if (bHasFileExt && string.Equals(pcFileExt, Util.GetFileExt(FileType.ClauseFile), StringComparison.OrdinalIgnoreCase))
                        {
                            ParseClauseLibraryInsert(insertText, ref insertType, ref insertObject);
                        }
                        else if (string.Equals(pcFileExt, Util.GetFileExt(FileType.PlainTextDocument), StringComparison.OrdinalIgnoreCase))
                        {
                            ParseClauseTextInsert(insertText, ref insertType, ref insertObject);
                        }
                        else
                        {
                            // An unknown file type
                            ParseGenericFileInsert(insertText, ref insertType, ref insertObject);

                            bTopLevelInsertFile = true;
                            // Only generic files are checked for their repeat context, and only
                            // while evaluating and without WITH.
                            bValidateFileInsert = true;
                        }
                    }
                }
            }

            // See if INCLUDE or SELECT are there.
            if (ContParsing())
            {
                insertOptions = INSERT_FILE_OPTIONS.KEEP_NONE;
                // HIDDEN may be followed by any run of INCLUDE and EXCLUDE tokens. Their flags are
                // combined, and the loop stops at the first other token.
                if (_token == Token.hiddenTkn)
                {
                    do
                    {
                        GetNextToken(true);
                        if (_token == Token.includeTkn)
                        {
                            insertOptions |= INSERT_FILE_OPTIONS.ENFORCE_INCLUDE_EXCLUDE;
                        }
                        else if (_token == Token.excludeTkn)
                        {
                            insertOptions |= INSERT_FILE_OPTIONS.DEFAULT_INCLUDE;
                        }
                        else
                        {
                            break;
                        }
                    } while (ContParsing());
                }
                else if (bTopLevelInsertFile && _token == Token.withTkn)
                {
                    insertOptions = INSERT_FILE_OPTIONS.INSERT_WITH_IF;
                    GetNextToken(true);  // Advance to the next token
                }

                string ignoredValue;
                // The insert position is checked only for text form processors, and an invalid
                // position stops parsing with an error.
                if (_formProc != null && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT && !((ITextFormProc)_formProc).IsValidFileInsertPos(null, insertOptions, out ignoredValue))
                {
                    SetError(Resources.DA_INVALID_INSERT_LOCATION, scrRange, _scanner.GetSourceText());
                    return;
                }

                // If we're evaluating and we don't have an error, check to see if the file is in a repeat context.
                if (EvalOn() && ContParsing() && bValidateFileInsert && !((insertOptions & INSERT_FILE_OPTIONS.INSERT_WITH_IF) == INSERT_FILE_OPTIONS.INSERT_WITH_IF))
                {
                    CheckInsertionRepeatContext(insertObject, scrRange, true);
                }
            }
        }

        private int MaxAnswer(Dialog varList, RepeatPtrStack indices)
        {
            return MaxAnswer(varList, indices, _ansSet, this);
        }

        protected void GetRepeatIndices(Variable variable, RepeatPtrStack indices)
        {
            GetRepeatIndices(variable, _pRptDataStack, indices);
        }

        /// <summary>
        /// Rebuilds indices from the current repeat data stack, outermost level first. Anything
        /// already in indices is discarded.
        /// </summary>
        private void GetRepeatIndices(RepeatPtrStack indices)
        {
            while (indices.Pop()) ;  // pops everything off the stack & discards it

            for (int i = 0; i <= _pRptDataStack.GetTopOfStack(); i++)
            {
                indices.Push();
                indices.SetTopRepeatPtr(_pRptDataStack.GetLevelNdx(i));
            }
        }

        private void IncrementRepeatIndex()
        {
            _pRptDataStack.GetTopLevelData()._repeatInd++;
        }

        /// <summary>
        /// Parses ASK. FROM, SET, ROW and VAR directly after ASK are errors, and one token is
        /// skipped. ASK is rejected inside dialog scripts. After a valid component, an optional
        /// AFTER clause is consumed.
        /// </summary>
        private void ParseAsk()
        {
            GetNextToken(true);

            if (_token == Token.fromTkn || _token == Token.setTkn || _token == Token.rowTkn || _token == Token.varTkn)
            {
                // Make certain the next token is actionable.
                SetError(Resources.DA_EXPECT_VAR_OR_DIALOG, GetTokenRange(), GetTokenText());
                GetNextToken(true);
            }
            else
            {
                if (ParsingDialogScript())
                {
                    SetError(Resources.NO_ASK_IN_DLG, GetTokenRange());

                }
                else if (ParseAskComponent() != null)
                {
                    // After an ask statement we (optionally) have ... AFTER {a|b|c}...
                    // Check it out...
                    int targetPos = GetTokenStart();
                    GetNextToken(true);
                    // Without AFTER, the scanner is rewound to the saved position, so the token is
                    // read again.
                    if (_token != Token.afterTkn)
                    {
                        SetScanPosition(targetPos);
                        GetNextToken(true);
                    }

                    GetNextToken(true);
                }
            }
        }

        /// <summary>
        /// Parses SET or VAR ... TO expr. The target can be a paragraph number, COMPVAR,
        /// VARIABLELISTERROR, or a variable. The target is checked against the expression type, and
        /// the value is assigned only while evaluating.
        /// </summary>
        private void ParseSet()
        {
            // If true, assignment is to a VAR object - the result is only kept if
            // there is no current answer already.
            bool bVarAssign = _token == Token.varTkn;

            // Advance to one token past =
            GetNextToken(true);
            Token token = _token;

            // L-value data

            ValType valType;

            // Info needed to assign a value to the left hand side.

            // For assignment to paraNum
            int paraNumLevel = 0;

            Variable variable = null;
            RepeatPtrStack indexStack = new RepeatPtrStack();
            bool tableSpecialFieldWanted = false;
            bool recordSpecialFieldWanted = false;
            bool techSpecFieldWanted = false;
            int tableRowOffset = 0; // - -> offset from top, + -> offset from bottom

            // This range test relies on paraNum1Tkn to paraNum9Tkn being consecutive values of Token.
            if ((int)token >= (int)Token.paraNum1Tkn && (int)token <= (int)Token.paraNum9Tkn)
            {
                valType = ParseParaNumLValue(out paraNumLevel);
            }
            else if (token == Token.varTkn)
            {
                // This keyword is only valid in a comp var script.
                if (!ParsingCompVarScript())
                {
                    SetError(Resources.KEYWORD_IN_COMPVAR_ONLY, GetTokenRange(), GetTokenText());
                    return;
                }

                // In an answer source script the result type is the source's type. Paragraph text
                // is refused there.
                if (_scriptComp != null && _scriptComp.CompType == CompType.dataBaseType)
                {
                    // This is an answer source script.  We use the data type of the answer source, or else fail.
                    valType = _scriptComp.ValType;
                    if (valType == ValType.DocText)
                    {
                        SetError(Resources.KEYWORD_IN_COMPVAR_WITH_RESULTTYPE_ONLY, GetTokenRange(), GetTokenText());
                        return;
                    }
                }
                else
                {
                    // This is a comp var script
                    // This is either a weird context indicating a syntax error, or
                    // we're doing a final validation of a compVar.  (We'll only
                    // attempt to validate the result if we're not doing a real AsmDoc).
                    valType = _compVarType;
                }

                GetNextToken(true);
            }
            else if (token == Token.errorTextTkn)
            {
                // This keyword is only valid in a variable list error script.
                if (!ParsingDialogScript())
                {
                    SetError(Resources.KEYWORD_IN_DIALOG_ONLY, GetTokenRange(), GetTokenText());
                    return;
                }

                valType = ValType.Text;
                GetNextToken(true);
            }
            else if (token == Token.counterTkn)
            {
                SetSyntaxError(Resources.EXPECTING_VARIABLE);
                return; // we don't know what to do with this.
            }
            else
            {
                valType = ParseVarLValue(bVarAssign,
                                         out variable,
                                         out techSpecFieldWanted,
                                         out tableSpecialFieldWanted,
                                         out tableRowOffset,
                                         indexStack,
                                         ref recordSpecialFieldWanted);

                if (valType == ValType.RecordList && variable != null && variable.CompType == CompType.tableVarType)
                {
                    TableVariable _ = (TableVariable)variable;
                }
                else if (valType == ValType.Record && variable != null && variable.CompType == CompType.recordVarType)
                {
                    RecordVariable _ = (RecordVariable)variable;
                }
                else if (valType == ValType.Record && variable != null && variable.CompType == CompType.singleSelectVarType)
                {
                    SingleSelectVariable _ = (SingleSelectVariable)variable;
                }
                else if (valType == ValType.RecordList && variable != null && variable.CompType == CompType.multiSelectVarType)
                {
                    MultiSelectVariable _ = (MultiSelectVariable)variable;
                }
            }

            // The parse-only phase errors regard to the LHS should have been caught before we get to this point.
            if (!ContParsing()) return;

            // Check for the assignment statement...
            if (_token != Token.toTkn)
            {
                SetSyntaxError(Token.toTkn, "TO");
                return;
            }

            GetNextToken(true);  // One token past TO
            int starRhsExprAt = GetTokenStart();

            Value rhsVal = OrExpression(valType);
            if (rhsVal != null)
            {
                // Allow list assignments from single-element lists to other single-element lists
                if (valType == ValType.MultipleChoice && rhsVal.Type() == ValType.Text)
                {
                    rhsVal = Value.TextToMultipleChoice((TextValue)rhsVal, variable != null ? variable.Name : string.Empty);
                }
                else if (valType == ValType.Text && rhsVal.Type() == ValType.MultipleChoice)
                {
                    rhsVal = Value.MultipleChoiceToText((MultipleChoiceValue)rhsVal);
                }
                else if (rhsVal.Type() != ValType.Unanswered && rhsVal.Type() != valType)
                {
                    if (!Value.IsListType(valType) || rhsVal.Type() != ValType.UntypedList)
                    {
                        SetError(Resources.WRONG_EXPR_TYPE1, ScriptRange.Create(starRhsExprAt, GetPrevTokenEnd()), Value.ValueName(rhsVal.Type()), Value.ValueName(valType));
                        rhsVal = null;
                        return;
                    }
                }

                if (EvalOn())
                {
                    // Here's where we commit the changes set by the lvalue we parsed above.
                    if ((int)token >= (int)Token.paraNum1Tkn &&
                        (int)token <= (int)Token.paraNum9Tkn)
                    {
                        AssignParaNumLValue(paraNumLevel, rhsVal);
                    }
                    else if (token == Token.varTkn)
                    {
                        // A VAR assignment only replaces an unanswered result.
                        if (!bVarAssign || (_compVarResult != null && _compVarResult.Type() == ValType.Unanswered))
                        {
                            _compVarResult = rhsVal;
                            _compVarType = rhsVal.Type();
                            _compVarAssigned = true;
                        }
                        else
                        {
                            rhsVal = null;
                        }

                    }
                    else if (token == Token.errorTextTkn)
                    {
                        // A VAR assignment only replaces an unanswered error.
                        if (!bVarAssign || (_variableListErrorText != null && _variableListErrorText.Type() == ValType.Unanswered))
                        {
                            _variableListErrorText = rhsVal;
                        }
                        else
                        {
                            rhsVal = null;
                        }

                    }
                    else
                    {
                        // Variable targets forward the VAR flag and the special-field selections
                        // from the lvalue parse to AssignVarLValue.
                        AssignVarLValue(bVarAssign, variable, techSpecFieldWanted, tableSpecialFieldWanted, tableRowOffset, indexStack, recordSpecialFieldWanted, rhsVal);
                    }
                }
                else
                {
                    rhsVal = null;
                }
            }
        }
    }
}
