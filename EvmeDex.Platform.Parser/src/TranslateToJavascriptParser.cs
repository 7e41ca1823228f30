/*
 * Generates JavaScript source for an interview that runs in the browser, starting from a parsed
 * template. ComposeInterview builds a parse item from a partially translated template and passes
 * it to TranslateTemplate in the base class, which then calls back into the overrides here.
 * ParseTemplate writes an optional "Interview" function and a "TemplateInterview" function into
 * _invStrm. In that output, plain text becomes sb.push calls, fields become calls on "$", and
 * component scripts run as this.<name>_Script(). The shared _marker records how far text has
 * already been emitted, so OnBeginParseText, OnBeginParseTextField and OnEndParseText must run in
 * that order around each text span. _ifBlockStack and the repeat stack pair each opening field
 * with its closing field.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using Ans = EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Parser
{
    // =====================================================================================
    // TranslateToJavascriptParser: translates EvmeDex Platform templates for use in the browser

    public partial class TranslateToJavascriptParser : TranslationParser
    {
        /// <summary>
        /// Sets up nothing of its own; the two stream indents are set later, in InitParser.
        /// </summary>
        public TranslateToJavascriptParser()
            :
            base()
        {
        }

        /*************************************** public interface ***************************************/

        public static TranslationResult ComposeInterview(PartiallyTranslatedTemplate pt, IFormProcFactory formProcFactory = null, IEnumerable<string> emittedComponentsList = null)
        {
            // Errors found in pt, or raised while building its parse item, are returned in a fresh
            // TranslationResult and no translation runs; in every other case the result comes from
            // TranslateTemplate.
            TranslationResult tr;
            CParseItem pi;

            // When no factory is passed, one is created and the method calls itself with it, so
            // the rest of the body always runs with a non-null factory. The finally block frees
            // that factory even if translation throws. A factory supplied by the caller is never
            // freed here.
            if (formProcFactory == null) 
            {
                formProcFactory = CFormProcFactory.CreateFormProcFactory();

                try
                {
                    return ComposeInterview(pt, formProcFactory, emittedComponentsList);
                }
                finally
                {
                    CFormProcFactory.FreeFormProcFactory(formProcFactory);
                }
            }

            // This check comes after the factory branch, so a null pt with no factory still
            // throws, from inside the nested call.
            if (pt == null)
                throw new ArgumentNullException("pt");

            // Errors already recorded on the template are copied into the result unchanged, and no
            // parse item is built.
            if (pt.HasErrors)
            {
                tr = new TranslationResult();
                tr.Errors.AddRange(pt.Errors);
                return tr;
            }

            // Any exception from ToParseItem is turned into a single ErrorInfo holding its
            // message, so the caller receives a result instead of an exception.
            try
            {
                pi = pt.ToParseItem(formProcFactory);
            }
            catch (Exception ex)
            {
                tr = new TranslationResult();
                tr.Errors.Add(new ErrorInfo("Failed to create parse item: " + ex.Message));
                return tr;
            }

            // Each call uses a new parser instance with its own streams and stacks.
            TranslateToJavascriptParser ttjp = new TranslateToJavascriptParser();
            // Options start empty and gain only UsePrettyFormatting, and only when the template
            // requests it.
            TranslationOptions to = TranslationOptions.NoTranslationOptions;

            if (pt.UsePrettyFormatting)
                to |= TranslationOptions.UsePrettyFormatting;

            // tr is filled through the out parameter, and emittedComponentsList is passed through
            // unchanged.
            ttjp.TranslateTemplate(pi, to, out tr, emittedComponentsList);

            return tr;
        }

        /************************* protected/internal methods and properties ****************************/

        protected override void InitParser()
        {
            // Base initialization must run first; after it, the component and method streams start
            // one block level in.
            base.InitParser();
            _compStrm.SetBlockIndent(1);
            _methodStrm.SetBlockIndent(1);
        }

        protected override void CleanupParser()
        {
            // Adds nothing to the base cleanup.
            base.CleanupParser();
        }

        protected override void OnBeginParseTemplateField()
        {
            // The component queue and its companion set are emptied at the start of each template
            // field, so the queue holds only what that field adds before OnEndParseTemplateField
            // flushes it.
            _compQ.Clear();
            _compQset.Clear();
        }

        protected override void OnEndParseTemplateField(Token fieldToken)
        {
            // Writes out the components queued while translating the field that just ended.
            EmitQueuedComponents();
        }

        // parse the EvmeDex Platform template that has been loaded into "tmplParseItem"
        // parses top-level interview-initiating script and text, and translates any
        // fields it encounters (e.g., insert fields, ask fields, paranum fields) into
        // their JavaScript equivalents--calls parseText to handle (and translate) anything
        // that's not within a field; returns true on success, false on failure
        protected override bool ParseTemplate(TmplParseItem tmplParseItem, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
        {
            // Output is opened here. EndEmitting near the end is reached only if parsing is still
            // going.
            BeginEmitting();

            // The interview parse item is optional. Without it, no Interview function is written
            // and only TemplateInterview is produced.
            InterviewParseItem iparseItem = tmplParseItem.GetInterviewParseItem();

            if (iparseItem != null)
            {
                // Opens "Interview:function(){". It is closed with RB_COMMA ("},"), so the
                // function is written as one member of a comma-separated list.
                _invStrm.Append("Interview:function()", NEWL());
                _invStrm.Append(BeginBlock("{"));

                Component comp = iparseItem.GetOverrideComponent();

                if (comp == null)
                    comp = iparseItem.GetItemComponent();

                // An override component takes precedence over the item component. The pushed
                // context is popped on both the error and success paths here.
                if (ContParsing() && comp != null && PushTemplatePropertyParseContext("(CUSTOM_INTERVIEW)"))
                {
                    // contextPopped prevents a second PopParseContext after the parameter-error
                    // branch has already popped the context. The pop there also happens before
                    // CheckIfError runs.
                    bool contextPopped = false;
                    ProcessComponentReference(comp);

                    // Only computed variables are checked, because the emitted call
                    // this.<name>_Script() passes no arguments.
                    if (comp.CompType == CompType.compVarType)
                    {
                        if (((ComputedVariable)comp).HasParameters())
                        {
                            SetError(Resources.DA_COMP_NO_PARAMS_EXPECTED, NO_SCANNER_POS, comp.Name);
                            PopParseContext();
                            contextPopped = true;
                            CheckIfError();
                        }
                    }

                    if (!contextPopped)
                        PopParseContext();
                }

                // The script call is emitted only when a component was found.
                if (ContParsing() && comp != null)
                {
                    // The script call is wrapped in $.PsU() and $.PpU(), the same pair placed
                    // around every script call and IF condition in this file.
                    _invStrm.Append("$.PsU();", NEWL());
                    _invStrm.Append("this.", EscapeIdent(comp.Name), "_Script();", NEWL());
                    _invStrm.Append("$.PpU();", NEWL());
                }

                // Components queued while the interview component was resolved are written inside
                // the Interview block, before it is closed.
                EmitQueuedComponents();

                // If parsing has failed, the block is left unclosed; EndEmitting is skipped in
                // that case too.
                if (ContParsing())
                {
                    _invStrm.Append(EndBlock(RB_COMMA));
                    _invStrm.Append(NEWL());
                }
            }

            if (ContParsing())
            {
                // The TemplateInterview body holds, in order: local variables, an optional
                // language setting, the translated template body, and then optional title and PDF
                // script calls.
                _invStrm.Append("TemplateInterview:function()", NEWL());
                _invStrm.Append(BeginBlock("{"));

                EmitLocalVariables(null);
                _invStrm.Append(NEWL());

                // The null-conditional chain leaves locale null if any link is missing. A blank or
                // unrecognised locale emits no language call at all.
                string locale = _parseItem?.TemplateContext?.TemplateProperties?.InterviewLocale;
                if (!string.IsNullOrWhiteSpace(locale) && Lang.TryGetLangInfo(locale, out var langCode, out var langInfo))
                {
                    char thousandsSep = langInfo._thousandsSep;
                    char decimalPoint = langInfo._decimalPoint;
                    string dateEntry = langInfo._defaultDateEntryFormat;
                    // The id from the language info replaces the locale text exactly as it was
                    // written in the template properties.
                    locale = langInfo._id;
                    EmitSetLng(locale, thousandsSep, decimalPoint, dateEntry);
                }

                // The base parse walks the template body and calls the field and text overrides
                // below. They append to _invStrm between the language setup and the closing brace.
                base.ParseTemplate(tmplParseItem, parsePurpose);

                // The document-title computation is called after the body, only when it is enabled
                // and the file is not an HDTMPL. Only a text-valued computed variable without
                // parameters is called; any other match, or no match, emits nothing and records no
                // error.
                if (ContParsing() &&
                    tmplParseItem != null &&
                    tmplParseItem.TemplateProperties != null &&
                    tmplParseItem.TemplateProperties.UseDocumentTitleComputation &&
                    Util.GetFileType(tmplParseItem.TemplateContext.FilePath) != FileType.HDTMPL)
                {
                    string titleCompName = tmplParseItem.TemplateProperties.DocumentTitleComputation;

                    if (!string.IsNullOrEmpty(titleCompName))
                    {
                        if (tmplParseItem.ComponentContext.FindComponent(titleCompName, CompMask.M_COMPUTED_VAR) is ComputedVariable
                            titleComp &&
                            titleComp.ResultType == Ans.ValType.Text &&
                            !titleComp.HasParameters())
                        {
                            _invStrm.Append("$.PsU();", NEWL());
                            _invStrm.Append("this.", EscapeIdent(titleComp.Name), "_Script();", NEWL());
                            _invStrm.Append("$.PpU();", NEWL());
                        }
                    }
                }

                // The PDF condition is checked only for HDPKG files whose decision is Condition. A
                // parameterless true/false computation runs as a script. A true/false variable is
                // passed by name to $.Mrg. Anything else emits nothing.
                if (ContParsing() &&
                    tmplParseItem != null &&
                    tmplParseItem.TemplateProperties != null &&
                    tmplParseItem.TemplateProperties.OutputAsPDFDecision == ConvertToPDFDecision.Condition &&
                    Util.GetFileType(tmplParseItem.TemplateContext.FilePath) == FileType.HDPKG)
                {
                    string pdfCompName = tmplParseItem.TemplateProperties.OutputAsPDFCondition;

                    if (!string.IsNullOrEmpty(pdfCompName))
                    {
                        if (tmplParseItem.ComponentContext.FindComponent(pdfCompName, CompMask.M_TRUE_FALSE_VAR | CompMask.M_COMPUTED_VAR) is Component
                            pdfComp)
                        {
                            if (pdfComp is ComputedVariable computedVariable &&
                                computedVariable.ResultType == Ans.ValType.TrueFalse &&
                                !computedVariable.HasParameters())
                            {
                                _invStrm.Append("$.PsU();", NEWL());
                                _invStrm.Append("this.", EscapeIdent(computedVariable.Name), "_Script();", NEWL());
                                _invStrm.Append("$.PpU();", NEWL());
                            }
                            else if (pdfComp is TrueFalseVariable tf)
                            {
                                _invStrm.Append("$.Mrg(\"", EscapeName(tf), "\");", NEWL());
                            }
                        }
                    }
                }

                // Closes TemplateInterview with "},", the same way Interview is closed.
                _invStrm.Append(EndBlock(RB_COMMA));
                _invStrm.Append(NEWL());
            }

            if (ContParsing())
                EndEmitting();

            // Success is judged only by whether an error was recorded.
            return !ErrorSet();
        }

        // used when there is no template available--parses an arbitrary component
        protected override void OnParseCompItem(Component comp, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
        {
            // Used when there is no template. The reference is recorded before validation, so a
            // computation that is then rejected has still gone through ProcessComponentReference.
            ProcessComponentReference(comp);

            if (comp != null && comp.CompType == CompType.compVarType)
            {
                // A parameterized computation records an error and returns before BeginEmitting,
                // so no output is started.
                if (((ComputedVariable)comp).HasParameters())
                {
                    SetError(Resources.DA_COMP_NO_PARAMS_EXPECTED, NO_SCANNER_POS, comp.Name);
                    return;
                }
            }

            BeginEmitting();

            // Only an Interview function is produced on this path; TemplateInterview is not
            // written.
            _invStrm.Append("Interview:function()", NEWL());
            _invStrm.Append(BeginBlock("{"));

            _invStrm.Append("$.PsU();", NEWL());
            _invStrm.Append("this.", EscapeIdent(comp.Name), "_Script();", NEWL());
            _invStrm.Append("$.PpU();", NEWL());

            // Queued components are flushed inside the Interview block, before its closing "},".
            EmitQueuedComponents();

            _invStrm.Append(EndBlock(RB_COMMA));
            _invStrm.Append(NEWL());

            if (ContParsing())
                EndEmitting();
        }

        protected override string ParseText(string text, BoolRef dotCmdParsed = null, bool convertParaMarks = true)
        {
            // Save and restore the _marker field because ParseText is occasionally called recursively,
            // such as when we process text within table cells. Otherwise, the _marker used in the
            // while loop below gets set to null when we should actually be reusing the same marker
            // to track off the text.

            IFormMarker savedMarker = _marker;
            string result = base.ParseText(text, dotCmdParsed, convertParaMarks);
            _marker = savedMarker;
            return result;
        }

        protected override void ParseTextFields(BoolRef escapedFieldMarkerParsed = null)
        {
            // The cast assumes a text form processor and throws InvalidCastException for any other
            // kind.
            ITextFormProc tfp = (ITextFormProc)_formProc;
            TEXT_CODE tc;
            char ch;

            // Codes are read one at a time until end of text or until parsing stops. Only
            // field-begin codes lead to work; every other code is passed over.
            tc = tfp.ReadNextCode(out ch);

            while (ContParsing() && tc != TEXT_CODE._EOF)
            {
                if (tc == TEXT_CODE._BF)
                {
                    if (tfp.PeekAtNextCode() == TEXT_CODE._BF)
                    {
                        // since the {{ was skipped over by the above call to ReadNextCode
                        // we know that there is precisely one unmatched instance of {{ in
                        // source document from the beginning of the line all the way to
                        // the TEXT_CODE._BF text code we just received--we inform
                        // our caller so that correct line ending decisions are made
                        if (escapedFieldMarkerParsed != null)
                            escapedFieldMarkerParsed.Value = true;

                        tfp.ReadNextCode(); // skip over it
                    }
                    else
                    {
                        string tokenSource;

                        tfp.ReadPrevCode(); // back up so parser sees it
                        
                        // If the field text cannot be read, the processor's error text is
                        // recorded, and the loop goes on to the next code while ContParsing
                        // allows.
                        if (!tfp.GetFieldText(out tokenSource))
                        {
                            SetError(tfp.GetErrorText(), GetTokenRange());
                        }
                        else
                        {
                            ParseContext pc = GetTopParseContext();

                            // The top parse context, if there is one, is told that a script begins
                            // before the field is scanned. It is told the script ended only if
                            // parsing is still going afterwards.
                            if (pc != null)
                                pc.OnBeginScript();

                            // The field text becomes the scanner source and its first token is
                            // read before OnBeginParseTextField. That token is what IsTokenDotCmd
                            // looks at.
                            SetScanSourceText(tokenSource);
                            GetNextToken(true);
                            OnBeginParseTextField();

                            try
                            {
                                // A division by zero raised while translating the field becomes a
                                // recorded error instead of escaping. OnEndParseTextField still
                                // runs afterwards.
                                TextField();
                            }
                            catch (EVMEDEX_DIVZERO)
                            {
                                SetError(Resources.FP_ZERO_DIVIDE, GetTokenRange());
                            }

                            OnEndParseTextField();

                            pc = GetTopParseContext();

                            if (ContParsing() && pc != null)
                                pc.OnEndScript();
                        }
                    }
                }

                tc = tfp.ReadNextCode(out ch);
            }
        }

        protected override bool OnBeginParseText()
        {
            if (base.OnBeginParseText())
            {
                // The marker is placed at the current position and marks where not-yet-emitted
                // text starts. It is freed and cleared in OnEndParseText.
                _marker = _formProc.AllocMarker();

                if (_marker != null)
                {
                    _formProc.GetPos(_marker);
                    return true;
                }

                // A null marker is reported as out of memory, and the method returns false.
                SetError(Resources.OUT_OF_MEMORY, NO_SCANNER_POS);
            }

            return false;
        }

        protected override void OnEndParseText()
        {
            // since there cannot be a field crossing template boundaries
            // we know that there must be some amount of text between the
            // current marker position and the end of the text; we just
            // have to convert it to the approriate Javascript and then
            // append that Javascript to the invocation stream being built
            string text;

            ((ITextFormProc)_formProc).ReadTextFromPosToCurPos(out text, _marker);

            // An empty remainder emits nothing. Otherwise the text, with control characters
            // escaped, is written as one sb.push call.
            if (text.Length > 0)
                _invStrm.Append("sb.push(\"", EscapeControlCharacters(text), "\");", NEWL());

            // Freeing and clearing the marker here matches the allocation made in
            // OnBeginParseText.
            _formProc.FreeMarker(_marker);
            _marker = null;

            base.OnEndParseText();
        }

        protected override void OnBeginParseTextField()
        {
            // if we're parsing a field hidden within a dot command, just move to the field end;
            // otherwise, first translate any of the text before the field start
            
            if (IsTokenDotCmd())
            {
                ((ITextFormProc)_formProc).MoveToFieldEnd();
                return;
            }

            // Text from the marker up to the start of the field is emitted first. The processor
            // then moves past the field and the marker is reset there, so the next text span
            // begins after the field.
            string text;

            ((ITextFormProc)_formProc).ReadTextFromPosToCurPos(out text, _marker);

            if (text.Length > 0)
                _invStrm.Append("sb.push(\"", EscapeControlCharacters(text), "\");", NEWL());

            ((ITextFormProc)_formProc).MoveToFieldEnd();
            _formProc.GetPos(_marker);
        }

        /**************************************** parse field methods ***************************************/

        protected override void AskField()
        {
            // ASK translation is handed entirely to EmitAsk.
            EmitAsk();
        }

        protected override void AssembleField()
        {
            EmitAssemble();
        }

        protected override void DecrementField()
        {
            // Increment and decrement fields share EmitIncrementDecrement.
            EmitIncrementDecrement();
        }

        protected override void IfField()
        {
            // The condition is evaluated into CondResult inside a $.PsU()/$.PpU() pair. Two nested
            // blocks follow: "if(CondResult!==null){" and "if(CondResult){". A null result
            // therefore skips the whole chain, including any ELSE, because the ELSE also sits
            // inside the outer null-check block.
            _invStrm.Append("$.PsU();", NEWL());
            _invStrm.Append(CondResult, "=");

            GetNextToken(true);

            Ans.ValType tt = EmitExpression(Ans.ValType.TrueFalse);

            if (tt != Ans.ValType.TrueFalse && tt != Ans.ValType.Undefined)
                return;

            _invStrm.Append(";", NEWL());
            _invStrm.Append("$.PpU();", NEWL());

            _invStrm.Append("if(", CondResult, "!==null)", NEWL());
            _invStrm.Append(BeginBlock("{"));

            _invStrm.Append("if(", CondResult, ")", NEWL());
            _invStrm.Append(BeginBlock("{"));

            // The 2 records how many braces this IF has opened, which is the number EndIfField
            // must close.
            _ifBlockStack.Push(2);
        }

        protected override void ElseIfField()
        {
            // Closes the current truth block, opens an else block, and evaluates the new condition
            // inside it with the same null-check and truth nesting. Each ELSE IF keeps one extra
            // brace open overall but adds 2 to the count, which stays correct because the brace it
            // closes is replaced by the else brace. For example, IF followed by two ELSE IFs
            // leaves 6 braces for EndIfField to close.
            _invStrm.Append(EndBlock("}"));
            _invStrm.Append("else", NEWL());
            _invStrm.Append(BeginBlock("{"));

            _invStrm.Append("$.PsU();", NEWL());
            _invStrm.Append(CondResult, "=");

            GetNextToken(true);

            Ans.ValType tt = EmitExpression(Ans.ValType.TrueFalse);

            if (tt != Ans.ValType.TrueFalse && tt != Ans.ValType.Undefined)
                return;

            _invStrm.Append(";", NEWL());
            _invStrm.Append("$.PpU();", NEWL());

            _invStrm.Append("if(", CondResult, "!==null)", NEWL());
            _invStrm.Append(BeginBlock("{"));

            _invStrm.Append("if(", CondResult, ")", NEWL());
            _invStrm.Append(BeginBlock("{"));

            _ifBlockStack.Push(_ifBlockStack.Pop() + 2);
        }

        protected override void ElseField()
        {
            // Replaces the innermost open block with an else block, so the number of open braces
            // stays the same and the count on _ifBlockStack needs no change.
            _invStrm.Append(EndBlock("}"));
            _invStrm.Append("else", NEWL());
            _invStrm.Append(BeginBlock("{"));
            
            GetNextToken(true);
        }

        protected override void EndIfField()
        {
            // Pops the count pushed by IfField, plus any added by ElseIfField, and closes exactly
            // that many braces.
            int depth = _ifBlockStack.Pop();

            for (int i = 0; i < depth; i++)
                _invStrm.Append(EndBlock("}"));

            GetNextToken(true);
        }

        protected override void IncrementField()
        {
            EmitIncrementDecrement();
        }

        protected override void InsertField()
        {
            // INSERT translation is handed entirely to EmitInsert.
            EmitInsert();
        }

        protected override void EndInsertField()
        {
            // not interested in this one
        }

        protected override void PlayField()
        {
            // PLAY fields are always rejected with CPT_NOT_ALLOWED_IN_SERVER.
            SetError(Resources.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), Resources.PLAY_FIELDS);
        }

        protected override void SetField()
        {
            // SET translation is handed entirely to EmitSet.
            EmitSet();
        }

        protected override void LanguageField()
        {
            // Skips the LANGUAGE keyword so that _token holds the first argument.
            GetNextToken(true);

            bool oldFormatLang = false;
            char THOUSANDS_SEP = (char)0;
            char DECIMAL_POINT = (char)0;
            string DEFAULT_DATE_FORMAT = null;
            string s;

            // check for old LANG code giving the thousands separator and decimal point
            if (_token == Token.textTkn)
            {
                // A two-character text token with at least one non-letter, such as ".,", is an old
                // code: thousands separator first, decimal point second, here '.' and ','. Two
                // letters fall through to the language list instead.
                s = GetTokenText();

                if (s.Length == 2)
                {
                    if (!Util.IsAsciiLetter(s[0]) || !Util.IsAsciiLetter(s[1]))
                    {
                        THOUSANDS_SEP = s[0];
                        DECIMAL_POINT = s[1];
                        oldFormatLang = true;
                        GetNextToken(true);
                    }
                }
            }

            // "ENU" becomes the ENG token so that it reaches the language case list below.
            if (_token == Token.identTkn && GetTokenText() == "ENU")   // ENU is an alias for ENG
                _token = Token.engTkn;

            switch (_token)
            {
                case Token.defaultTkn:
                {
                    // DEFAULT is not allowed after an old code. On its own it emits
                    // $.SetLng(null).
                    if (oldFormatLang)
                    {
                        SetError(Resources.AD_OLD_LANG_CODE_EXPECTED, GetTokenRange());
                        return;
                    }

                    _invStrm.Append("$.SetLng(null);", NEWL());
                    GetNextToken(true);
                    return;
                }
                case Token.textTkn:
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
                {
                    // modifies DECIMAL_POINT and THOUSANDS_SEP
                    if (oldFormatLang && _token == Token.textTkn)
                    {
                        SetError(Resources.AD_OLD_LANG_CODE_EXPECTED, GetTokenRange());
                        return;
                    }

                    string LangCode = GetTokenText();
                    LanguageCode newLang;

                    if (Lang.TryGetLangInfo(LangCode, out newLang, out LangInfo langInfo))
                    {
                        // Separators and date format come from the language info only for a
                        // custom language (a culture name with no language code) without an old
                        // code. Otherwise zero chars and null are passed unless the old code
                        // supplied separators.
                        if (!oldFormatLang && newLang == LanguageCode.noLanguage)
                        {
                            THOUSANDS_SEP = langInfo._thousandsSep;
                            DECIMAL_POINT = langInfo._decimalPoint;
                            DEFAULT_DATE_FORMAT = langInfo._defaultDateFormat;
                        }

                        // A custom language keeps the culture name of its language info; other
                        // languages use their canonical id.
                        LangCode = newLang != LanguageCode.noLanguage ? Lang.GetLangID(newLang) : langInfo._id;
                        // For example, the old code ".," followed by ENG passes '.', ',' and a
                        // null date format, with the id taken from GetLangID.
                        EmitSetLng(LangCode, THOUSANDS_SEP, DECIMAL_POINT, DEFAULT_DATE_FORMAT);

                        GetNextToken(true);
                        return;
                    }

                    // A code that Lang does not recognise is reported with the code as it was
                    // written.
                    SetError(Resources.AD_UNKNOWN_LANG_CODE, GetTokenRange(), LangCode);
                    return;
                }
            }

            // Any other token ends up here: end of source means the code is missing, and anything
            // else is a bad code.
            SetError(_token == Token.endOfSrcTkn ? Resources.AD_MISSING_LANG_CODE : Resources.AD_BAD_LANG_CODE, GetTokenRange());
        }

        // parse a backwards-compatible component name; returns a component pointer
        private Component ParseRepeatComponent(Component topRptComp)
        {
            // Inside a script, a script parameter or local variable cannot be the repeated
            // component.
            if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext())
            {
                // don't allow params
                if (_scriptComp.IsLocalName(GetTokenText(), out bool isParam, out _))
                {
                    SetError(isParam ? Resources.DA_NO_PARAMS_EXPECTED : Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                    return null;
                }
            }
            
            // A column of the option source component cannot be repeated either.
            if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext())
            {
                // don't allow columns
                if (_optSrcComp.IsLocalName(GetTokenText(), out _))
                {
                    SetError(Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                    return null;
                }
            }

            // The name is looked up against every repeatable kind of component. A null result is
            // returned as it is.
            Component comp = ParseComponent(CompMask.M_ALL_REPEAT_CONTEXTS);

            if (comp != null)
            {
                ProcessComponentReference(comp);

                // Database components are rejected for this output with CPT_NOT_ALLOWED_IN_SERVER.
                if (comp.CompType == CompType.dataBaseType)
                {
                    SetError(Resources.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), Resources.DATABASE_COMPONENTS);
                    return null;
                }

                if (comp.CompType == CompType.variableListType &&
                    ((Dialog)comp).RepeatType != RepeatType.Series &&
                    ((Dialog)comp).RepeatType != RepeatType.Series)
                {
                    SetError(Resources.DA_VARLIST_NOT_REPEATED, GetTokenRange(), comp.Name);
                    return null;
                }

                // A component that is already on the repeat stack would repeat inside itself, so
                // it is refused.
                if (RepeatStackContains(comp))
                {
                    SetError(Resources.DA_NO_NESTED_REPEAT_WITHIN_ITSELF, GetTokenRange(), comp.Name);
                    return null;
                }
                
                // When this repeat is nested inside a repeated dialog, the new component must be
                // one of that dialog's nested repeat dialogs.
                if (topRptComp is Dialog topRptDlg && !HasAsNestedRepeatDlg(topRptDlg, comp))
                {
                    SetError(Resources.DA_VARLIST_NO_MATCH_REP, GetTokenRange(), comp.Name, topRptDlg.Name);
                    return null;
                }

                // Only a component that passes every check is stored as the top of the repeat
                // stack.
                SetTopRepeatComponent(comp);
            }

            return comp;
        }

        protected override bool RepeatField()
        {
            // remember repeat parent in repeat stack
            Component rptParent = GetRepeatStackDepth() > 0 ? GetTopRepeatComponent() : null;

            // PushRepeat adds the stack level before the component is known. ParseRepeatComponent
            // fills it through SetTopRepeatComponent, and EndRepeatField pops it.
            if (PushRepeat())
            {
                // skip over the "Repeat" token
                GetNextToken(true);

                // and now we parse the component
                Component comp = ParseRepeatComponent(rptParent);

                if (comp != null)
                {
                    // For the outermost repeat of an auxiliary-only template that names a
                    // RepeatContext, the repeated dialog must be that context or be nested within
                    // it. If the context is not a repeated dialog, the check is skipped.
                    if (!IsTranslatingPart() && 
                        _parseItem.IsTemplateItem() && 
                        GetRepeatStackDepth() == 1 && 
                        _parseItem.TemplateProperties.AuxiliaryTemplateOnly &&
                        !String.IsNullOrEmpty(_parseItem.TemplateProperties.RepeatContext))
                    {
                        // we're in an auxiliary template; check that our repeat var is the same as
                        // the one specified by the RepeatContext template prop, or that our repeat
                        // var is in the repeat chain of that repeat var
                        Component rptContext = GetComponent(_parseItem.TemplateProperties.RepeatContext, CompMask.M_ALL_REPEAT_CONTEXTS);

                        if (rptContext != null && rptContext is Dialog rptContextDlg && rptContextDlg.IsRepeated)
                        {
                            if (!HasAsNestedRepeatDlg(rptContextDlg, comp))
                            {
                                SetError(Resources.DA_VARLIST_NO_MATCH_REP, GetTokenRange(), comp.Name, rptContextDlg.Name);
                                return false;
                            }
                        }
                    }

                    GetNextToken(true);

                    // optional format spec follows
                    HDStringTable formatInfo = new HDStringTable();

                    // Nothing below is emitted unless ParseFormat succeeds.
                    if (ParseFormat(Ans.ValType.Repeat, formatInfo, out _))
                    {
                        #region break out the format info

                        // formatInfo[0] is the output format, formatInfo[1] and formatInfo[2] are
                        // the optional sort keys (prefixed by the sort order), formatInfo[3] is the
                        // filter variable

                        _invStrm.Append("$.Ask(\"", EscapeName(comp), "\",true);", NEWL());
                        // Emits $.Ask for the component, then $.PsR with: the name, the output
                        // format, two key/order pairs, the filter name, and a flag that is true
                        // only when formatInfo[4] is "S".
                        _invStrm.Append("$.PsR(\"", EscapeName(comp), "\",\"", EscapeControlCharacters(formatInfo[0]), "\",");

                        for (int i = 1; i <= 2; i++)
                        {
                            if (string.IsNullOrEmpty(formatInfo[i]))
                            {
                                _invStrm.Append("\"\",\"N\",");
                            }
                            else
                            {
                                // The first character of a sort key is its order and the rest is
                                // the key name. For example, ">Name" emits "Name","A", any other
                                // order character gives "D", and an empty slot emits "","N".
                                string f = formatInfo[i].Substring(1, formatInfo[i].Length - 1);
                                _invStrm.Append("\"", EscapeControlCharacters(f), "\",\"");

                                string sortOrder = formatInfo[i].Substring(0, 1);
                                _invStrm.Append(sortOrder == ">" ? "A\"," : "D\",");

                                ProcessComponentReference(GetComponent(f, CompMask.M_VARIABLE_LIST | CompMask.M_ALL_VARIABLES));
                            }
                        }

                        string filterVarName = formatInfo[3];
                        _invStrm.Append("\"", EscapeControlCharacters(filterVarName), "\",", formatInfo[4] == "S" ? "true" : "false", ");", NEWL());

                        // The $.PsR call is already written when the filter is checked. A valid
                        // filter is a true/false variable, a parameterless true/false computation,
                        // or a single-select variable whose ValType is TrueFalse.
                        if (!string.IsNullOrEmpty(filterVarName))
                        {
                            Component filterVar = GetComponent(filterVarName, CompMask.M_TRUE_FALSE_VAR | CompMask.M_COMPUTED_VAR | CompMask.M_SINGLE_SELECT_VAR);
                            ProcessComponentReference(filterVar);

                            if (filterVar == null)
                            {
                                SetError(Resources.DA_COMP_NOT_FOUND, GetTokenRange(), filterVarName);
                            }
                            else
                            {
                                if (filterVar.CompType == CompType.compVarType && (((ComputedVariable)filterVar).HasParameters() || filterVar.ValType != Ans.ValType.TrueFalse))
                                {
                                    SetError(Resources.DA_BAD_FILTER, GetTokenRange());
                                }
                                else if (filterVar.CompType == CompType.singleSelectVarType && filterVar.ValType != Ans.ValType.TrueFalse)
                                {
                                    SetError(Resources.DA_BAD_FILTER_VAR, GetTokenRange());
                                }
                            }
                        }

                        #endregion

                        #region translate repeat body

                        // When the repeat is inside component text, $.ApPre(sb) is emitted before
                        // the loop. EndRepeatField adds the matching $.ApInt(sb) and $.ApPst(sb).
                        if (IsParsingComponentText())
                            _invStrm.Append("$.ApPre(sb);", NEWL());

                        // The loop runs while $.TRN() is less than or equal to $.TRC().
                        // EndRepeatField places $.IcR() at the end of the loop body and emits
                        // $.PpR() after it.
                        _invStrm.Append("while($.TRN()<=$.TRC())", NEWL());
                        _invStrm.Append(BeginBlock("{"));

                        // In a text table, the search for a matching END REPEAT in the same cell
                        // starts from a saved position, which is restored afterwards. If no match
                        // is found, the processor first steps past the repeat field and then
                        // inserts an END REPEAT at the end of the row and sets HasRowRepeat.
                        if (_formProc.InTable() && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
                        {
                            ITextFormProc tfp = (ITextFormProc)_formProc;

                            IFormMarker fm = tfp.AllocMarker();
                            tfp.GetPos(fm);
                            bool b = FindMatchingEndRepeatInTableCell();
                            tfp.SetPos(fm);
                            tfp.FreeMarker(fm);
                            tfp.GetNextField(); // skip over the repeat field

                            if (!b)
                            {
                                tfp.InsertFieldAtEndOfRow("END REPEAT");
                                HasRowRepeat = true;
                            }
                        }

                        #endregion
                    }
                }
            }

            // This path returns true; every failure other than a RepeatContext mismatch is
            // reported only through SetError.
            return true;
        }

        protected override void NextField()
        {
            // not needed in the Javascript case
        }

        protected override void EndRepeatField()
        {
            // IsParsingComponentText is read once, so that $.ApInt and $.ApPst are emitted
            // together or not at all.
            bool parsingComponentText = IsParsingComponentText();

            if (parsingComponentText)
                _invStrm.Append("$.ApInt(sb);", NEWL());

            _invStrm.Append("$.IcR();", NEWL());
            _invStrm.Append(EndBlock("}"));

            if (parsingComponentText)
                _invStrm.Append("$.ApPst(sb);", NEWL());

            _invStrm.Append("$.PpR();", NEWL());

            // The token after END REPEAT is read before the repeat level is popped.
            GetNextToken(true);
            PopRepeat();
        }

        protected override void ParaNumField()
        {
            // currently not used in the EvmeDex Platform translation environment--but allow skipping past for robustness ...
            GetNextToken(true);
            // Skips the rest of the field text without emitting anything.
            ScanToFieldEnd();
        }

        protected override void SpanField()
        {
            //
            // the field text in this case will always be of the form "<<Span COMPONENT_NAME>>"
            // which is the way user-defined regions (e.g. named ranges) are defined for SRX
            // and DOCX documents. The EvmeDex Platform will ignore these - all they did was
            // define a "region" within the document. Since they have no effect within the
            // EvmeDex Platform, we will merely parse the field text, then skip until the
            // next field.
            //
            GetNextToken(true);	// skip the "Span"
            
            // check for bad syntax
            if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext())
            {
                if (_scriptComp.IsLocalName(GetTokenText(), out bool isParam, out _))
                {
                    SetError(isParam ? Resources.DA_NO_PARAMS_EXPECTED : Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                    return;
                }
            }
            
            if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext())
            {
                if (_optSrcComp.IsLocalName(GetTokenText(), out _))
                {
                    SetError(Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                    return;
                }
            }

            // Only a text variable name is accepted. If none is found, no further token is read
            // here.
            if (ParseComponent(CompMask.M_TEXT_VAR) != null)
                GetNextToken(true);
        }

        // covers "<<End Span COMPONENT_NAME>>" annotations found in .AC files (e.g. produced by the 11.3 parser)
        protected override void EndSpanField()
        {
            // Moves past one token and emits nothing.
            GetNextToken(true);
        }

        protected override void DebugField()
        {
            // no equivalent in Javascript world
            GetNextToken(true);
        }

        /***************************************** private stuff ********************************************/

        private const string LS = "[";
        private const string RS_COMMA = "],";
        /// <summary>
        /// Closes the Interview and TemplateInterview functions with "},", which keeps them written
        /// as comma-separated members.
        /// </summary>
        private const string RB_COMMA = "},";
        private const string RB_SEMICOLON = "};";
    }
}
