/*
 * Runs server-side document assembly as a sealed EvaluationParser subclass. Assemble copies its
 * arguments into instance fields, restores any repeat state in progress and decides whether to
 * emit merge spans, text spans and markup. It then runs the inherited ParseItem and returns
 * success along with the computed document title and the output-as-PDF flag. During the parse the
 * base parser calls back into the overrides here: OnEndParseTemplate evaluates the title and PDF
 * computations, the insert and ASSEMBLE handlers resolve file paths and record them in
 * caller-supplied collections, and value lookups mark unanswered variables. Interactive-only
 * statements are rejected with a keyword error, and since each Assemble call overwrites the shared
 * fields, they describe only the current run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Parser.Properties;

namespace EvmeDex.Core.Assembler.Parsers
{
    internal sealed class ServerParser : EvaluationParser
    {
        /// <summary>
        /// Bitmask of component types whose unanswered values may be recorded; MarkVariable ANDs a
        /// variable's type mask with it, so any overlapping bit qualifies.
        /// </summary>
        private const CompMask MarkableVariables = (CompMask)0x20001E1F;

        /// <summary>
        /// Caller-owned collection of marks. When it is null, MarkVariable returns at once and
        /// PushRepeatLevel skips its extra reads, so marking is off.
        /// </summary>
        private MarkedVariables _markedVars;
        /// <summary>
        /// Receives the resolved path of each generic file inserted through InsertGenericFile; when
        /// it is null the paths are not collected.
        /// </summary>
        private HDStringTable _insertPaths;
        /// <summary>
        /// Receives one HDContext for each evaluated ASSEMBLE instruction; when it is null,
        /// ParseAssemble still reads the path token but records nothing.
        /// </summary>
        private ICollection<HDContext> _assemblePaths;
        /// <summary>
        /// Left null unless the document title computation yields non-empty text; Assemble resets
        /// it for every call.
        /// </summary>
        private string _docTitle;
        /// <summary>
        /// Reset to false for each call and set only by the clause-file PDF decision in
        /// OnEndParseTemplate.
        /// </summary>
        private bool _outputAsPDF;
        private IList<RepeatContext> _repeatContext;
        /// <summary>
        /// Holds components added through AddShadowComponent and searched by GetShadowComponent;
        /// CleanupParser empties it, so shadow components do not outlive one parse.
        /// </summary>
        private ComponentCollection _shadowCompLib;
        private bool _createMergeSpans;
        private bool _createTextSpans;
        private bool _assembleUsingMarkup;
        private bool _assembleForServerDocPreview;

        /// <summary>
        /// Minutes added to UTC in GetLocalizedDateTime, so an offset of -300 yields UTC minus five
        /// hours.
        /// </summary>
        private int _utcOffsetInMinutes;

        // constructor
        internal ServerParser()
        {
            _shadowCompLib         = new ComponentCollection();
            _createMergeSpans      = false;
            _createTextSpans      = false;
            _assembleUsingMarkup   = false;
            _assembleForServerDocPreview = false;
        }

        /// <summary>
        /// Callers must pass a non-null parseItem: only the log call tolerates null, and
        /// TemplateProperties is read unconditionally below. markupDocument takes effect only for
        /// text templates of three specific file types.
        /// </summary>
        internal ParserResult Assemble(CParseItem parseItem,
                                       IAnswerSet answerSet,
                                       ModifiedTextCache modifiedTextCache,
                                       MarkedVariables markedVariables,
                                       HDStringTable insertPaths,
                                       ICollection<HDContext> assemblePaths,
                                       bool markupDocument,
                                       int utcOffsetInMinutes,
                                       IList<RepeatContext> repeatContext)
        {
            // Fresh statistics for this run, cleared again before returning so they never carry
            // over into a later call.
            _stats = new ParserStatistics();
            Logger.Log.ServerParserAssemble(parseItem?.ItemFilePath);

            _markedVars = markedVariables;
            _insertPaths = insertPaths;
            _assemblePaths = assemblePaths;
            _utcOffsetInMinutes = utcOffsetInMinutes;
            _docTitle = null;
            _outputAsPDF = false;
            _repeatContext = repeatContext;

            // A failed restore is only logged, and assembly continues with whatever repeat state
            // the stack holds.
            if (_repeatContext != null)
            {
                // Restore the repeat context.  This must be reestablished if we're restarting a job at a point where there are repeats in progress.
                if (!_pRptDataStack.Restore(_repeatContext, parseItem.ComponentContext.GetEffectiveCollection()))
                    Logger.Log.Error(SubSystem.Parsing, $"Cannot restore repeat context for document {parseItem?.ItemFilePath}");
            }

            // Both span flags are recomputed for each call. For example, MarkAnswerFields true,
            // RemoveHdAnswerMarks false and RemoveEditableTextBookmarks true yields merge spans
            // but no text spans.
            _createMergeSpans = _createTextSpans = false;

            if (parseItem.TemplateProperties.MarkAnswerFields)
            {
                if (!parseItem.TemplateProperties.RemoveHdAnswerMarks)
                {
                    _createMergeSpans = true;
                }

                if (!parseItem.TemplateProperties.RemoveEditableTextBookmarks)
                {
                    _createTextSpans = true;
                }
            }

            _assembleUsingMarkup = false;

            // Markup assembly needs all three conditions: a text template item, a caller request,
            // and a rich text, Word XML template or clause file type.
            if (parseItem.ParseItemType == ParseItemType.TextTmplItem && markupDocument)
            {
                FileType fileType = ((TmplParseItem)parseItem).GetTmplFileType();
                if (fileType == FileType.RichTextTemplate || fileType == FileType.MSWordTemplateX || fileType == FileType.ClauseFile)
                    _assembleUsingMarkup = true;
            }

            // Runs the whole parse; the overrides below are invoked from inside this call, and
            // they fill _docTitle and _outputAsPDF.
            bool bRet = ParseItem(parseItem, answerSet, modifiedTextCache, ParsePurposeType.UndefinedPurpose);

            if (bRet)
            {
                var docName = Path.GetFileName(parseItem.ItemFilePath);

                // Statistics go to the trace output only under the test app, but they are written
                // to the debug log on every successful run.
                if (Util.UsingTestApp)
                    Trace.WriteLine($"Assembly statistics for template file '{docName}':\n{_stats}");

                Logger.Log.Debug(SubSystem.Parsing, "Assembly statistics for template file {fileName}\n{_stats}", docName, _stats);
            }

            _stats = null;

            // The title stays null when no computation produced text.
            return new ParserResult(bRet, _docTitle, _outputAsPDF);
        }

        /// <summary>
        /// Clears marks left from an earlier run so that only variables touched in this parse are
        /// reported.
        /// </summary>
        protected override void InitParser()
        {
            base.InitParser();

            // Clear the marked variables collection
            if (_markedVars != null)
                _markedVars.ClearMarkedVars();
        }

        /// <summary>
        /// The shadow collection is emptied before base cleanup runs.
        /// </summary>
        protected override void CleanupParser()
        {
            // delete the shadow component collection
            _shadowCompLib.ResetCollection();

            base.CleanupParser();
        }
        
        /// <summary>
        /// Runs three stages in order: a dot-command pass for text output, the document title
        /// computation, and the clause-file PDF decision. Each stage runs only while ContParsing()
        /// is still true, so an error in an earlier stage skips the later ones. The base handler
        /// always runs last.
        /// </summary>
        protected override void OnEndParseTemplate()
        {
            // If we're assembling and there was no error above, do additional processing if necessary.
            if (ContParsing() &&
                _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
            {
                ITextFormProc iForm = (ITextFormProc)_formProc;
                // The dot-command pass is needed when text was not fully resolved or when the form
                // processor reports an escaped field marker.
                if(!TextResolved() || iForm.HasEscapedFieldMkr())
                {
                    IDotCmdFormProc pform = iForm.CreateDotCmdFormProc();
                    if(pform != null)
                    {
                        string errorMessage;
                        if(!ParseDotCmds(pform, true, false, out errorMessage))
                        {
                            SetError(errorMessage, NO_SCANNER_POS);
                        }

                        // The dot-command processor is freed whether or not ParseDotCmds
                        // succeeded.
                        iForm.FreeDotCmdFormProc(pform);
                    }
                    else
                    {
                        // A null dot-command processor is reported as an out-of-memory error.
                        SetError(Resources.OUT_OF_MEMORY, NO_SCANNER_POS);
                    }
                }
            }

            // Applies only to the base template itself, not to inserted ones, and never to
            // JavaScript interview files. The context push must succeed, and PopParseContext below
            // balances it even when the name is empty.
            if (ContParsing() && _baseParseItem == _parseItem && _baseParseItem.TemplateProperties != null && _baseParseItem.TemplateProperties.UseDocumentTitleComputation &&  
                Util.GetFileType(_baseParseItem.TemplateContext.FilePath) != FileType.JavaScriptInterviewFile && PushTemplatePropertyParseContext("(DOCUMENT_TITLE_COMPUTATION)"))
            {
                var name = _baseParseItem.TemplateProperties.DocumentTitleComputation;
                if(!string.IsNullOrEmpty(name))
                {
                    // The lookup is limited to computed variables; any other component type with
                    // this name falls through to the error branch.
                    Component comp = _baseParseItem.ComponentContext.FindComponent(name, CompMask.M_COMPUTED_VAR);
                    if(comp != null)
                    {
                        ComputedVariable cv = comp as ComputedVariable;
                        // The title computation must return text and take no parameters; either
                        // violation is reported and the script is not run.
                        if(cv.ResultType != ValType.Text)
                        {
                            var error = string.Format(Resources.DA_COMP_RESULT_TYPE_TEXT_EXPECTED,  name);
                            SetError(error, NO_SCANNER_POS);
                        }
                        else if(cv.HasParameters())
                        {
                            var error = string.Format(Resources.DA_COMP_NO_PARAMS_EXPECTED,  name);
                            SetError(error, NO_SCANNER_POS);
                        }
                        else
                        {
                            Value value = null;
                            // The caller's local values are saved and restored around the script
                            // so the enclosing local scope survives. A new LocalValues is created
                            // only when the computation has parameters or local variables.
                            LocalValues localVals = _localVals;
                            _localVals = cv.HasParameters() || cv.HasLocalVars() ? new LocalValues(cv, true) : null;
                            try
                            {
                                value = Script(cv, ParsePurposeType.ComputationScript);
                            }
                            catch(EVMEDEX_DIVZERO)
                            {
                                SetError(Resources.FP_ZERO_DIVIDE, GetTokenRange());
                            }

                            _localVals = localVals;

                            if (value != null)
                            {
                                if (value.Type() == ValType.Text)
                                {
                                    var docTitle = ((TextValue)value).GetText();
                                    // An empty result leaves _docTitle null rather than setting an
                                    // empty title.
                                    if (!string.IsNullOrEmpty(docTitle))
                                        _docTitle = docTitle;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A second lookup across all component types chooses the error wording: a
                        // component with this name but the wrong type gets the variable token, an
                        // unknown name gets the identifier token.
                        comp = _baseParseItem.ComponentContext.FindComponent(name, CompMask.M_ALL_COMPONENTS);
                        Token token = comp != null ? Token.varTkn : Token.identTkn;
                        var error = BuildSyntaxErrorMsg(token, name) + GetCompExpectedText(CompMask.M_COMPUTED_VAR);
                        SetError(error, NO_SCANNER_POS);
                    }
                }

                PopParseContext();
            }
            
            // The PDF decision is evaluated only for clause files, and only on the base template.
            if (ContParsing() && _baseParseItem == _parseItem && _baseParseItem.TemplateProperties != null &&
                Util.GetFileType(_baseParseItem.TemplateContext.FilePath) == FileType.ClauseFile)
            {
                ConvertToPDFDecision decision = _baseParseItem.TemplateProperties.OutputAsPDFDecision;
                // Only the Condition decision needs evaluation; every other decision maps directly
                // to the flag in the else branch below.
                if (decision == ConvertToPDFDecision.Condition)
                {
                    if (PushTemplatePropertyParseContext("(OUTPUT_AS_PDF_CONDITION)"))
                    {
                        var name = _baseParseItem.TemplateProperties.OutputAsPDFCondition;
                        if (!string.IsNullOrEmpty(name))
                        {
                            // Either a computed variable or a true/false variable may supply the
                            // condition.
                            Component comp = _baseParseItem.ComponentContext.FindComponent(name, CompMask.M_COMPUTED_VAR | CompMask.M_TRUE_FALSE_VAR);
                            if (comp != null)
                            {
                                // Follows the same checks as the title computation, but the result
                                // must be TrueFalse, and any error text is prefixed with the PDF
                                // conversion message.
                                if (comp is ComputedVariable cv)
                                {
                                    if (cv.ResultType != ValType.TrueFalse)
                                    {
                                        var error = Resources.DA_COMP_PDF_CONVERSION + string.Format(Resources.DA_COMP_RESULT_TYPE_TF_EXPECTED, name);
                                        SetError(error, NO_SCANNER_POS);
                                    }
                                    else if (cv.HasParameters())
                                    {
                                        var error = Resources.DA_COMP_PDF_CONVERSION + string.Format(Resources.DA_COMP_NO_PARAMS_EXPECTED, name);
                                        SetError(error, NO_SCANNER_POS);
                                    }
                                    else
                                    {
                                        Value value = null;
                                        LocalValues localVals = _localVals;
                                        _localVals = cv.HasParameters() || cv.HasLocalVars() ? new LocalValues(cv, true) : null;
                                        try
                                        {
                                            value = Script(cv, ParsePurposeType.ComputationScript);
                                        }
                                        catch (EVMEDEX_DIVZERO)
                                        {
                                            SetError(Resources.FP_ZERO_DIVIDE, GetTokenRange());
                                        }

                                        _localVals = localVals;

                                        if (value != null)
                                        {
                                            if (value.Type() == ValType.TrueFalse)
                                                _outputAsPDF = ((TrueFalseValue)value).GetBool();
                                        }
                                    }
                                }
                                else if (comp is TrueFalseVariable tf)
                                {
                                    // Reads the variable at the current repeat indices. Going
                                    // through the GetValueCopy override also marks it if it is
                                    // unanswered, and a non-TrueFalse value leaves _outputAsPDF
                                    // false.
                                    var indexInfo = new RepeatPtrStack();
                                    GetRepeatIndices(tf, indexInfo);
                                    var value = GetValueCopy(tf, indexInfo, AnswerUsage.Referenced);
                                    if (value != null && value.Type() == ValType.TrueFalse)
                                        _outputAsPDF = ((TrueFalseValue)value).GetBool();
                                }
                            }
                            else
                            {
                                comp = _baseParseItem.ComponentContext.FindComponent(name, CompMask.M_ALL_COMPONENTS);
                                Token token = comp != null ? Token.varTkn : Token.identTkn;
                                var error = Resources.DA_COMP_PDF_CONVERSION + BuildSyntaxErrorMsg(token, name) + GetCompExpectedText(CompMask.M_COMPUTED_VAR | CompMask.M_TRUE_FALSE_VAR);
                                SetError(error, NO_SCANNER_POS);
                            }
                        }
                        // Runs whenever the push succeeded, including when the condition name is
                        // empty.
                        PopParseContext();
                    }
                }
                else
                {
                    // Convert sets the flag to true; any other decision besides Condition sets it
                    // to false.
                    _outputAsPDF = decision == ConvertToPDFDecision.Convert;
                }
            }

            base.OnEndParseTemplate();
        }

        // event handling methods
        protected override void OnParseCompItem(Component comp, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
        {
            // comp must be a ComputedVariable, or this cast throws. The script's return value is
            // discarded, and _localVals is restored afterwards just as in OnEndParseTemplate.
            ComputedVariable cv = (ComputedVariable)comp;
            LocalValues localVals = _localVals;
            _localVals = cv.HasParameters() || cv.HasLocalVars() ? new LocalValues(cv, true) : null;
            try
            {
                Script(cv, parsePurpose);
            }
            catch (EVMEDEX_DIVZERO)
            {
                SetError(Resources.FP_ZERO_DIVIDE, GetTokenRange());
            }
            _localVals = localVals;
        }

        protected override Component GetShadowComponent(string compName, CompMask compMask)
        {
            return _shadowCompLib.FindComponent(compName, compMask);
        }

        /// <summary>
        /// pOrigCmpLib is not used; the component goes into the shadow collection and the method
        /// reports success every time.
        /// </summary>
        protected override bool AddShadowComponent(Component comp, ComponentCollection pOrigCmpLib)
        {
            _shadowCompLib.AddComponent(comp);
            return true;
        }
        
        /// <summary>
        /// Returns the flag computed in Assemble from the answer-marking template properties.
        /// </summary>
        protected override bool CreateMergeSpans()
        {
            return _createMergeSpans;
        }

        protected override bool CreateTextSpans()
        {
            return _createTextSpans;
        }

        /// <summary>
        /// Server assembly always asks for the template-assembly form processor mode.
        /// </summary>
        protected override FormProcMode GetFormProcMode()
        {
            return FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY;
        }

        // Not implemented in Server -------------------------

        protected override void PlayField()
        {
            // SetInvalidKeywordError chooses the message by token type, so this statement is
            // reported as an error instead of being executed.
            SetInvalidKeywordError();
        }

        /// <summary>
        /// Dialog scripts are skipped silently rather than reported.
        /// </summary>
        protected override void DialogScript(Dialog varList) { }

        protected override void LimitStatement()
        {
            SetInvalidKeywordError();
        }

        protected override void VariableModifierStatement()
        {
            SetInvalidKeywordError();
        }

        /// <summary>
        /// Validates the reference and rejects switches, then resolves the file against the
        /// directory of the current component file, mapping rich text templates to the Word XML
        /// template extension. An invalid reference or switches return the original path with an
        /// error set, while a missing file returns an empty string.
        /// </summary>
        protected override string ResolveGenericFileInsertPath(string filePath)
        {
            if (!Util.IsValidFileReference(filePath, out string filePathNoSwitches, out string switches, out string errorMessage))
            {
                SetError(errorMessage, GetTokenRange());
                return filePath;
            }

            if (!string.IsNullOrEmpty(switches))
            {
                SetError(Resources.NO_SWITCHES_IN_INSERT, GetTokenRange());
                return filePath;
            }

            HDCmdLine fileName = new HDCmdLine(filePath);
            // The primary component file path is preferred; the pointed-to component file path is
            // used when the primary one is null or empty.
            HDFileName parentFilePath = new HDFileName((!string.IsNullOrEmpty(_parseItem.PrimaryCmpFilePath)) ? _parseItem.PrimaryCmpFilePath : _parseItem.PointedToCmpFilePath);
            // The directory comes from the component file path, so the inserted file name is
            // looked up next to it.
            fileName.SetPath(parentFilePath.GetPath());
            if (Util.GetFileType(fileName) == FileType.RichTextTemplate)
                fileName.SetExtension(Util.GetFileExt(FileType.MSWordTemplateX));

            if (!fileName.Exists())
            {
                // If the file is present on disk but the existence check still failed, the
                // permission message is used instead of the not-found message.
                SetError(!File.Exists(fileName.GetPathAndFileName()) ? Resources.ASM_INSERT_FILE_NOT_EXIST : Resources.ASM_INSERT_FILE_NO_PERMISSION,
                         GetTokenRange(), fileName.GetFileName());
                return string.Empty;
            }

            return fileName.GetPathAndFileName();
        }

        protected override void ParseInsertIf()
        {
            // Not supported in server mode.
        }

        protected override void ParseClauseLibraryInsert(string fileText, ref InsertType insertType, ref string insertObject)
        {
            // Not supported in server mode.
        }


        protected override void ParseClauseTextInsert(string fileText, ref InsertType insertType, ref string insertObject)
        {
            // Not supported in server mode.
        }


        /// <summary>
        /// Image inserts into RTF, DOCX or WML text output go straight to InsertImageFile. Any
        /// other insert builds a parse item chosen by file type, initializes it, pushes it as an
        /// insert, inserts it, and then records its path.
        /// </summary>
        protected override void InsertGenericFile(string insertObject, INSERT_FILE_OPTIONS insertOptions)
        {
            if ((insertOptions & INSERT_FILE_OPTIONS.IMAGE_FILE) != 0
                && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
            {
                if (_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_RTF
                         || _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_DOCX
                         || _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_WML)
                {
                    InsertImageFile(insertObject);
                    return;
                }
            }

            HDCmdLine filename = new HDCmdLine(insertObject);
            FileType fileType = Util.GetFileType(filename);

            TmplParseItem cpParseItem = null;

            if (fileType == FileType.AutomatorTemplate)
            {
                SetError("Inserting EvmeDex Automator HFT templates is not supported.", NO_SCANNER_POS);
            }
            else if (fileType == FileType.AutomatorPdfTemplate)
            {
                // The PDF-template branch casts the base item to GraphicTmplParseItem to reuse its
                // session and document handle, so the base item must be that type.
                cpParseItem = new GraphicTmplParseItem(filename.GetPathAndFileName(),  // filepath,
                                                       _baseParseItem.GetTemplateContextFactory(),
                                                       ((TmplParseItem)_baseParseItem).GetTmplCache(),  // templateCache,
                                                       null, // args,
                                                       ((GraphicTmplParseItem)_baseParseItem).GetSession(),
                                                       ((GraphicTmplParseItem)_baseParseItem).GetDocHandle(),
                                                       3u);
            }
            else
            {
                cpParseItem = new TextTmplParseItem(filename.GetPathAndFileName(), // filepath,
                                                    _baseParseItem.GetTemplateContextFactory(),
                                                    ((TmplParseItem)_baseParseItem).GetTmplCache(), // templateCache,
                                                    null, // args,
                                                    null, // cFormats, 
                                                    3u);
            }

            if (cpParseItem == null)
            {
                SetError(Resources.OUT_OF_MEMORY, NO_SCANNER_POS);
                return;
            }

            // An initialization failure reports the item's own last error and abandons the insert.
            if (!cpParseItem.Initialize())
            {
                SetError(cpParseItem.GetLastError(), NO_SCANNER_POS);
                cpParseItem = null;
                return;
            }

            // If PushInsert fails, the insert is abandoned and no path is recorded.
            if (!PushInsert(cpParseItem, ParsePurposeType.UndefinedPurpose))
            {
                cpParseItem = null;
                return;
            }

            InsertTemplate(cpParseItem, insertOptions);
            // The path is recorded only after InsertTemplate has been called.
            if (_insertPaths != null)
                _insertPaths.AppendString(cpParseItem.ItemFilePath);
        }

        /// <summary>
        /// Reads the next token as the target pathname and records it only while evaluation is on
        /// and a collection was supplied. The path is validated, its switches are parsed, and the
        /// file is resolved beside the current component file, as for inserts.
        /// </summary>
        protected override void ParseAssemble()
        {
            GetNextToken(false);
            if (_token != Token.textTkn)
            {
                SetSyntaxError(Resources.DA_EXPECT_PATHNAME);
            }
            else
            {
                if (EvalOn() && _assemblePaths != null)
                {
                    string filePathNoSwitches;
                    string switches;
                    string errorMessage;
                    if (!Util.IsValidFileReference(GetTokenText(), out filePathNoSwitches, out switches, out errorMessage))
                    {
                        SetError(errorMessage, GetTokenRange());
                        return;
                    }


                    ParserSwitches parsedSwitches;
                    // Switches that fail to parse stop the instruction with the parser's error
                    // message.
                    if (!ParserSwitches.TryParse(switches, out parsedSwitches, out errorMessage))
                    {
                        SetError(errorMessage, GetTokenRange());
                        return;
                    }

                    var fileName = new HDCmdLine(GetTokenText());
                    HDFileName parentFilePath = new HDFileName((!string.IsNullOrEmpty(_parseItem.PrimaryCmpFilePath)) ? _parseItem.PrimaryCmpFilePath : _parseItem.PointedToCmpFilePath);
                    fileName.SetPath(parentFilePath.GetPath());
                    if (Util.GetFileType(fileName) == FileType.RichTextTemplate)
                        fileName.SetExtension(Util.GetFileExt(FileType.MSWordTemplateX));

                    if (!fileName.Exists())
                    {
                        SetError(!File.Exists(fileName.GetPathAndFileName()) ? Resources.ASM_INSERT_FILE_NOT_EXIST : Resources.ASM_INSERT_FILE_NO_PERMISSION,
                                 GetTokenRange(), fileName.GetFileName());
                        return;
                    }

                    // Switches from the token are appended after a space, so a file letter.docx
                    // with switch /x is stored as its full path followed by " /x".
                    string pathToAdd = fileName.GetPathAndFileName();
                    if (!string.IsNullOrEmpty(fileName.GetSwitches()))
                    {
                        pathToAdd += " ";
                        pathToAdd += fileName.GetSwitches();
                    }

                    // Any switch text containing "/rc" attaches a snapshot of the current repeat
                    // stack; otherwise the entry has no repeat context.
                    if (switches.IndexOf("/rc") >= 0)
                        _assemblePaths.Add(new HDContext(pathToAdd, _pRptDataStack.AsRepeatContext()));
                    else
                        _assemblePaths.Add(new HDContext(pathToAdd, null));
                }
            }
            // The error returns above skip this final token advance.
            GetNextToken(true);
        }

        /// <summary>
        /// evalOn is captured before the base push so that the code can tell when the push itself
        /// switched evaluation off. If the new level has no unfiltered rows and its body will not
        /// be evaluated, every variable in its list is read once, so unanswered ones are still
        /// marked.
        /// </summary>
        protected override bool PushRepeatLevel(Component comp, HDStringTable format, bool tempVarList = false)
        {
            var evalOn = EvalOn();

            if (!base.PushRepeatLevel(comp, format, tempVarList))
                return false;

            if (evalOn && _markedVars != null)
            {
                if (EvalOff() || InMarkupInsertMode())
                {
                    var topLevel = _pRptDataStack.GetTopLevelData();
                    if (topLevel._rptCntUnfiltered == 0)
                    {
                        for (var i = 0; i < topLevel._repeatVarList.ItemsCount; i++)
                        {
                            if (GetVar(topLevel._repeatVarList, i) is Variable var)
                                GetValuePtr(var, null, AnswerUsage.Tested | AnswerUsage.Referenced);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Both value getters delegate to the base class and then pass the value to MarkVariable,
        /// so every lookup through them can record a mark.
        /// </summary>
        protected override Value GetValuePtr(Variable variable, RepeatPtrStack indexInfo = null, AnswerUsage usage = AnswerUsage.Tested | AnswerUsage.Referenced)
        {
            var val = base.GetValuePtr(variable, indexInfo, usage);
            MarkVariable(variable, val, usage);
            return val;
        }

        protected override Value GetValueCopy(Variable variable, RepeatPtrStack indexInfo = null, AnswerUsage usage = AnswerUsage.Tested | AnswerUsage.Referenced)
        {
            var val = base.GetValueCopy(variable, indexInfo, usage);
            MarkVariable(variable, val, usage);
            return val;
        }

        /// <summary>
        /// A mark is added only when all of these hold: marking is on, the value is non-null, the
        /// type overlaps MarkableVariables, the variable warns when unanswered, the value is
        /// Unanswered, and the usage includes Tested or Referenced.
        /// </summary>
        protected override void MarkVariable(Variable variable, Value val, AnswerUsage usage)
        {
            if (_markedVars == null || val == null)
                return;

            if ((Component.CompTypeToMask(variable.CompType) & MarkableVariables) != 0 &&
                variable.WarnIfUnanswered && val.Type() == ValType.Unanswered && (usage & (AnswerUsage.Tested | AnswerUsage.Referenced)) != 0)
            {
                _markedVars.AddVarMark(variable.Name, null);
            }
        }

        protected override bool AssembleUsingMarkup()
        {
            return _assembleUsingMarkup;
        }

        protected override bool AssembleForServerDocPreview()
        {
            return _assembleForServerDocPreview;
        }

        /// <summary>
        /// The shifted time keeps DateTimeKind.Utc. With an offset of 120, 10:00 UTC becomes 12:00.
        /// </summary>
        protected override DateTime GetLocalizedDateTime()
        {
            return DateTime.UtcNow.AddMinutes(_utcOffsetInMinutes);
        }

        /// <summary>
        /// Uses the script-specific message for the play token and the general server message for
        /// every other token; both include the token text and its range.
        /// </summary>
        private void SetInvalidKeywordError()
        {

            string errorMessage;
            if(_token == Token.playTkn)
            {
                errorMessage = String.Format(EvmeDex.Core.Assembler.Properties.Resources.INVALID_KEYWORD_SCRIPT_SERVER, GetTokenText());
            }
            else
            {
                errorMessage = String.Format(EvmeDex.Core.Assembler.Properties.Resources.INVALID_KEYWORD_SERVER, GetTokenText());
            }

            SetError(errorMessage, GetTokenRange());
        }

        /// <summary>
        /// Accepts any variable and value and does nothing; number answers use the overload below.
        /// </summary>
        private void ValidateAnswer(Variable variable, Value val)
        {}

        /// <summary>
        /// A null variable is skipped. Otherwise any result from CheckMinMax other than Valid
        /// becomes an error with no scanner position.
        /// </summary>
        private void ValidateAnswer(NumberVariable variable, NumberValue val)
        {
            if(variable == null)
            {
                return;
            }

            var result = variable.CheckMinMax(val);
            if (result != NumberValidationResult.Valid)
            {
                var errorMessage = NumberVariable.GetNumberValidationResultMessage(result);
                SetError(errorMessage, NO_SCANNER_POS);
            }
        }
    }

}
