using System.Diagnostics.CodeAnalysis;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using Span = EvmeDex.Platform.Components.Span;
using ParserResources = EvmeDex.Platform.Parser.Properties.Resources;

namespace EvmeDex.Core.Assembler.Parsers
{
    /// <summary>
    /// The EvaluationParser class.
    /// </summary>
	[SuppressMessage("ReSharper", "CA1859")]
	internal abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
    {
        #region Encapsulated type: InsertLevel

        /// <summary>
        /// Holds matching BEGIN and END INSERT fields
        /// </summary>
        internal class InsertLevel(IFormMarker pMarker, int fieldNumber)
        {
            internal IFormMarker _pMarker = pMarker;
            internal int _fieldNumber = fieldNumber;
        };

        #endregion

        protected override void ElseField()
        {
            // ELSE takes the branch only if no earlier branch of this IF ran; bit 0x01 of the top
            // condition flags records that one did. Setting 0x02 marks that an ELSE has now been
            // seen on this level.
            SetEval((GetTopCondFlags() & PARSE_EVAL_OFF) == 0);
            SetTopCondFlags(PARSE_ELSE_PROCESSED);

            // Do AP Elements if needed
            if (InMarkupInsertMode())
                InsertBlockMarkup(Token.elseTkn);

            if ((_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT) && (!EvalOn()))
            {
                // Special handling for text forms that may have intra-row deletes
                if ((GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY) || (GetFormProcMode() == FormProcMode.Preview))
                {
                    if (_formProc.InTable())
                    {
                        // Bit 0x20 on the condition level records that this conditional switched
                        // intra-row delete mode on, so END IF and END REPEAT know whether they may
                        // switch it off.
                        SetTopCondFlags(PARSE_IN_TABLE);
                        ((ITextFormProc)_formProc).SetIntraTableDeleteMode(true);
                    }
                }
            }

            // The token is advanced before insert mode is set, so the field's own closing token is
            // consumed under the mode that applied to the field.
            GetNextToken(true);
            _formProc.SetInsertMode(EvalOn());

            // Handle contiguous deletes for any text forms
            // Note: The "foolish consistency" of trying to use the same code paths for both
            // workflows and graphical forms, however, fails since we allow suppress deletes options
            // to be managed outside of the main form proc here
            if ((_scriptComp == null) && (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT))
            {
                ((ITextFormProc)_formProc).SetContiguousDeleteMode(!EvalOn());
            }
        }

        protected override void EndIfField()
        {
            GetNextToken(true);

            // Indicate whether we're inside an interview answer
            // field.
            _formProc.SetInsertMode(EvalOn());

            // Handle contiguous deletes for any text forms
            // Note: The "foolish consistency" of trying to use the same code paths for both
            // workflows and graphical forms, however, fails since we allow suppress deletes options
            // to be managed outside of the main form proc here
            if ((_scriptComp == null) && (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT))
            {
                ((ITextFormProc)_formProc).SetContiguousDeleteMode(!EvalOn());
            }

            // Handle intra-row deletes for text forms within a table structure
            if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
            {
                if (EvalOn())
                {
                    if ((GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY) || (GetFormProcMode() == FormProcMode.Preview))
                    {
                        // Intra-row delete mode is cleared only when no enclosing conditional
                        // (flag 0x20) or repeat still needs it. Clearing it while an outer false
                        // branch is open would leave the rest of that row's content in place.
                        if ((GetCondStackDepth() <= 0) || ((GetTopCondFlags() & PARSE_IN_TABLE) == 0))
                        {
                            // Only turn off intra-row delete mode if we are actually
                            // inside a repeat that has it turned on.
                            if ((GetRepeatStackDepth() <= 0) || ((GetTopRepeatFlags() & PARSE_IN_TABLE) == 0))
                            {
                                ((ITextFormProc)_formProc).SetIntraTableDeleteMode(false);
                            }
                        }
                    }
                }
            }
        }

        protected override void IncrementField()
        {
            ParseIncrementDecrement();
        }

        protected override void InsertField()
        {
            var insType = InsertType.noInsert;
            var insValue = string.Empty;
            var options = INSERT_FILE_OPTIONS.KEEP_NONE;

            ParseInsert(ref insType, ref insValue, ref options);
            if (ContParsing())
            {
                // An INSERT field may end normally or with the repeat-info-table option; any other
                // token means trailing text the parser did not understand.
                if ((_token != Token.endOfSrcTkn) && (_token != Token.repeatInfoTableTkn))
                {
                    SetSyntaxError(ParserResources.DA_EXPECT_FIELD_END);
                    return;
                }
                if ((_formProc.GetClass() == FORMPROC_CLASS.FC_GRAPHIC) && (insType != InsertType.noInsert))
                {
                    // Graphical forms accept only a generic file insert, and only when it does not
                    // carry its own local page format. Every other insert kind is rejected before
                    // anything is inserted.
                    if ((insType != InsertType.genericFile) || (options & INSERT_FILE_OPTIONS.PAGE_FORMAT_LOCAL) != 0)
                    {
                        SetError(EvmeDex.Core.Assembler.Properties.Resources.INS_INVALID_GRAPHICAL_FORM_INSERT, GetTokenRange());
                        return;
                    }
                }
                // The insert is parsed even in a false branch so the token stream stays in step,
                // but only a live branch changes the output.
                if (EvalOn())
                {
                    ProcessInsert(insType, insValue, options);
                }
            }
        }

        /// <summary>
        /// We must repeat this here even though it is defined in CParser because of a delegating method in AssemblerParser
        /// </summary>
        protected override void EndInsertField()
        {
            // An empty insert stack is possible, for example with an END INSERT that has no BEGIN;
            // in that case the current marker is kept and only the form processor's insert is
            // closed.
            var pInsLevel = _insStack.Count > 0 ? _insStack.Pop() : null;
            if (pInsLevel != null)
            {
                // The marker used inside the inserted file is released and the one saved at BEGIN
                // INSERT is restored, so output resumes where the insert started.
                _formProc.FreeMarker(_marker);
                _marker = pInsLevel._pMarker;
                pInsLevel = null;
            }
            if (!_formProc.EndInsertFile(false, out _insertedNonEmptyFile))
            {
                SetError(_formProc.GetErrorText(), GetTokenRange());
            }
            PopInsert();
            GetNextToken(true);
        }

        protected override void PlayField()
        {
        }

        protected override void SetField()
        {
            ParseSet();
        }

        protected override void LanguageField()
        {
            GetNextToken(true);

            var haveOldLangCode = false;
            var primaryLanguageCode = '\0';
            var subLanguageCode = '\0';
            string langCode;

            if (_token == Token.textTkn)
            {
                langCode = GetTokenText();

                // A two-character string that is not two ASCII letters is treated as an old-style
                // primary/sub language code pair. A real language name must then follow it.
                if (langCode.Length == 2)
                {
                    if (!Util.IsAsciiLetter(langCode[0]) || !Util.IsAsciiLetter(langCode[1]))
                    {
                        primaryLanguageCode = langCode[0];
                        subLanguageCode = langCode[1];
                        haveOldLangCode = true;
                        GetNextToken(true);
                    }
                }
            }

            // "ENU" is scanned as an identifier, so it is retyped here to let it pass the
            // language-code switch below.
            if (_token == Token.identTkn && GetTokenText() == "ENU")
                _token = Token.engTkn;

            // Make sure the argument is a language code.
            switch (_token)
            {
                case Token.textTkn:
                case Token.defaultTkn:
                case Token.firstLanguageTkn:
                case Token.areTkn:
                case Token.belTkn:
                case Token.chsTkn:
                case Token.csyTkn:
                case Token.danTkn:
                case Token.deaTkn:
                case Token.desTkn:
                case Token.deuTkn:
                case Token.engTkn:
                case Token.esnTkn:
                case Token.etiTkn:
                case Token.fraTkn:
                case Token.itaTkn:
                case Token.jpnTkn:
                case Token.lthTkn:
                case Token.lviTkn:
                case Token.nldTkn:
                case Token.norTkn:
                case Token.plkTkn:
                case Token.ptbTkn:
                case Token.rusTkn:
                case Token.sveTkn:
                case Token.thaTkn:
                case Token.zhhTkn:
                    if (EvalOn())
                    {
                        // After an old-style code pair, the next token must be a named language. A
                        // plain string or DEFAULT is rejected because the pair would then have
                        // nothing to qualify.
                        if (haveOldLangCode && (_token == Token.textTkn || _token == Token.defaultTkn))
                        {
                            SetError(ParserResources.AD_OLD_LANG_CODE_EXPECTED, GetTokenRange());
                        }
                        else if (_token == Token.defaultTkn)
                        {
                            SetCurLang(GetDfltLang());
                        }
                        else
                        {
                            langCode = GetTokenText();

                            if (Lang.TryGetLangInfo(langCode, out var lang, out var langInfo))
                            {
                                SetCurLang(lang, langInfo, primaryLanguageCode, subLanguageCode);
                            }
                            else
                            {
                                SetError(ParserResources.AD_UNKNOWN_LANG_CODE, GetTokenRange(), langCode);
                            }
                        }
                    }
                    break;
                default:
                    // A field that ends straight after LANGUAGE reports a missing code; any other
                    // unexpected token reports a bad one.
                    SetError(_token == Token.endOfSrcTkn ? ParserResources.AD_MISSING_LANG_CODE : ParserResources.AD_BAD_LANG_CODE, GetTokenRange());
                    break;
            }

            // The closing token is consumed whether or not an error was set, so parsing resumes
            // after the field.
            GetNextToken(true);
        }

        protected override bool RepeatField()
        {
            GetNextToken(true);

            var success = false;
            var component = ParseRepeatComponent(); // Sets type
            if (component != null)
            {
                // ParseRepeatComponent has already checked that this token is an identifier, so no
                // check is made here.
                GetNextToken(true); // don't check, since ParsqeRepeatComp assures that it is an ident
                var formatTable = new HDStringTable(4);
                if (ParseFormat(ValType.Repeat, formatTable, out var parseError))
                {
                    // The condition state is captured before PushRepeatLevel, because pushing a
                    // level with zero rows can turn evaluation off for the body.
                    var repeatingOn = EvalOn();
                    if (ContParsing() && PushRepeatLevel(component, formatTable, false))
                    {
                        success = true;

                        // Get the newly added level.
                        var rptData = _pRptDataStack.GetTopLevelData();

                        if (repeatingOn)
                        {
                            var repPtrStack = new RepeatPtrStack();
                            GetRepeatIndices(repPtrStack);
                            // The repeat pointer is built on a local stack that is discarded; only
                            // the side effects of GetRepeatIndices and SetTopRepeatPtr matter
                            // here.
                            repPtrStack.SetTopRepeatPtr(rptData._repeatCnt);
                        }

                        if (EvalOn())
                        {
                            // Graphical forms get the filtered count, the unfiltered count and the
                            // index of the first row mapped through _repeatMap (filtered position
                            // to source row).
                            if (_formProc.GetClass() == FORMPROC_CLASS.FC_GRAPHIC)
                            {
                                ((IGraphicFormProc)_formProc).SetFilteredRowCount(rptData._repeatCnt);
                                ((IGraphicFormProc)_formProc).SetUnfilteredRowCount(rptData._rptCntUnfiltered);
                                ((IGraphicFormProc)_formProc).SetCurrentRowIndex(rptData._repeatMap[rptData._repeatInd]);
                            }
                            else
                            {
                                // Here we are dealing with a text form - generate the pre-repeat text
                                if (_deleteEndOfPara)
                                {
                                    ((ITextFormProc)_formProc).DeleteEmptyParagraph();
                                }

                                InsertPreRepeatText();
                                InsertRepeatBody();
                            }
                        }
                        else if (_formProc.GetClass() == FORMPROC_CLASS.FC_GRAPHIC)
                        {
                            ((IGraphicFormProc)_formProc).SetFilteredRowCount(rptData._repeatCnt);
                            ((IGraphicFormProc)_formProc).SetUnfilteredRowCount(rptData._rptCntUnfiltered);
                            ((IGraphicFormProc)_formProc).SetCurrentRowIndex(rptData._repeatMap?[rptData._repeatInd] ?? 0);
                        }
                        else if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
                        {
                            if (_formProc.InTable())
                            {
                                var tfp = (ITextFormProc)_formProc;

                                // A repeat that is live in a TABLE-mode form, or any repeat in a
                                // REPEATTABLE-mode form, takes part in row handling.
                                if ((repeatingOn && GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY) || (GetFormProcMode() == FormProcMode.Preview))
                                {
                                    // When the repeat produces no rows, a hidden repeat field
                                    // keeps the row's structure so later passes still find it.
                                    if (InHiddenFieldInsertMode())
                                    {
                                        // Handle zero-length row repeats
                                        InsertHiddenTableRepeatField();
                                    }
                                }

                                // Update our repeat information for the case where this repeat is
                                // entirely contained in a row
                                rptData = _pRptDataStack.GetTopLevelData();
                                rptData._repeatInTable = true;
                                // A repeat whose matching END REPEAT lies in the same cell is
                                // handled as ordinary text. Only a repeat that spans cells is
                                // treated as a row repeat.
                                rptData._repeatInTableCell = FindMatchingEndRepeatInTableCell();

                                tfp.SetPos(_marker);
                                if (!rptData._repeatInTableCell && !IsNestedRowRepeat())
                                {
                                    if ((repeatingOn && GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY) || (GetFormProcMode() == FormProcMode.Preview))
                                    {
                                        // Bit 0x20 on the repeat level records that this repeat
                                        // turned on intra-row delete mode, so a later END IF or
                                        // END REPEAT will not clear it while the repeat is open.
                                        SetTopRepeatFlags(PARSE_IN_TABLE);
                                        tfp.SetIntraTableDeleteMode(true);
                                    }
                                    // An END REPEAT field is written at the end of the row, so
                                    // each generated row carries its own close.
                                    tfp.InsertFieldAtEndOfRow("END REPEAT");
                                }
                            }
                        }
                    }
                }
            }

            return success;
        }

        protected override void NextField()
        {
            // The top repeat level is read before the index moves, and stays the same level
            // afterwards.
            var pRptData = _pRptDataStack.GetTopLevelData();

            IncrementRepeatIndex();
            if (_formProc.GetClass() == FORMPROC_CLASS.FC_GRAPHIC)
            {
                // Graphical row indexes go through _repeatMap; with filtering, position 2 may map
                // to source row 5, for example.
                System.Diagnostics.Debug.Assert(pRptData._repeatMap != null);
                ((IGraphicFormProc)_formProc).SetCurrentRowIndex(pRptData._repeatMap[pRptData._repeatInd]);
            }
            else // text
            {
                InsertInterRepeatText();
            }

            GetNextToken(true);
        }

        protected override void EndRepeatField()
        {
            var pRptData = _pRptDataStack.GetTopLevelData();
            // These are read before PopRepeatLevel, which discards the level that holds them.
            var rptInTable = pRptData._repeatInTable;
            var rptInTableCell = pRptData._repeatInTableCell;

            // For Text forms, insert the text after this repeat.
            if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT && EvalOn())
            {
                InsertPostRepeatText();
            }

            PopRepeatLevel();

            if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
            {
                if (rptInTable && !rptInTableCell)
                {
                    var pTopParseContext = GetTopParseContext();
                    if (pTopParseContext != null)
                    {
                        // Suspending and then resuming field counting right away resets the
                        // context's counting after a row repeat; the pair must stay together.
                        pTopParseContext.SuspendFieldCounting();
                        pTopParseContext.ResumeFieldCounting();
                    }
                }
                if (EvalOn())
                {
                    // Handle intra-row deletes for text forms within a table structure
                    if ((GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY) || (GetFormProcMode() == FormProcMode.Preview))
                    {
                        if ((GetCondStackDepth() <= 0) || ((GetTopCondFlags() & PARSE_IN_TABLE) == 0))
                        {
                            // Only turn off intra-row delete mode if we are actually
                            // inside a repeat that has it turned on.
                            if ((GetRepeatStackDepth() <= 0) || ((GetTopRepeatFlags() & PARSE_IN_TABLE) == 0))
                            {
                                ((ITextFormProc)_formProc).SetIntraTableDeleteMode(false);
                            }
                        }
                    }
                }
            }

            GetNextToken(true);
        }

