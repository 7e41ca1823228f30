/*
 * Merges the separately translated parts of a template (its properties, its fields and the
 * components it uses) into one object. That object gathers errors, component references, file and
 * data-source dependencies, trigger-file times and missing files. The static factories first read
 * the template's fields through a form processor, using a forms session for graphical templates.
 * They then translate the properties, each distinct field text and each component, either one
 * after another, on parallel tasks waited on synchronously, or asynchronously, and hand the three
 * results to the constructor. The constructor indexes fields by text, merges every part, and
 * copies each field error onto every other field with the same text. ToParseItem turns the merged
 * result into an initialized parse item chosen by the template's file type, and each factory or
 * session a method creates is released in a finally block around its use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using static EvmeDex.Platform.Utility.Util;

namespace EvmeDex.Platform.Parser {
    /// <summary>
    /// Holds a template's translation results together with a merged view of them; the private
    /// collections below are filled only while the constructor runs, through the merge loops and
    /// AddComponentRef.
    /// </summary>
    public class PartiallyTranslatedTemplate {
        /// <summary>
        /// Filled in this order: property errors as received, then field errors after expansion and
        /// sorted by field number, then errors of referenced components sorted by component name.
        /// </summary>
        private readonly List<ErrorInfo> _errors = new List<ErrorInfo>();
        /// <summary>
        /// Every component reached directly or through nested references; AddComponentRef also uses
        /// it as its visited set.
        /// </summary>
        private readonly HashSet<Component> _componentRefs = new HashSet<Component>();
        private readonly HashSet<FileDependency> _templateDependencies = new HashSet<FileDependency>();
        private readonly HashSet<DataSource> _dataSourceDependencies = new HashSet<DataSource>();
        /// <summary>
        /// Maps a trigger file path, compared without regard to case, to the latest time reported
        /// for it by the properties, the fields or any referenced component.
        /// </summary>
        private readonly Dictionary<string, DateTime?> _triggerFiles = new Dictionary<string, DateTime?>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Case-insensitive, so one path reported in different letter cases by several parts is
        /// kept once.
        /// </summary>
        private readonly HashSet<string> _missingFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by exact field text with the default case-sensitive comparer; each list holds the
        /// one-based positions of that text in field order.
        /// </summary>
        private readonly Dictionary<string, List<int>> _fieldNumbers = new Dictionary<string, List<int>>();
        /// <summary>
        /// Same text keys as the field numbers, but only fields that carry a non-null location are
        /// recorded, so text templates leave this empty.
        /// </summary>
        private readonly Dictionary<string, List<string>> _fieldLocations = new Dictionary<string, List<string>>();

        /// <summary>
        /// Validates its arguments, then merges in a fixed order: properties, fields, and last the
        /// component errors collected along the way. templateTimeStamp is not checked and may be
        /// null.
        /// </summary>
        public PartiallyTranslatedTemplate(ITemplateContext templateContext, IImmutableList<TemplateField> templateFields, DateTime? templateTimeStamp, TranslatedTemplateProperties translatedTemplateProperties, TranslatedTemplateFields translatedTemplateFields, TranslatedComponents translatedComponents) {
            if (templateContext == null) {
                throw new ArgumentNullException(nameof(templateContext));
            }

            // A writable context is rejected here, the same rule every factory method enforces
            // before it builds the parts.
            if (!templateContext.IsReadOnly) {
                throw new ArgumentException($"Parameter '{nameof(templateContext)}' must be read-only");
            }

            if (translatedTemplateProperties == null) {
                throw new ArgumentNullException(nameof(translatedTemplateProperties));
            }

            TemplateContext = templateContext;
            // The formatting flag is taken from the properties translation, so it matches the flag
            // that part was translated with.
            UsePrettyFormatting = translatedTemplateProperties.UsePrettyFormatting;
            TemplateFields = templateFields ?? throw new ArgumentNullException(nameof(templateFields));
            TemplateTimeStamp = templateTimeStamp;
            TranslatedTemplateProperties = translatedTemplateProperties;
            TranslatedTemplateFields = translatedTemplateFields ?? throw new ArgumentNullException(nameof(translatedTemplateFields));
            TranslatedComponents = translatedComponents ?? throw new ArgumentNullException(nameof(translatedComponents));

            // Builds the text-to-positions lookups used when expanding field errors; duplicate
            // texts accumulate several positions under one key.
            for (int fieldCount = templateFields.Count, i = 0; i < fieldCount; i++) {
                // Example: fields "A", "B", "A" give _fieldNumbers["A"] = [1, 3] and
                // _fieldNumbers["B"] = [2].
                TemplateField templateField = templateFields[i];

                // Have to make one-based
                int fieldNumber = i + 1;

                // Cache fieldNumbers for field text
                if (!_fieldNumbers.TryGetValue(templateField.FieldText, out List<int> fieldNumbers)) {
                    fieldNumbers = new List<int>();
                    _fieldNumbers[templateField.FieldText] = fieldNumbers;
                }
                fieldNumbers.Add(fieldNumber);

                // Cache field locations if present
                if (templateField.FieldLocation != null) {
                    // A text whose fields all lack a location gets no entry here, which
                    // GetFieldLocations reports by throwing.
                    if (!_fieldLocations.TryGetValue(templateField.FieldText, out List<string> fieldLocations)) {
                        fieldLocations = new List<string>();
                        _fieldLocations[templateField.FieldText] = fieldLocations;
                    }

                    fieldLocations.Add(templateField.FieldLocation);
                }
            }

            // Component errors are gathered separately so they can be appended after the property
            // and field errors, sorted by component name.
            List<ErrorInfo> collectedErrors = new List<ErrorInfo>();

            // Template properties part merger
            foreach (ErrorInfo error in translatedTemplateProperties.Errors) {
                // Property errors are kept as they arrive and form the start of the error list.
                _errors.Add(error);
            }

            // Property references arrive as CompRefInfo and only their Target is used; field
            // references below are components already.
            foreach (CompRefInfo compRef in translatedTemplateProperties.ComponentRefs) {
                Component comp = compRef.Target;
                // collectedErrors is passed so that errors from each component and its nested
                // references pile up apart from _errors.
                AddComponentRef(comp, collectedErrors);
            }

            // The hash sets rely on the element types' own equality, so a dependency reported by
            // several parts is stored once when the instances compare equal.
            foreach (FileDependency dep in translatedTemplateProperties.TemplateDependencies) {
                _templateDependencies.Add(dep);
            }

            foreach (DataSource ds in translatedTemplateProperties.DataSourceDependencies) {
                _dataSourceDependencies.Add(ds);
            }

            foreach (KeyValuePair<string, DateTime?> pair in translatedTemplateProperties.TriggerFiles) {

                // Store the latest date + time for now. This could be enhanced later to include information about
                // trigger frequency if it becomes necessary to optimize trigger behavior.
                if (_triggerFiles.TryGetValue(pair.Key, out DateTime? td)) {
                    // A null incoming time never compares greater, so it does not replace an
                    // existing value; a missing key is stored as is, even when null.
                    if (pair.Value > td) {
                        // Because a lifted comparison against a stored null is false, a path first
                        // stored with a null time keeps null even when a later part reports a real
                        // time. Example: stored 10:00, incoming 11:00 replaces it; incoming 09:00
                        // leaves 10:00.
                        _triggerFiles[pair.Key] = pair.Value;
                    }
                }
                else {
                    _triggerFiles[pair.Key] = pair.Value;
                }
            }

            foreach (string path in translatedTemplateProperties.MissingFiles) {
                _missingFiles.Add(path);
            }

            // Template fields part merger
            foreach (ErrorInfo error in ExpandTemplateFieldErrors(translatedTemplateFields.Errors)) {
                // Field errors pass through ExpandTemplateFieldErrors first, so they arrive
                // already copied to duplicate fields and ordered by field number.
                _errors.Add(error);
            }

            foreach (Component comp in translatedTemplateFields.ComponentRefs) {
                // References already visited through the property part are skipped inside
                // AddComponentRef, so their errors are collected once.
                AddComponentRef(comp, collectedErrors);
            }

            foreach (FileDependency dep in translatedTemplateFields.TemplateDependencies) {
                _templateDependencies.Add(dep);
            }

            foreach (DataSource ds in translatedTemplateFields.DataSourceDependencies) {
                _dataSourceDependencies.Add(ds);
            }

            foreach (KeyValuePair<string, DateTime?> pair in translatedTemplateFields.TriggerFiles) {

                // Store the latest date + time for now. This could be enhanced later to include information about
                // trigger frequency if it becomes necessary to optimize trigger behavior.
                if (_triggerFiles.TryGetValue(pair.Key, out DateTime? trigger)) {
                    // Same latest-time rule as for the property part; a key seen for the first
                    // time is stored even when its time is null.
                    if (pair.Value > trigger) {
                        _triggerFiles[pair.Key] = pair.Value;
                    }
                } else {
                    _triggerFiles[pair.Key] = pair.Value;
                }
            }

            foreach (string path in translatedTemplateFields.MissingFiles) {
                _missingFiles.Add(path);
            }

            // Sort added collected errors by component name.  We do this so that component name and order sorting
            // can be deferred to use time.  Errors can arrive in any order.
            _errors.AddRange(collectedErrors.OrderBy(e => e.ComponentName));
        }

        /// <summary>
        /// Opens a filler-type forms session; callers treat a null result as failure and report
        /// errmsg in a TemplateTranslationFatalException.
        /// </summary>
        private static IHotFormsSession CreateFormsSession(out string errmsg) {
            return HotForms.CreateSession(HF_STYPE.FILLER, out errmsg);
        }

        /// <summary>
        /// Accepts null so finally blocks can call it whether or not a session was ever created.
        /// </summary>
        private static void DestroyFormsSession(IHotFormsSession session) {
            if (session != null) {
                HotForms.DestroySession(session);
            }
        }

        /// <summary>
        /// Always read-only, as checked by the constructor.
        /// </summary>
        public ITemplateContext TemplateContext { get; }

        /// <summary>
        /// The component context is taken from the template context; the factories enumerate its
        /// components to translate them.
        /// </summary>
        public IComponentContext ComponentContext => TemplateContext.ComponentContext;

        public bool UsePrettyFormatting { get; }

        // Template fields and locations
        public IImmutableList<TemplateField> TemplateFields { get; }

        public IEnumerable<int> GetFieldNumbers(string fieldText) {
            if (fieldText == null) {
                throw new ArgumentNullException(nameof(fieldText));
            }
            // Throws KeyNotFoundException for text that did not occur in the template fields; the
            // returned list holds one-based numbers in field order.
            return _fieldNumbers[fieldText];
        }

        public IEnumerable<string> GetFieldLocations(string fieldText) {
            if (fieldText == null) {
                throw new ArgumentNullException(nameof(fieldText));
            }
            // Only fields with a non-null location were recorded, so text whose fields all lacked
            // a location throws KeyNotFoundException.
            return _fieldLocations[fieldText];
        }

        /// <summary>
        /// Read from the template file after its fields were extracted; null is passed through
        /// unchanged.
        /// </summary>
        public DateTime? TemplateTimeStamp { get; }

        public TranslatedTemplateProperties TranslatedTemplateProperties { get; }

        public TranslatedTemplateFields TranslatedTemplateFields { get; }

        public TranslatedComponents TranslatedComponents { get; }

        // Collected template properties and fields info
        public bool HasErrors => _errors.Count > 0;
        /// <summary>
        /// Exposes the internal list directly, in the merge order described for the field above.
        /// </summary>
        public IEnumerable<ErrorInfo> Errors => _errors;
        /// <summary>
        /// These sets enumerate in hash set order, which need not match the order in which items
        /// were found.
        /// </summary>
        public IEnumerable<Component> ComponentRefs => _componentRefs;
        public IEnumerable<FileDependency> TemplateDependencies => _templateDependencies;
        public IEnumerable<DataSource> DataSourceDependencies => _dataSourceDependencies;
        /// <summary>
        /// One entry per path, holding the latest time merged from all parts.
        /// </summary>
        public IEnumerable<KeyValuePair<string, DateTime?>> TriggerFiles => _triggerFiles;
        public IEnumerable<string> MissingFiles => _missingFiles;

        /// <summary>
        /// Builds and initializes the parse item matching the template's file type. It throws
        /// TemplateTranslationException for unsupported types or when initialization fails.
        /// </summary>
        public CParseItem ToParseItem(IFormProcFactory formProcFactory) {
            ITemplateContext templateContext = TemplateContext;
            IImmutableList<TemplateField> templateFields = TemplateFields;
            if (formProcFactory == null) {
                throw new ArgumentNullException(nameof(formProcFactory));
            }

            string templateFilePath = templateContext.FilePath;
            // The file type alone picks the parse item class and form processor below.
            FileType templateType = GetFileType(templateFilePath);

            CParseItem parseItem;
            if (IsGraphicalFormTemplateType(templateType)) {
                // Graphical templates get a form processor built from the extracted fields rather
                // than from reopening the template file.
                IGraphicFormProc graphicFormProc =
                    formProcFactory.CreateGraphicTemplateFieldFormProc(templateType, templateFields);
                // A placeholder session is passed so that building a parse item does not need a
                // real forms session.
                IHotFormsSession session = new DummyHotFormsSession();

                parseItem = new GraphicTmplParseItem(templateFilePath, this, graphicFormProc, null, session, null);
            }
            else if (templateType == FileType.JavaScriptInterviewFile || templateType == FileType.IntakeTemplate) {
                // Interview and intake templates need no form processor; the parse item gets only
                // the path and this object.
                parseItem = new InterviewParseItem(templateFilePath, this);
            }
            else if (templateType == FileType.MSWordTemplate ||
                templateType == FileType.MSWordTemplateX ||
                templateType == FileType.PlainTextTemplate ||
                templateType == FileType.RichTextTemplate ||
                templateType == FileType.WP6Template ||
                templateType == FileType.HtmlTemplate) {
                // The six text template types share one text form processor built over the
                // extracted fields.
                ITextFormProc textFormProc =
                    formProcFactory.CreateTextTemplateFieldFormProc(templateType, templateFields);

                parseItem = new TextTmplParseItem(templateFilePath, this, textFormProc);
            }
            else {
                throw new TemplateTranslationException($"Unsupported file type '{templateType}'");
            }

            // A parse item is returned only after Initialize succeeds; on failure its last error
            // becomes the exception message.
            if (!parseItem.Initialize()) {
                throw new TemplateTranslationException(parseItem.GetLastError());
            }

            return parseItem;
        }

        /// <summary>
        /// The factory is created here and always freed, even when building the parse item throws.
        /// </summary>
        public CParseItem ToParseItem() {
            // The factory exists only for this call; the overload that takes a factory leaves
            // freeing it to its caller.
            IFormProcFactory formProcFactory = CFormProcFactory.CreateFormProcFactory();
            try {
                return ToParseItem(formProcFactory);
            }
            finally {
                CFormProcFactory.FreeFormProcFactory(formProcFactory);
            }
        }

        /// <summary>
        /// Each component is visited once; the set check also stops endless recursion when
        /// components refer to each other in a cycle. Referenced names must exist in
        /// TranslatedComponents, or the indexer throws.
        /// </summary>
        private void AddComponentRef(Component comp, List<ErrorInfo> errors) {
            if (!_componentRefs.Contains(comp)) {
                _componentRefs.Add(comp);
                // Components is looked up by the component's Name, so the translations must be
                // keyed by the same names.
                TranslatedComponent compTranslation = TranslatedComponents.Components[comp.Name];
                foreach (ErrorInfo error in compTranslation.Errors) {
                    // Component errors are copied with this template's file path attached, so they
                    // report against the template being translated.
                    errors.Add(new ErrorInfo(error, TemplateContext.FilePath));
                }

                foreach (CompRefInfo compRef in compTranslation.ComponentRefs) {
                    // Nested references are followed depth first, so everything a component pulls
                    // in, directly or indirectly, is merged.
                    AddComponentRef(compRef.Target, errors);
                }

                // Dependencies, trigger files and missing files of a component merge straight into
                // the shared collections, by the same rules as in the constructor.
                foreach (FileDependency dep in compTranslation.TemplateDependencies) {
                    _templateDependencies.Add(dep);
                }

                foreach (DataSource ds in compTranslation.DataSourceDependencies) {
                    _dataSourceDependencies.Add(ds);
                }

                foreach (KeyValuePair<string, DateTime?> pair in compTranslation.TriggerFiles) {

                    // Store the latest date + time for now. This could be enhanced later to include information about
                    // trigger frequency if it becomes necessary to optimize trigger behavior.
                    if (_triggerFiles.TryGetValue(pair.Key, out DateTime? td)) {
                        // A null incoming time, or a stored null, leaves the stored value as it
                        // is.
                        if (pair.Value > td) {
                            _triggerFiles[pair.Key] = pair.Value;
                        }
                    }
                    else {
                        _triggerFiles[pair.Key] = pair.Value;
                    }
                }

                // Paths are merged case-insensitively through the set's comparer.
                foreach (string path in compTranslation.MissingFiles) {
                    _missingFiles.Add(path);
                }
            }
        }

        /// <summary>
        /// Errors for a field are produced once per distinct field text, so each error is copied
        /// onto every other field that has the same text. Example: text "X" at fields 2 and 5 with
        /// an error on field 2 yields the original error for 2 plus a copy renumbered to 5. The
        /// result is ordered by field number.
        /// </summary>
        private IEnumerable<ErrorInfo> ExpandTemplateFieldErrors(IEnumerable<ErrorInfo> errors) {
            // An error for a text that occurs at n numbered positions becomes n errors: the
            // original for its own position and one renumbered copy for each of the others.
            List<ErrorInfo> expandedErrors = new List<ErrorInfo>();
            foreach (ErrorInfo error in errors) {
                // Only the Top context decides whether and how an error is copied; the other
                // contexts on the stack are updated only in the copies.
                ParseContext pc = error.Top;
                if (pc is TextTmplParseContext textTmplParseContext) {
                    string fieldText = textTmplParseContext.FieldText;
                    // Errors without a positive field number or without text are passed through
                    // unchanged, not dropped.
                    int currentFieldNumber = ErrorInfo.GetFieldNumber(pc);
                    if (currentFieldNumber > 0 && fieldText != null) {
                        // The text is known to be cached because the constructor recorded every
                        // template field before this runs.
                        foreach (int fieldNumber in GetFieldNumbers(fieldText)) {
                            if (fieldNumber != currentFieldNumber) {
                                // Clone the error, update the field number to the new one, and add it to the list
                                ErrorInfo newError = new ErrorInfo(error, null);
                                foreach (ParseContext context in newError.ParserStack) {
                                    if (context is TextTmplParseContext tpc) {
                                        tpc.SetFieldNumber(fieldNumber);
                                    }
                                }
                                expandedErrors.Add(newError);
                            }
                            else {
                                // The original error object stays attached to its own position, so
                                // the loop adds it exactly once.
                                expandedErrors.Add(error);
                            }
                        }
                    }
                    else {
                        // This shouldn't happen.  Just add it for safety.
                        expandedErrors.Add(error);
                    }
                }
                else if (pc is GraphicTmplParseContext graphicTmplParseContext) {
                    string fieldText = graphicTmplParseContext.FieldText;
                    // Locations are compared by string equality, so the copy for the error's own
                    // location is skipped and the original is kept instead.
                    string currentFieldLocation = graphicTmplParseContext.GetFieldLocation();
                    if (currentFieldLocation != null && fieldText != null) {
                        // For graphical templates the copies are keyed by field location instead
                        // of field number. GetFieldLocations throws if no field with this text had
                        // a location.
                        foreach (string fieldLocation in GetFieldLocations(fieldText)) {
                            if (fieldLocation != currentFieldLocation) {
                                // Clone the error, update the field location to the new one, and add it to the list
                                ErrorInfo newError = new ErrorInfo(error, null);
                                foreach (ParseContext context in newError.ParserStack) {
                                    if (context is GraphicTmplParseContext tpc) {
                                        tpc.SetFieldLocation(fieldLocation);
                                    }
                                }
                                expandedErrors.Add(newError);
                            }
                            else {
                                expandedErrors.Add(error);
                            }
                        }
                    }
                    else {
                        // This shouldn't happen.  Just add it for safety.
                        expandedErrors.Add(error);
                    }
                }
                else {
                    // Errors whose top context is neither text nor graphical are kept as is.
                    expandedErrors.Add(error);
                }
            }

            // OrderBy is stable, so errors with the same field number keep their relative order;
            // sorting is deferred until the constructor enumerates the result.
            return expandedErrors.OrderBy(e => e.FieldNumber);
        }

        /// <summary>
        /// Reads the template's fields in document order and calls fieldAction for each one as it
        /// is read, so callers can start work before extraction ends. Interview and JavaScript
        /// templates return an empty list. Graphical templates require both a session and a
        /// template context.
        /// </summary>
        public static IEnumerable<TemplateField> ExtractTemplateFields(string templateFilePath, IFormProcFactory formProcFactory, IHotFormsSession session = null, ITemplateContext templateContext = null, Action<TemplateField> fieldAction = null) {
            // Null checks come before the try, so these exceptions reach the caller unwrapped.
            if (templateFilePath == null) {
                throw new ArgumentNullException(nameof(templateFilePath));
            }

            if (formProcFactory == null) {
                throw new ArgumentNullException(nameof(formProcFactory));
            }

            FileType templateType = GetTemplateType(templateFilePath);
            // An unknown type is rejected before any form processor is created.
            if (templateType == FileType.UnknownFileType) {
                throw new TemplateTranslationException($"The file '{templateFilePath}' is not a known EvmeDex template");
            }

            // .interview files have no fields
            if (templateType == FileType.JavaScriptInterviewFile) {
                // Returns at once, so fieldAction is never invoked and no processor or session is
                // used.
                return new List<TemplateField>();
            }

            // Declared before the try so the finally block can release whatever was created before
            // a failure.
            AssemblyBase builtInAsm = null;
            IFormProc fp = null;
            bool sessionEvmeDexAsmCallbacksSet = false;
            try {
                List<TemplateField> templateFields = new List<TemplateField>();
                if (IsGraphicalFormTemplateType(templateType)) {
                    // These checks sit inside the try, so the ArgumentNullException is caught by
                    // the general handler below and rethrown wrapped as
                    // TemplateTranslationGeneralException.
                    if (session == null) {
                        throw new ArgumentNullException(nameof(session));
                    }

                    if (templateContext == null) {
                        throw new ArgumentNullException(nameof(templateContext));
                    }

                    // The session's callbacks are pointed at this assembly only for the duration
                    // of extraction; the flag makes sure the finally block clears them only after
                    // they were actually set.
                    builtInAsm = new AssemblyBase(templateContext);
                    session.SetEvmeDexAsmCallbacks(builtInAsm);
                    sessionEvmeDexAsmCallbacksSet = true;

                    // The graphical processor is opened on the file itself with the given session
                    // and the template-interview translation mode.
                    fp = formProcFactory.CreateGraphicFormProc(templateFilePath, null, session, FormProcMode.BASED_ON_TEMPLATE_INTERVIEW_TRANSLATION, templateType);

                    // The old-wizard check runs before any field is read; its exception passes
                    // through the catch clauses below like any other.
                    if (((IGraphicFormProc)fp).GetDoc().HasOldFormWizard()) {
                        throw new TemplateTranslationException(
                            string.Format(Properties.Resources.OLD_FORM_INTERVIEW, templateFilePath));
                    }

                    // Each GetNextField call moves to the next field until it returns false; a
                    // failing GetFieldText becomes a FormProcException and then the
                    // invalid-template error below.
                    while (fp.GetNextField()) {
                        if (!fp.GetFieldText(out string fieldText)) {
                            throw new FormProcException(fp.GetErrorText());
                        }

                        IGraphicFormProc gfp = (IGraphicFormProc)fp;
                        // Graphical fields always allow relative inserts only; text fields test
                        // each insert option at the current position below.
                        INSERT_FILE_ALLOWED fileInsertFlags = INSERT_FILE_ALLOWED.TEMPLATE;

                        // The call's result is not checked; whatever location it outputs is stored
                        // with the field.
                        gfp.GetFieldLocation(out string fieldLocation);

                        // The field goes into the list before the callback runs, and the callback
                        // sees each field once, in document order.
                        TemplateField field = new TemplateField(fieldText, fileInsertFlags, fieldLocation);
                        templateFields.Add(field);
                        fieldAction?.Invoke(field);
                    }
                }
                else {
                    // Text templates open read-only and use no forms session.
                    FormProcMode procMode = FormProcMode.TEMPLATE_READ_ONLY;
                    fp = formProcFactory.CreateTextFormProc(templateFilePath, procMode, templateType);
                    while (fp.GetNextField()) {
                        if (!fp.GetFieldText(out string fieldText)) {
                            throw new FormProcException(fp.GetErrorText());
                        }

                        ITextFormProc tfp = (ITextFormProc)fp;
                        // Starts at NONE and ORs one flag for each option that is valid at the
                        // current field. Example: if only KEEP_NONE and IMAGE_FILE pass, the
                        // result is TEMPLATE | IMAGE_FILE.
                        INSERT_FILE_ALLOWED fileInsertFlags = INSERT_FILE_ALLOWED.NONE;
                        if (tfp.IsValidFileInsertPos(null, INSERT_FILE_OPTIONS.KEEP_NONE, out string errMessage0)) {
                            fileInsertFlags |= INSERT_FILE_ALLOWED.TEMPLATE;
                        }
                        if (tfp.IsValidFileInsertPos(null, INSERT_FILE_OPTIONS.KEEP_HEADER, out string errMessage1)) {
                            fileInsertFlags |= INSERT_FILE_ALLOWED.KEEP_HEADER;
                        }
                        if (tfp.IsValidFileInsertPos(null, INSERT_FILE_OPTIONS.KEEP_FOOTER, out string errMessage2)) {
                            fileInsertFlags |= INSERT_FILE_ALLOWED.KEEP_FOOTER;
                        }
                        if (tfp.IsValidFileInsertPos(null, INSERT_FILE_OPTIONS.IMAGE_FILE, out string errMessage4)) {
                            fileInsertFlags |= INSERT_FILE_ALLOWED.IMAGE_FILE;
                        }
                        if (tfp.IsValidFileInsertPos(null, INSERT_FILE_OPTIONS.IMAGE_VAR, out string errMessage5)) {
                            fileInsertFlags |= INSERT_FILE_ALLOWED.IMAGE_VAR;
                        }

                        // Text fields always carry a null location, so they are indexed by number
                        // only.
                        TemplateField field = new TemplateField(fieldText, fileInsertFlags, fieldLocation: null);
                        templateFields.Add(field);
                        fieldAction?.Invoke(field);
                    }
                }

                // By now fieldAction has already seen every field; the list is returned whole, not
                // streamed.
                return templateFields;
            }
            catch (FormProcException fpex) {
                throw new TemplateTranslationGeneralException(
                    string.Format(Properties.Resources.Translation_Error_Invalid_Template, Path.GetFileName(templateFilePath), fpex.Message), fpex);
            }
            catch (FormProcFactoryException fpfex) {
                throw new TemplateTranslationGeneralException(
                    string.Format(Properties.Resources.Translation_Error_Fatal, Path.GetFileName(templateFilePath)), fpfex);
            }
            catch (OperationCanceledException) {
                throw;
            }
            catch (Exception ex) {
                throw new TemplateTranslationGeneralException(
                    string.Format(Properties.Resources.Translation_Error_Unexpected, Path.GetFileName(templateFilePath)), ex);
            }
            finally {
                // The processor is freed first, then the session callbacks are cleared, on success
                // and on failure alike.
                if (fp != null) {
                    formProcFactory.FreeFormProc(fp);
                }

                // Clearing the callbacks after freeing the form processor leaves the session
                // without a reference to the temporary assembly.
                if (sessionEvmeDexAsmCallbacksSet) {
                    session.SetEvmeDexAsmCallbacks(null);
                }
            }
        }

        public static PartiallyTranslatedTemplate CreateSequential(string templateFilePath) {
            // Reads a boolean setting that defaults to false when absent and uses it as the
            // formatting flag.
            bool usePrettyFormatting = GetHDRegBool(@"Internal", @"Pretty JavaScript", false);
            return CreateSequential(templateFilePath, usePrettyFormatting);
        }

        /// <summary>
        /// The forms session and factory are freed in finally. The time stamp is read there too,
        /// after extraction, so it is taken whether or not extraction succeeded.
        /// </summary>
        public static PartiallyTranslatedTemplate CreateSequential(string templateFilePath, bool usePrettyFormatting) {
            IFormProcFactory formProcFactory = CFormProcFactory.CreateFormProcFactory();
            IHotFormsSession session = null;
            TemplateContextFactory templateContextFactory = Components.TemplateContext.CreateReadOnly;
            if (templateFilePath == null) {
                throw new ArgumentNullException(nameof(templateFilePath));
            }

            ITemplateContext templateContext;
            IImmutableList<TemplateField> templateFields;
            FileType templateType = GetFileType(templateFilePath);
            DateTime? templateTimeStamp;

            try {
                // Only graphical templates need a forms session; for the others it stays null and
                // is ignored by extraction.
                if (IsGraphicalFormTemplateType(templateType)) {
                    session = CreateFormsSession(out string errmsg);
                    if (session == null) {
                        throw new TemplateTranslationFatalException("Failed to create form session: " + errmsg);
                    }
                }

                // The context is created read-only, which the later overloads require.
                templateContext = templateContextFactory(templateFilePath, null, null);
                // CreateRange enumerates the extracted fields completely here, before the finally
                // block frees the factory and session.
                templateFields = ImmutableList.CreateRange(ExtractTemplateFields(templateFilePath, formProcFactory, session, templateContext));
            }
            finally {
                templateTimeStamp = GetFileTimeStamp(templateFilePath);
                DestroyFormsSession(session);
                CFormProcFactory.FreeFormProcFactory(formProcFactory);
            }

            // Translation runs after the session and factory are released; it needs only the
            // context, the field list and the time stamp.
            return CreateSequential(templateContext, templateFields, templateTimeStamp, usePrettyFormatting);
        }
        
        public static PartiallyTranslatedTemplate CreateSequential(ITemplateContext templateContext, IImmutableList<TemplateField> templateFields, DateTime? templateTimeStamp, bool usePrettyFormatting) {
            // Wraps the default translators in lambdas matching the three delegate types.
            return CreateSequential(templateContext, templateFields, templateTimeStamp, usePrettyFormatting, (t, b) => TranslatePartToJavascriptParser.TranslateTemplateProperties(t, b), (f, c, b, n, l) => TranslatePartToJavascriptParser.TranslateTemplateField(f, c, b, n, l), (c, ct, b) => TranslatePartToJavascriptParser.TranslateComponent(c, ct, b));
        }

        public static PartiallyTranslatedTemplate CreateSequential(ITemplateContext templateContext, IImmutableList<TemplateField> templateFields, DateTime? templateTimeStamp, bool usePrettyFormatting,
            TemplatePropertiesTranslator templatePropertiesTranslator, TemplateFieldTranslator templateFieldTranslator, ComponentTranslator componentTranslator) {
            if (templateContext == null) {
                throw new ArgumentNullException(nameof(templateContext));
            }

            if (!templateContext.IsReadOnly) {
                throw new ArgumentException($"Parameter '{nameof(templateContext)}' must be read-only");
            }

            if (templateFields == null) {
                throw new ArgumentNullException(nameof(templateFields));
            }
            
            if (templatePropertiesTranslator == null) {
                throw new ArgumentNullException(nameof(templatePropertiesTranslator));
            }

            if (templateFieldTranslator == null) {
                throw new ArgumentNullException(nameof(templateFieldTranslator));
            }

            if (componentTranslator == null) {
                throw new ArgumentNullException(nameof(componentTranslator));
            }

            // The component context belongs to the template context, so components are translated
            // against the template's own component set.
            IComponentContext componentContext = templateContext.ComponentContext;

            // Properties, then fields, then components, each built on the calling thread before
            // the next starts.
            TranslatedTemplateProperties translatedTemplateProperties = TranslatedTemplateProperties.Create(templateContext, usePrettyFormatting, templatePropertiesTranslator);

            TranslatedTemplateFields translatedTemplateFields = TranslatedTemplateFields.CreateSequential(templateContext, templateFields, usePrettyFormatting, templateFieldTranslator);

            TranslatedComponents translatedComponents = TranslatedComponents.CreateSequential(componentContext, usePrettyFormatting, componentTranslator);

            return new PartiallyTranslatedTemplate(templateContext, templateFields, templateTimeStamp, translatedTemplateProperties, translatedTemplateFields, translatedComponents);
        }

        /// <summary>
        /// Same flag lookup as the other parameterless entries, defaulting to false.
        /// </summary>
        public static PartiallyTranslatedTemplate CreatePartial(string templateFilePath) {
            bool usePrettyFormatting = GetHDRegBool(@"Internal", @"Pretty JavaScript", false);
            return CreatePartial(templateFilePath, usePrettyFormatting);
        }

        /// <summary>
        /// Same extraction and clean-up as the sequential path; only the translation step differs.
        /// </summary>
        public static PartiallyTranslatedTemplate CreatePartial(string templateFilePath, bool usePrettyFormatting) {
            IFormProcFactory formProcFactory = CFormProcFactory.CreateFormProcFactory();
            IHotFormsSession session = null;
            TemplateContextFactory templateContextFactory = Components.TemplateContext.CreateReadOnly;
            if (templateFilePath == null) {
                throw new ArgumentNullException(nameof(templateFilePath));
            }

            ITemplateContext templateContext;
            IImmutableList<TemplateField> templateFields;
            FileType templateType = GetFileType(templateFilePath);
            DateTime? templateTimeStamp;

            try {
                if (IsGraphicalFormTemplateType(templateType)) {
                    session = CreateFormsSession(out string errmsg);
                    if (session == null) {
                        throw new TemplateTranslationFatalException("Failed to create form session: " + errmsg);
                    }
                }

                templateContext = templateContextFactory(templateFilePath, null, null);
                templateFields = ImmutableList.CreateRange(ExtractTemplateFields(templateFilePath, formProcFactory, session, templateContext));
            }
            finally {
                templateTimeStamp = GetFileTimeStamp(templateFilePath);
                DestroyFormsSession(session);
                CFormProcFactory.FreeFormProcFactory(formProcFactory);
            }

            return CreatePartial(templateContext, templateFields, templateTimeStamp, usePrettyFormatting);
        }
        
        public static PartiallyTranslatedTemplate CreatePartial(ITemplateContext templateContext, IImmutableList<TemplateField> templateFields, DateTime? templateTimeStamp, bool usePrettyFormatting) {
            // Passes the default translators as method groups.
            return CreatePartial(templateContext, templateFields, templateTimeStamp, usePrettyFormatting, TranslatePartToJavascriptParser.TranslateTemplateProperties, TranslatePartToJavascriptParser.TranslateTemplateField, TranslatePartToJavascriptParser.TranslateComponent);
        }

        /// <summary>
        /// The three parts are translated on separate tasks while the caller waits synchronously;
        /// the results are merged the same way as in the sequential path.
        /// </summary>
        public static PartiallyTranslatedTemplate CreatePartial(ITemplateContext templateContext, IImmutableList<TemplateField> templateFields, DateTime? templateTimeStamp, bool usePrettyFormatting,
            TemplatePropertiesTranslator templatePropertiesTranslator, TemplateFieldTranslator templateFieldTranslator, ComponentTranslator componentTranslator) {
            if (templateContext == null) {
                throw new ArgumentNullException(nameof(templateContext));
            }

            if (!templateContext.IsReadOnly) {
                throw new ArgumentException($"Parameter '{nameof(templateContext)}' must be read-only");
            }

            if (templateFields == null) {
                throw new ArgumentNullException(nameof(templateFields));
            }

            if (templatePropertiesTranslator == null) {
                throw new ArgumentNullException(nameof(templatePropertiesTranslator));
            }

            if (templateFieldTranslator == null) {
                throw new ArgumentNullException(nameof(templateFieldTranslator));
            }

            if (componentTranslator == null) {
                throw new ArgumentNullException(nameof(componentTranslator));
            }

            IComponentContext componentContext = templateContext.ComponentContext;

            // Each part is built on its own thread-pool task; a failure in any of them makes Wait
            // throw an AggregateException.
            Task<TranslatedTemplateProperties> taskTP = Task.Run(() => TranslatedTemplateProperties.Create(templateContext, usePrettyFormatting, templatePropertiesTranslator));

            Task<TranslatedTemplateFields> taskTF = Task.Run(() => TranslatedTemplateFields.Create(templateContext, templateFields, usePrettyFormatting, templateFieldTranslator));

            Task<TranslatedComponents> taskTC = Task.Run(() => TranslatedComponents.Create(componentContext, usePrettyFormatting, componentTranslator));

            // Wait for all tasks in parallel, but the overall function is still sync.
            Task.WhenAll(taskTP, taskTF, taskTC).Wait();

            // Result does not block here because the wait above has completed every task.
            TranslatedTemplateProperties translatedTemplateProperties = taskTP.Result;
            TranslatedTemplateFields translatedTemplateFields = taskTF.Result;
            TranslatedComponents translatedComponents = taskTC.Result;

            return new PartiallyTranslatedTemplate(templateContext, templateFields, templateTimeStamp, translatedTemplateProperties, translatedTemplateFields, translatedComponents);
        }


        public static PartiallyTranslatedTemplate Create(string templateFilePath) {
            // Every entry that lacks the flag reads the same setting with the same default.
            bool usePrettyFormatting = GetHDRegBool(@"Internal", @"Pretty JavaScript", false);
            return Create(templateFilePath, usePrettyFormatting);
        }

        public static async Task<PartiallyTranslatedTemplate> CreateAsync(string templateFilePath,
            CancellationToken cancellationToken = default(CancellationToken)) {
            bool usePrettyFormatting = GetHDRegBool(@"Internal", @"Pretty JavaScript", false);
            return await CreateAsync(templateFilePath, usePrettyFormatting, cancellationToken);
        }

        public static PartiallyTranslatedTemplate Create(string templateFilePath, bool usePrettyFormatting) {
            TemplateContextFactory templateContextFactory = Components.TemplateContext.CreateReadOnly;
            // Builds a read-only context synchronously, with no component collection factory and
            // no cache.
            ITemplateContext templateContext = templateContextFactory(templateFilePath, null, null);
            return Create(templateFilePath, usePrettyFormatting, templateContext, null);
        }

        public static async Task<PartiallyTranslatedTemplate> CreateAsync(string templateFilePath, bool usePrettyFormatting,
            CancellationToken cancellationToken = default(CancellationToken)) {
            // The async path builds the context and its component collection with async factories,
            // passing the token on.
            TemplateContextFactoryAsync templateContextFactoryAsync = Components.TemplateContext.CreateTemplateContextAsync;
            ComponentCollectionFactoryAsync componentCollectionFactoryAsync = Components.ComponentContext.CreateComponentCollectionAsync;
            // The context is opened read-only, as the later overloads require.
            ITemplateContext templateContext = await templateContextFactoryAsync(templateFilePath, AccessMode.ReadOnly, componentCollectionFactoryAsync, cancellationToken);
            return await CreateAsync(templateFilePath, usePrettyFormatting, templateContext, cancellationToken);
        }

        public static PartiallyTranslatedTemplate Create(string templateFilePath, ITemplateContext templateContext) {
            // Uses the caller's context; no component cache is passed.
            bool usePrettyFormatting = GetHDRegBool(@"Internal", @"Pretty JavaScript", false);
            return Create(templateFilePath, usePrettyFormatting, templateContext, null);
        }

        public static async Task<PartiallyTranslatedTemplate> CreateAsync(string templateFilePath,
            ITemplateContext templateContext, CancellationToken cancellationToken = default(CancellationToken)) {
            // Uses the caller's context and passes the token on.
            bool usePrettyFormatting = GetHDRegBool(@"Internal", @"Pretty JavaScript", false);
            return await CreateAsync(templateFilePath, usePrettyFormatting, templateContext, cancellationToken);
        }
        
        /// <summary>
        /// Convenience entry: it owns a new factory and, for graphical templates, a forms session,
        /// and releases both after the full translation returns.
        /// </summary>
        public static PartiallyTranslatedTemplate Create(string templateFilePath, bool usePrettyFormatting, ITemplateContext templateContext, Dictionary<string, TranslatedComponents> translatedComponentsCache = null) {
            IFormProcFactory formProcFactory = CFormProcFactory.CreateFormProcFactory();
            IHotFormsSession session = null;
            if (templateFilePath == null) {
                throw new ArgumentNullException(nameof(templateFilePath));
            }

            if (templateContext == null) {
                throw new ArgumentNullException(nameof(templateContext));
            }

            FileType fileType = GetFileType(templateFilePath);

            try {
                if (IsGraphicalFormTemplateType(fileType)) {
                    session = CreateFormsSession(out string errmsg);
                    if (session == null) {
                        throw new TemplateTranslationFatalException("Failed to create form session: " + errmsg);
                    }
                }

                // ExtractTemplateFields is passed as the extractor; for non-graphical files the
                // session stays null.
                return Create(templateFilePath, usePrettyFormatting, templateContext, ExtractTemplateFields, formProcFactory, session, translatedComponentsCache);
            }
            finally {
                DestroyFormsSession(session);
                CFormProcFactory.FreeFormProcFactory(formProcFactory);
            }
        }

        public static async Task<PartiallyTranslatedTemplate> CreateAsync(string templateFilePath, bool usePrettyFormatting, ITemplateContext templateContext,
            CancellationToken cancellationToken = default(CancellationToken)) {
            IFormProcFactory formProcFactory = CFormProcFactory.CreateFormProcFactory();
            IHotFormsSession session = null;
            if (templateFilePath == null) {
                throw new ArgumentNullException(nameof(templateFilePath));
            }

            if (templateContext == null) {
                throw new ArgumentNullException(nameof(templateContext));
            }

            FileType fileType = GetFileType(templateFilePath);

            // Graphical templates are created synchronously inside the session's lifetime, so the
            // session is destroyed before the already completed result is returned.
            if (IsGraphicalFormTemplateType(fileType)) {
                PartiallyTranslatedTemplate ptt = null;
                try {
                    session = CreateFormsSession(out string errmsg);
                    if (session == null) {
                        throw new TemplateTranslationFatalException("Failed to create form session: " + errmsg);
                    }

                    // No cache is passed here, so every component of the context is translated.
                    ptt = Create(templateFilePath, usePrettyFormatting, templateContext,
                        ExtractTemplateFields, formProcFactory, session);
                }
                finally {
                    DestroyFormsSession(session);
                    CFormProcFactory.FreeFormProcFactory(formProcFactory);
                }

                // The result already exists; awaiting Task.FromResult simply returns it.
                return await Task.FromResult(ptt);
            }

            // Non-graphical templates need no forms session, so only the factory is freed, and
            // only after the awaited creation finishes.
            try {
                // The session passed here is always null, because graphical files returned above.
                return await CreateAsync(templateFilePath, usePrettyFormatting, templateContext, ExtractTemplateFields, formProcFactory, session, cancellationToken);
            }
            finally {
                CFormProcFactory.FreeFormProcFactory(formProcFactory);
            }
        }

        public static PartiallyTranslatedTemplate Create(string templateFilePath, ITemplateContext templateContext, TemplateFieldExtractor templateFieldExtractor, IFormProcFactory formProcFactory, 
            IHotFormsSession session = null) {
            // Reads the formatting setting, then delegates with no cache.
            bool usePrettyFormatting = GetHDRegBool(@"Internal", @"Pretty JavaScript", false);
            return Create(templateFilePath, usePrettyFormatting, templateContext, templateFieldExtractor, formProcFactory, session);
        }

        public static async Task<PartiallyTranslatedTemplate> CreateAsync(string templateFilePath, ITemplateContext templateContext, TemplateFieldExtractor templateFieldExtractor, IFormProcFactory formProcFactory,
            IHotFormsSession session = null, CancellationToken cancellationToken = default(CancellationToken)) {
            bool usePrettyFormatting = GetHDRegBool(@"Internal", @"Pretty JavaScript", false);
            return await CreateAsync(templateFilePath, usePrettyFormatting, templateContext, templateFieldExtractor, formProcFactory, session, cancellationToken);
        }

        public static PartiallyTranslatedTemplate Create(string templateFilePath, bool usePrettyFormatting, ITemplateContext templateContext, TemplateFieldExtractor templateFieldExtractor, IFormProcFactory formProcFactory,
            IHotFormsSession session = null, Dictionary<string, TranslatedComponents> translatedComponentsCache = null) {
            // Supplies the default translators for properties, fields and components.
            return Create(templateFilePath, usePrettyFormatting, templateContext, templateFieldExtractor, TranslatePartToJavascriptParser.TranslateTemplateProperties, TranslatePartToJavascriptParser.TranslateTemplateField, TranslatePartToJavascriptParser.TranslateComponent, formProcFactory, session, translatedComponentsCache);
        }

        public static async Task<PartiallyTranslatedTemplate> CreateAsync(string templateFilePath, bool usePrettyFormatting, ITemplateContext templateContext, TemplateFieldExtractor templateFieldExtractor, IFormProcFactory formProcFactory,
            IHotFormsSession session = null, CancellationToken cancellationToken = default(CancellationToken)) {
            // Supplies the default translators and passes the token on.
            return await CreateAsync(templateFilePath, usePrettyFormatting, templateContext, templateFieldExtractor, TranslatePartToJavascriptParser.TranslateTemplateProperties, TranslatePartToJavascriptParser.TranslateTemplateField, TranslatePartToJavascriptParser.TranslateComponent, formProcFactory, session, cancellationToken);
        }

        public static PartiallyTranslatedTemplate Create(string templateFilePath, bool usePrettyFormatting, ITemplateContext templateContext, TemplateFieldExtractor templateFieldExtractor,
            TemplatePropertiesTranslator templatePropertiesTranslator, TemplateFieldTranslator templateFieldTranslator, ComponentTranslator componentTranslator,
            IFormProcFactory formProcFactory, IHotFormsSession session = null, Dictionary<string, TranslatedComponents> translatedComponentsCache = null) {
            if (templateFilePath == null) {
                throw new ArgumentNullException(nameof(templateFilePath));
            }

            if (templateContext == null) {
                throw new ArgumentNullException(nameof(templateContext));
            }

            if (!templateContext.IsReadOnly) {
                throw new ArgumentException($"Parameter '{nameof(templateContext)}' must be read-only");
            }

            if (templateFieldExtractor == null) {
                throw new ArgumentNullException(nameof(templateFieldExtractor));
            }

            if (templatePropertiesTranslator == null) {
                throw new ArgumentNullException(nameof(templatePropertiesTranslator));
            }

            if (templateFieldTranslator == null) {
                throw new ArgumentNullException(nameof(templateFieldTranslator));
            }

            if (componentTranslator == null) {
                throw new ArgumentNullException(nameof(componentTranslator));
            }

            if (formProcFactory == null) {
                throw new ArgumentNullException(nameof(formProcFactory));
            }

            // Properties translate on their own task while components and fields are set up below.
            IComponentContext componentContext = templateContext.ComponentContext;

            // Starts before extraction, so property translation overlaps with reading the fields.
            Task<TranslatedTemplateProperties> taskTP = Task.Run(() => templatePropertiesTranslator(templateContext, usePrettyFormatting));

            TranslatedComponents translatedComponents = null;
            List<Task<TranslatedComponent>> tasksC = new List<Task<TranslatedComponent>>();
            // A cached translation is reused only when it was built from this very component
            // context instance (reference comparison) and with the same formatting flag; a
            // different context for the same file path is a miss and is re-translated.
            if (translatedComponentsCache != null && translatedComponentsCache.TryGetValue(componentContext.FilePath, out TranslatedComponents cachedComponents) && cachedComponents.ComponentContext == componentContext && cachedComponents.UsePrettyFormatting == usePrettyFormatting) {
                // Cache hit
                translatedComponents = cachedComponents;
            }
            else {
                // Cache miss
                foreach (Component comp in componentContext) {
                    // Each component gets its own task; the foreach variable is new per iteration,
                    // so each lambda captures its own component.
                    tasksC.Add(Task.Run(() => componentTranslator(comp, componentContext, usePrettyFormatting)));
                }
            }

            // Shared with the callback below; with ExtractTemplateFields as the extractor the
            // callback runs on the calling thread, so these locals are not touched concurrently.
            int fieldNumber = 0;
            HashSet<string> fieldSet = new HashSet<string>();
            List<Task<TranslatedTemplateField>> tasksF = new List<Task<TranslatedTemplateField>>();

            // The callback runs once per extracted field in document order. fieldNumber counts
            // every field, but only the first occurrence of each field text starts a translation
            // task, numbered one-based from that first occurrence. Example: fields "A", "B", "A"
            // give tasks for "A" with 1 and "B" with 2; the third field starts no task.
            ImmutableList<TemplateField> templateFields = ImmutableList.CreateRange(templateFieldExtractor(templateFilePath, formProcFactory, session, templateContext, f => {
                // The post-increment means fnr holds the zero-based index here; it is only used
                // after being reassigned to the one-based value below.
                int fnr = fieldNumber++;
                if (!fieldSet.Contains(f.FieldText)) {
                    fnr = fieldNumber;
                    fieldSet.Add(f.FieldText);
                    // f and fnr are captured per call, so each task translates the text and first
                    // position it was started for, while extraction goes on.
                    tasksF.Add(Task.Run(() => templateFieldTranslator(f.FieldText, templateContext, usePrettyFormatting, fnr, f.FieldLocation)));
                }
            }));

            // The time stamp is read once extraction has finished and before waiting on
            // translation.
            DateTime? templateTimeStamp = GetFileTimeStamp(templateFilePath);
            // Blocks the calling thread until properties, components and fields are all
            // translated; a failure in any task surfaces here as an AggregateException.
            Task.WhenAll(
                taskTP,
                Task.WhenAll(tasksC),
                Task.WhenAll(tasksF)
            ).Wait();
            // Safe to read Result without blocking because every task has completed in the wait
            // above.
            TranslatedTemplateProperties translatedTemplateProperties = taskTP.Result;

            // translatedComponents is still null only when the cache was not used.
            if (translatedComponents == null) {
                // Cache miss
                ImmutableDictionary<string, TranslatedComponent>.Builder componentsBuilder = ImmutableDictionary.CreateBuilder<string, TranslatedComponent>();
                foreach (Task<TranslatedComponent> task in tasksC) {
                    TranslatedComponent compTranslation = task.Result;
                    if (compTranslation != null) {
                        // Null translations are skipped. Add throws on a duplicate component name,
                        // so two translations with the same name fail the whole call.
                        componentsBuilder.Add(compTranslation.Component.Name, compTranslation);
                    }
                }

                // Built from this component context and formatting flag, the two values a later
                // cache lookup compares.
                translatedComponents = new TranslatedComponents(componentContext, usePrettyFormatting, componentsBuilder.ToImmutable());
                if (translatedComponentsCache != null) {
                    // The cache is bounded by clearing it entirely once it holds ten or more
                    // entries, rather than evicting single entries; the new entry is then added,
                    // so after a clear it holds one.
                    if (translatedComponentsCache.Count >= 10) { 
                        translatedComponentsCache.Clear();
                    }
                    // The component context's file path is the cache key, so a newer translation
                    // for the same path replaces the old entry.
                    translatedComponentsCache[componentContext.FilePath] = translatedComponents;
                }
            }

            ImmutableDictionary<string, TranslatedTemplateField>.Builder fieldsBuilder = ImmutableDictionary.CreateBuilder<string, TranslatedTemplateField>();
            // Only first occurrences started tasks, so the dictionary holds one translation per
            // distinct field text.
            foreach (Task<TranslatedTemplateField> task in tasksF) {
                TranslatedTemplateField tf = task.Result;
                // The indexer is used, so if two tasks ever return the same field text the later
                // one in task order wins instead of throwing.
                fieldsBuilder[tf.FieldText] = tf;
            }
            TranslatedTemplateFields translatedTemplateFields = new TranslatedTemplateFields(templateContext, usePrettyFormatting, fieldsBuilder.ToImmutable());

            // templateFields keeps every occurrence, repeats included, while the translated fields
            // hold one entry per text; the constructor maps between them by text.
            return new PartiallyTranslatedTemplate(templateContext, templateFields, templateTimeStamp, translatedTemplateProperties, translatedTemplateFields, translatedComponents);
        }

        /// <summary>
        /// Same steps as the synchronous overload, except that no component cache is used and the
        /// tasks are awaited, not waited on.
        /// </summary>
        public static async Task<PartiallyTranslatedTemplate> CreateAsync(string templateFilePath, bool usePrettyFormatting,
            ITemplateContext templateContext, TemplateFieldExtractor templateFieldExtractor,
            TemplatePropertiesTranslator templatePropertiesTranslator, TemplateFieldTranslator templateFieldTranslator, ComponentTranslator componentTranslator,
            IFormProcFactory formProcFactory, IHotFormsSession session = null, CancellationToken cancellationToken = default(CancellationToken)) {
            if (templateFilePath == null) {
                throw new ArgumentNullException(nameof(templateFilePath));
            }

            if (templateContext == null) {
                throw new ArgumentNullException(nameof(templateContext));
            }

            if (!templateContext.IsReadOnly) {
                throw new ArgumentException($"Parameter '{nameof(templateContext)}' must be read-only");
            }

            if (templateFieldExtractor == null) {
                throw new ArgumentNullException(nameof(templateFieldExtractor));
            }

            if (templatePropertiesTranslator == null) {
                throw new ArgumentNullException(nameof(templatePropertiesTranslator));
            }

            if (templateFieldTranslator == null) {
                throw new ArgumentNullException(nameof(templateFieldTranslator));
            }

            if (componentTranslator == null) {
                throw new ArgumentNullException(nameof(componentTranslator));
            }

            if (formProcFactory == null) {
                throw new ArgumentNullException(nameof(formProcFactory));
            }

            // Taken from the template context, as in the synchronous overload.
            IComponentContext componentContext = templateContext.ComponentContext;

            // Cancellation is only checked between steps; tasks already started are not cancelled
            // by the token.
            Task<TranslatedTemplateProperties> taskTP = Task.Run(() => templatePropertiesTranslator(templateContext, usePrettyFormatting));
            cancellationToken.ThrowIfCancellationRequested();

            List<Task<TranslatedComponent>> tasksC = new List<Task<TranslatedComponent>>();
            // Every component is translated; cancellation is checked after each task starts.
            foreach (Component comp in componentContext) {
                tasksC.Add(Task.Run(() => componentTranslator(comp, componentContext, usePrettyFormatting)));
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Callback state, as in the synchronous overload.
            int fieldNumber = 0;
            HashSet<string> fieldSet = new HashSet<string>();
            List<Task<TranslatedTemplateField>> tasksF = new List<Task<TranslatedTemplateField>>();

            // Same de-duplication as the synchronous path: one translation task per distinct field
            // text, numbered by its first one-based position, with cancellation checked after each
            // field.
            ImmutableList<TemplateField> templateFields = ImmutableList.CreateRange(templateFieldExtractor(templateFilePath, formProcFactory, session, templateContext, f => {
                int fnr = fieldNumber++;
                if (!fieldSet.Contains(f.FieldText)) {
                    fnr = fieldNumber;
                    fieldSet.Add(f.FieldText);
                    tasksF.Add(Task.Run(() => templateFieldTranslator(f.FieldText, templateContext, usePrettyFormatting, fnr, f.FieldLocation)));
                }
                cancellationToken.ThrowIfCancellationRequested();
            }));

            // Read after extraction, as in the synchronous path.
            DateTime? templateTimeStamp = GetFileTimeStamp(templateFilePath);
            cancellationToken.ThrowIfCancellationRequested();

            // Awaiting rethrows the first exception of a faulted task instead of an
            // AggregateException.
            await Task.WhenAll(taskTP, Task.WhenAll(tasksC), Task.WhenAll(tasksF));
            // Even after all tasks complete, a cancellation requested meanwhile discards the
            // result.
            cancellationToken.ThrowIfCancellationRequested();

            TranslatedTemplateProperties translatedTemplateProperties = taskTP.Result;
            ImmutableDictionary<string, TranslatedComponent>.Builder componentsBuilder = ImmutableDictionary.CreateBuilder<string, TranslatedComponent>();
            foreach (Task<TranslatedComponent> task in tasksC) {
                TranslatedComponent compTranslation = task.Result;
                if (compTranslation != null) {
                    // Add throws on a duplicate component name, as in the synchronous path.
                    componentsBuilder.Add(compTranslation.Component.Name, compTranslation);
                }
            }
            // This result is not cached.
            TranslatedComponents translatedComponents = new TranslatedComponents(componentContext, usePrettyFormatting, componentsBuilder.ToImmutable());
            cancellationToken.ThrowIfCancellationRequested();
            
            ImmutableDictionary<string, TranslatedTemplateField>.Builder fieldsBuilder = ImmutableDictionary.CreateBuilder<string, TranslatedTemplateField>();
            foreach (Task<TranslatedTemplateField> task in tasksF) {
                TranslatedTemplateField tf = task.Result;
                // The indexer keeps the last translation in task order for a text.
                fieldsBuilder[tf.FieldText] = tf;
            }
            TranslatedTemplateFields translatedTemplateFields = new TranslatedTemplateFields(templateContext, usePrettyFormatting, fieldsBuilder.ToImmutable());

            cancellationToken.ThrowIfCancellationRequested();

            // Reaching here means no cancellation was seen at any check.
            return new PartiallyTranslatedTemplate(templateContext, templateFields, templateTimeStamp, translatedTemplateProperties, translatedTemplateFields, translatedComponents);
        }

        // This dump doesn't contain all contained information, but is good enough to test against
        public string Dump() {
            StringBuilder sb = new StringBuilder();
            // Sections are separated by marker lines so tests can compare the text predictably.
            sb.AppendLine("Errors:");
            foreach (ErrorInfo error in Errors) {
                // Each message is escaped with Json.Escape so line breaks inside it do not split
                // the dump lines.
                sb.AppendLine(Json.Escape(error.Message, false));
            }
            sb.AppendLine(@">>>><<<<");

            sb.AppendLine("Referenced components:");
            // Printed in set order, as ComponentRefs enumerates.
            foreach (Component comp in ComponentRefs) {
                sb.AppendLine("\t" + comp.Name);
            }
            sb.AppendLine(@">>>><<<<");

            sb.AppendLine(@"Template dependencies:");
            foreach (FileDependency dep in TemplateDependencies) {
                sb.AppendLine($"{dep.FileName}  {dep.DependencyType}");
            }
            sb.AppendLine(@">>>><<<<");

            sb.AppendLine(@"------------------------------------------------------------------------");
            sb.AppendLine(@"Translated template properties");
            sb.AppendLine(@"------------------------------------------------------------------------");
            sb.Append(TranslatedTemplateProperties.Dump());
            sb.AppendLine(@"------------------------------------------------------------------------");

            sb.AppendLine(@"Translated template fields");
            sb.AppendLine(@"------------------------------------------------------------------------");
            // Passes the field texts in document order with repeats, so the dump follows the
            // template's field sequence.
            sb.Append(TranslatedTemplateFields.Dump(TemplateFields.Select(f => f.FieldText)));
            sb.AppendLine(@"------------------------------------------------------------------------");

            sb.AppendLine(@"Translated components");
            sb.AppendLine(@"------------------------------------------------------------------------");
            // Components are dumped against the template's properties, with null as the second
            // argument.
            sb.Append(TranslatedComponents.Dump(TemplateContext.TemplateProperties, null));

            return sb.ToString();
        }
    }
}