        /// <summary>
        /// ParaNum insert for markup
        /// </summary>
        protected override void ParaNumField()
        {
            // The paragraph-number format is the token's offset from SPECIAL_LOWER_ALPHA. This
            // relies on the format tokens being declared in sequence, starting with it.
            var paraNumFormat = (int)_token - (int)Token.paraNum1Tkn;
            GetNextToken(true);
            if (EvalOn())
            {
                InsertFormattedParaNumText(paraNumFormat);
            }
            else
            {
                ScanToFieldEnd();
            }
        }

        /// <summary>
        /// The span component named by the current token, found as ParseComponent finds components;
        /// null, with the error set, when the name is missing or is not a span.
        /// </summary>
        private EvmeDex.Platform.Components.Span ParseSpan(CompMask compMask)
        {
            return ParseComponent(compMask) as EvmeDex.Platform.Components.Span;
        }

        protected override void SpanField()
        {
            GetNextToken(true);

            // Inside a script, SPAN must name an interview answer, not a parameter or local
            // variable.
            if ((_localVals != null) && _token == Token.textTkn && InScriptParseContext())
            {
                // Check for parameters
                if (_localVals.IsLocalName(GetTokenText(), out var isParam, out var _))
                {
                    SetError(isParam
                            ? ParserResources.DA_NO_PARAMS_EXPECTED
                            : ParserResources.DA_NO_LOCALVARS_EXPECTED,
                        GetTokenRange());
                    return;
                }
            }

            // Column variables of the option-source component are rejected for the same reason.
            if ((_optSrcComp != null) && _token == Token.textTkn && InScriptParseContext() &&
                _optSrcComp.IsLocalName(GetTokenText(), out var _))
            {
                // Check for column variables
                SetError(ParserResources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                return;
            }

            var span = ParseSpan(CompMask.M_SPAN);
            if (span != null)
            {
                GetNextToken(true);

                // Do AP Elements if needed
                if (InMarkupInsertMode())
                {
                    InsertBlockMarkup(Token.spanTkn);
                }
                else if (span.UserCanModify)
                {
                    if (EvalOn() && GetAnswer(span.Name, ValType.DocText) is { } pAnswer)
                    {
                        Value pAnsValue = null;
                        var rptPtrStack = new RepeatPtrStack();
                        GetRepeatIndices(rptPtrStack);

                        // The repeat pointer stack holds the current repeat indices, so the
                        // answer's value is read for the current row.
                        pAnsValue = pAnswer.GetValuePtr(rptPtrStack);

                        _spanStmtType = STMT_TYPE.STMT_TEXT_MODIFIED;

                        if (pAnsValue != null && (pAnsValue.Type() == ValType.DocText))
                        {
                            var tmplType = ((TmplParseItem)_baseParseItem).GetTmplFileType();
                            var ansType = ((DocTextValue)pAnsValue).GetFileType();

                            // Plain text only gets TEXT mode when the template is plain or
                            // resource text and the answer is also plain text; RTF needs both to
                            // be RTF. Every other pairing stays FORMATTED.
                            if ((tmplType == FileType.PlainTextDocument) || (tmplType == FileType.PlainTextTemplate))
                            {
                                if (ansType == FileType.PlainTextTemplate)
                                {
                                    _spanStmtType = STMT_TYPE.STMT_TEXT_MODIFIABLE;
                                    // Must be TEXT type, so special codes evaluate, and AUTO_SPAN works
                                    //Note: this may have caused problems with SelectWhereValueEquals
                                    //because HTMLToASCIITransformer strips all characters except for alpha-numerals
                                }
                            }
                            else if ((tmplType == FileType.RichTextTemplate) && (ansType == FileType.RichTextTemplate))
                            {
                                _spanStmtType = STMT_TYPE.STMT_TEXT_MODIFIABLE;
                            }
                        }

                        var pTextFormProc = (ITextFormProc)_formProc;
                        if (CreateTextSpans() && pTextFormProc.CanCreateSpanItem())
                        {
                            // The primary component file path is used when set, otherwise the
                            // pointed-to one.
                            _spanItem = pTextFormProc.CreateSpanItem(span.Name, !string.IsNullOrEmpty(_parseItem.PrimaryCmpFilePath) ? _parseItem.PrimaryCmpFilePath : _parseItem.PointedToCmpFilePath, _spanStmtType);
                            if (_spanItem != null)
                            {
                                _spanItem.SetFieldNum(_fieldNumber);
                            }
                        }

                        if (_spanStmtType == STMT_TYPE.STMT_TEXT_MODIFIED)
                        {
                            if (_spanItem != null)
                            {
                                pTextFormProc.BeginMark(_spanItem);
                            }
                        }
                        else
                        {
                            // Get the fragment from the form that we can compare with the new answer text.
                            // To do this, first disable insert mode, then loop through it as
                            // if we are looking for modified text.
                            bool endSpanTokenFound = false;
                            var tc = GetTopParseContext();
                            // Script context is left during the scan and briefly entered for each
                            // field, so each field's text is tokenized as field text.
                            tc?.OnEndScript();

                            // Insert mode is turned off while the form is scanned ahead to the
                            // matching END SPAN, so the scan does not write into the output.
                            pTextFormProc.SetInsertMode(false);
                            IScanner pTextScanner = ScannerFactory.CreateTextScanner("");
                            while (ContParsing() && (!endSpanTokenFound && pTextFormProc.GetNextField(false)))
                            {
                                if (!pTextFormProc.GetFieldText(out var fieldText, false))
                                {
                                    SetError(pTextFormProc.GetErrorText(), NO_SCANNER_POS);
                                }
                                else
                                {
                                    tc?.OnBeginScript();
                                    pTextScanner.SetSourceText(fieldText);
                                    var token = pTextScanner.GetToken(true);
                                    // we will have another field on the form, but we know that
                                    // no modified text occurs inside the form before the field.
                                    if (token == Token.endSpanTkn)
                                    {
                                        endSpanTokenFound = true;
                                        pTextFormProc.MoveToFieldEnd();
                                    }
                                    tc?.OnEndScript();
                                }
                            }
                            pTextFormProc.SetInsertMode(EvalOn());
                            tc?.OnBeginScript();
                            if (endSpanTokenFound)
                            {
                                // Insert this new text (which may contain RTF from the answer)
                                // and then search to see if it was modified. Finally, remove the
                                // temporary text and change to insert mode.
                                pTextFormProc.Delete(_marker);
                                // The old text up to END SPAN is deleted first; the answer's text
                                // is then inserted in its place, and later compared to see whether
                                // it was changed.
                                if (_spanItem != null)
                                {
                                    pTextFormProc.BeginMark(_spanItem);
                                }

                                //Move the marker back so we can process Span
                                _spanMarker = _marker;
                                _marker = null;
                                if (!_modifiedTextCache.InsertIntoFormProc(pTextFormProc, pAnswer.Key, (DocTextValue)pAnsValue, GetFormProcMode(), "END SPAN", out _marker, INSERT_FILE_OPTIONS.KEEP_NONE))
                                {
                                    // On failure the outer marker is put back, so error handling
                                    // that frees _marker does not free the new marker.
                                    _marker = _spanMarker; //Reset in case there is error handling that frees marker (e.g. unbalered if in a loop)
                                    _spanMarker = null;
                                    SetError(_modifiedTextCache.GetLastError(), GetTokenRange());
                                    return;
                                }
                                pTextFormProc.SetPos(_marker);
                                //Don't pass a stack up, per:
                                //http://stackoverflow.com/questions/1257668/does-there-exist-a-mechanism-to-copy-a-stack-in-net
                                //and it really doesn't make any sense to do so since span cannot be modified for iPad, and only on full doc assembles
                                tc?.SuspendFieldCounting();
                            }
                            else
                            {
                                SetError(EvmeDex.Core.Assembler.Properties.Resources.NO_END_SPAN, GetTokenRange());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// End a span created with <code>SpanField()</code>. This actually acts like a BeginSpan
        /// token if the span type is <code>STMT_TYPE_TEXT</code>, and the newly bound answer text
        /// was modified.  In this case, we will create a second BeginSpan field to record that
        /// the span is different than the original text.
        /// </summary>
        protected override void EndSpanField()
        {
            GetNextToken(true);

            if (InMarkupInsertMode())
            {
                InsertBlockMarkup(Token.endSpanTkn);
            }
            else
            {
                if (EvalOn())
                {
                    // This covers only spans that SpanField actually opened; NONE means no span is
                    // active.
                    if (_spanStmtType == STMT_TYPE.STMT_TEXT_MODIFIED || (_spanStmtType == STMT_TYPE.STMT_TEXT_MODIFIABLE))
                    {
                        if (_spanItem != null)
                        {
                            ((ITextFormProc)_formProc).EndMark(_spanItem);
                        }

                        // Since _spanStmtType is only set to STMT_TYPE_TEXT for 
                        // CaseSpeedTemplate and RTFTemplate (these modifications do not
                        // occur for RTF interview answers), this addition of the RTF stuff
                        // is far less important (TC now saves its modified text in the form,
                        // but this doesn't seem to break things).
                        if (_spanStmtType == STMT_TYPE.STMT_TEXT_MODIFIABLE && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
                        {
                            var pTextFormProc = (ITextFormProc)_formProc;
                            // The marker for the inserted span text is freed and the insert is
                            // closed before the outer marker saved in _spanMarker is restored.
                            pTextFormProc.FreeMarker(_marker);
                            if (!pTextFormProc.EndInsertFile(true, out _insertedNonEmptyFile))
                            {
                                SetError(pTextFormProc.GetErrorText(), GetTokenRange());
                            }

                            _marker = _spanMarker;
                            _spanMarker = null;
                            var tc = GetTopParseContext();
                            tc?.ResumeFieldCounting();
                        }
                        // Span state is cleared so a later END SPAN without a SPAN does nothing.
                        _spanItem = null;
                        _spanStmtType = STMT_TYPE.STMT_NONE;
                    }
                }
            }
        }

        protected override void DebugField()
        {
            GetNextToken(true);
        }
    }
};
