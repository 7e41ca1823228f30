/*
 * Translates a parsed template, and the components it references, into interview source text. It
 * can also write an XML manifest that describes a translated template. TranslateTemplate stores
 * the options and caller-owned output collections in fields, runs the CParser base through
 * ParseItem, and then copies the reference maps built during the parse into the caller's sets.
 * While parsing, ProcessComponentReference records which template or component referred to which
 * component and queues the target; EmitQueuedComponents drains that queue through EmitComponent
 * into the abstract Emit methods of a derived class. Output is split across four SourceCodeStreams
 * that BeginEmitting opens and EndEmitting stitches together, and BulkEmit reuses precomputed text
 * from a partially translated template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Diagnostics;

using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Logging;

using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;

namespace EvmeDex.Platform.Parser
{
    // -----------------------------------------------------------------------------------

    public abstract class TranslationParser : CParser
    {
        // Symbols
        protected const string Result = "result";
        protected const string ErrorText = "errorText";
        protected const string CondResult = "condResult";

        // Options used for translation
        protected TranslationOptions _translationOptions;
        /// <summary>
        /// Receives each variable passed to AddToVariableCollection, which turns into a no-op while
        /// this is null. TranslateTemplate replaces it on every call with the caller's collection.
        /// </summary>
        protected IVarCollection _varCollection;
        /// <summary>
        /// Caller-owned set that AddTemplateDependency fills. A null set turns dependency recording
        /// off.
        /// </summary>
        protected HashSet<FileDependency> _templateDependencies;
        /// <summary>
        /// Cleared to null by InitParser at the start of every parse.
        /// </summary>
        protected IFormMarker _marker;
        /// <summary>
        /// Reset to false by InitParser, so a value set during one translation never carries into
        /// the next.
        /// </summary>
        protected bool _emitGetVarValueAllowUnans;
        /// <summary>
        /// Per run: component file path, compared case-insensitively, mapped to the ids of
        /// components in that file that the template itself references. TranslateTemplate recreates
        /// it and converts it to TargetComponentLibrary entries only when the parse succeeds.
        /// </summary>
        private Dictionary<string, HashSet<ComponentId>> _templateToComponentRefs;
        /// <summary>
        /// Per run: source component file path, then source component id, then target file path,
        /// then target component ids. Both path levels ignore case. Filled by
        /// AddComponentToComponentReference and flattened into SourceComponentLibrary entries by
        /// TranslateTemplate.
        /// </summary>
        private Dictionary<string, Dictionary<ComponentId, Dictionary<string, HashSet<ComponentId>>>> _componentToComponentRefs;

        // Emit methods
        protected abstract void EmitBeginInterview();
        protected abstract void EmitEndInterview();
        /// <summary>
        /// The Begin/End pairs are not all written to one stream. BeginEmitting and EndEmitting
        /// call the interview pair with _invStrm as the target, the components pair with _compStrm
        /// redirected in, and the data sources pair with _dataSourceStrm redirected in.
        /// </summary>
        protected abstract void EmitBeginComponents();
        protected abstract void EmitEndComponents();
        protected abstract void EmitBeginDataSources();
        protected abstract void EmitEndDataSources();
        protected abstract void EmitPreference(string name, string value);
        protected abstract void EmitVariable(Component var, string useOnlyWithAskInstruction = null);
        protected abstract void EmitDialog(Dialog varList);
        protected abstract void EmitComputation(ComputedVariable compVar);
        protected abstract void EmitRecordVariable(RecordVariable recordVar);
        protected abstract void EmitTableVariable(TableVariable tableVar);
        protected abstract void EmitFixedTable(FixedTable fixedTable, Component[] location = null);
        protected abstract void EmitFormat(Format format);
        protected abstract void EmitTextValidation(TextValidation validation);
        protected abstract void EmitDataSource(DataSource dataSource);
        #region Emitter stream

        /// <summary>
        /// Current output target. Every emit helper writes through this field, so code that must
        /// write elsewhere swaps it for _compStrm or _dataSourceStrm and swaps it back.
        /// TranslateTemplate overwrites this initial instance with the caller's stream.
        /// </summary>
        protected SourceCodeStream _invStrm = new SourceCodeStream();

        #endregion

        /// <summary>
        /// TranslateTemplate overwrites this initial set with the caller's collection. BulkEmit and
        /// AddDataSourceDependency add to it, and AddDataSourceDependency skips the add when it is
        /// null.
        /// </summary>
        protected HashSet<DataSource> _dataSourceDependencies = new HashSet<DataSource>();

        /// <summary>
        /// Emptied by CleanupParser at the end of each parse.
        /// </summary>
        protected Stack<int> _ifBlockStack = new Stack<int>();

        /// <summary>
        /// Components already emitted in this run. IsComponentEmitted checks it and
        /// ComponentEmitted adds to it, which keeps a component from being emitted twice.
        /// </summary>
        protected HashSet<Component> _compTable = new HashSet<Component>();
        /// <summary>
        /// Merge variables already defined in the emitted output, kept through
        /// IsMergeVariableDefined and DefineMergeVariable and cleared per parse.
        /// </summary>
        protected HashSet<Variable> _mergeVarTable = new HashSet<Variable>();
        /// <summary>
        /// Components waiting to be emitted, in reference order.
        /// </summary>
        protected Queue<Component> _compQ = new Queue<Component>();
        /// <summary>
        /// Names of the components currently in _compQ. QueueComponent uses it to skip a name that
        /// is already waiting, and EmitQueuedComponents removes a name on dequeue so the component
        /// can be queued again later.
        /// </summary>
        protected HashSet<string> _compQset = new HashSet<string>();

        /// <summary>
        /// Collects component definitions. EndEmitting appends it to the interview stream after the
        /// method stream and before EmitEndInterview.
        /// </summary>
        protected SourceCodeStream _compStrm = new SourceCodeStream();
        /// <summary>
        /// Collects method bodies. EndEmitting places them ahead of the components section.
        /// </summary>
        protected SourceCodeStream _methodStrm = new SourceCodeStream();
        /// <summary>
        /// Collects data source definitions. EndEmitting places them after EmitEndInterview.
        /// </summary>
        protected SourceCodeStream _dataSourceStrm = new SourceCodeStream();
        /// <summary>
        /// Ids of data sources already emitted in this run. AddDataSourceDependency uses it to drop
        /// repeats.
        /// </summary>
        protected HashSet<string> _dataSourceIds = new HashSet<string>();

        public TranslationParser() { }

        /// <summary>
        /// Gets or sets the dictionary of files that are checked for existence by the parser and
        /// their modified date/times, or <see langword="null"/> if such a dictionary does not exist.
        /// </summary>
        public Dictionary<string, DateTime?> TriggerFiles { get; set; }

        /// <summary>
        /// Gets or sets the set of files that the parser was unable to find or <see langword="null"/>
        /// if such a set does not exist.
        /// </summary>
        public HashSet<string> MissingFiles { get; set; }

        /// <summary>
        /// Gets or sets the list of full component names that have already been emitted or
        /// <see langword="null"/> if such a list does not exist.
        /// </summary>
        public List<string> EmittedComponentsList { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether a CFL_ROW_REPEAT instruction was emitted.
        /// </summary>
        public bool HasRowRepeat { get; set; }

        /// <summary>
        /// Convenience overload that gathers all outputs into a fresh TranslationResult. The four
        /// public properties are pointed at the result's own collections for the duration of the
        /// call, so everything the parse records lands in the result. The properties' previous
        /// values are put back afterwards, so a nested call leaves the outer translation's state
        /// intact.
        /// </summary>
        public bool TranslateTemplate(CParseItem parseItem, TranslationOptions translationOptions, out TranslationResult result, IEnumerable<string> emittedComponentsList = null)
        {
            // Clone up the state so this can be reentrant
            var origInvStrm = new SourceCodeStream();
            var origTriggerFiles = TriggerFiles;
            var origMissingFiles = MissingFiles;
            var origEmittedComponentsList = EmittedComponentsList;
            var origHasRowRepeat = HasRowRepeat;

            result = new TranslationResult();
            // From here until the restore, writes to these properties go straight into the result
            // object.
            TriggerFiles = result.TriggerFiles;
            MissingFiles = result.MissingFiles;
            EmittedComponentsList = result.EmittedComponentsList;
            // Add the incoming emittedComponentsList to the fresh one created above to take care of components in the assembly that are not emitted.
            if (emittedComponentsList != null)
            {
                // The caller's names are added to the fresh list because GetInitialComponents
                // reads this list to find components to copy in, then clears it so that
                // FastEmitComponent can repopulate it.
                EmittedComponentsList.AddRange(emittedComponentsList);
            }

            // Starts false so the result reports only row repeats emitted by this translation.
            HasRowRepeat = false;

            bool bSuccess = TranslateTemplate(parseItem, translationOptions, origInvStrm, result.VarCollection, result.TemplateToComponentRefs, result.ComponentToComponentRefs, result.DependentFiles, result.DataSources);

            if (!bSuccess)
            {
                // On failure the parser's last error text and context become a single ErrorInfo.
                // The emitted text and flags are still copied into the result.
                result.Errors.Add(new ErrorInfo(GetParseErrorText(), GetParseErrorContext()));
            }
            // Copied on failure as well, so a failed result can hold partial interview text.
            result.EmittedInterview = origInvStrm.ToString();
            result.HasRowRepeat = HasRowRepeat;

            // Restore the saved state
            EmittedComponentsList = origEmittedComponentsList;
            TriggerFiles = origTriggerFiles;
            MissingFiles = origMissingFiles;
            HasRowRepeat = origHasRowRepeat;

            return bSuccess;
        }

        /// <summary>
        /// Translates a template file to something that a EvmeDex Template Engine can run. The 
        /// translator can translate a template and all of the Control Files that the template uses. 
        /// Multiple Control Files can be specified and the order in which they are specified indicates 
        /// the order of precedence that the Control Files should have. The translated template is stored
        /// in invStrm.
        /// </summary>
        public bool TranslateTemplate(CParseItem parseItem, TranslationOptions translationOptions, SourceCodeStream invStrm,
            IVarCollection varCollection, HashSet<TargetComponentLibrary> templateToComponentRefs,
            HashSet<SourceComponentLibrary> componentToComponentRefs, HashSet<FileDependency> templateDependencies, HashSet<DataSource> dataSourceDependencies)
        {
            // We take this from the first interview translated in a package.
            if (parseItem.PartiallyTranslatedTemplate != null)
            {
                // When a partially translated template is present, its pretty-formatting flag
                // replaces the caller's choice. Copied component text then matches the formatting
                // of the newly emitted text.
                if (parseItem.PartiallyTranslatedTemplate.UsePrettyFormatting)
                {
                    translationOptions |= TranslationOptions.UsePrettyFormatting;
                }
                else
                {
                    translationOptions &= ~TranslationOptions.UsePrettyFormatting;
                }
            }
            // These fields must be set before ParseItem runs: InitParser reads _translationOptions
            // to configure the streams, and the Add* helpers write into the collections stored
            // here.
            _translationOptions = translationOptions;
            _invStrm = invStrm;
            _varCollection = varCollection;
            _templateDependencies = templateDependencies;
            _dataSourceDependencies = dataSourceDependencies;
            // Fresh case-insensitive maps for each call, so references from an earlier translation
            // never leak into this one.
            _templateToComponentRefs = new Dictionary<string, HashSet<ComponentId>>(StringComparer.OrdinalIgnoreCase);
            _componentToComponentRefs = new Dictionary<string, Dictionary<ComponentId, Dictionary<string, HashSet<ComponentId>>>>(StringComparer.OrdinalIgnoreCase);

            // On failure the caller's reference sets are left untouched. Only dependencies and
            // data sources already added during the parse remain.
            bool bSuccess = ParseItem(parseItem, ParsePurposeType.UndefinedPurpose);
            if (!bSuccess)
            {
                return false;
            }

            // One TargetComponentLibrary per component file, holding the ids of every component in
            // that file referenced by the template.
            foreach (var kvp in _templateToComponentRefs)
            {
                templateToComponentRefs.Add(new TargetComponentLibrary(kvp.Key, kvp.Value));
            }

            foreach (var kvp in _componentToComponentRefs)
            {
                // Flattens the three-level map. Each source file becomes a SourceComponentLibrary,
                // each source component in it becomes a SourceComponent, and each target file
                // under that component becomes a TargetComponentLibrary.
                componentToComponentRefs.Add(new SourceComponentLibrary(kvp.Key, kvp.Value.Select(sourceComponent =>
                    new SourceComponent(sourceComponent.Key, sourceComponent.Value.Select(targetComponentLibrary =>
                        new TargetComponentLibrary(targetComponentLibrary.Key, targetComponentLibrary.Value))))));
            }
            return true;
        }

        // ---------------------------------------------------------------------------------
        // Utility methods
        // ---------------------------------------------------------------------------------

        public static string EscapeIdent(string szText)
        {
            if (szText is null)
            {
                throw new ArgumentNullException(nameof(szText));
            }

            // Builds an identifier-safe form of the text. Each character that is not an ASCII
            // letter or digit, and a first character that is not a letter, becomes "_" plus four
            // uppercase hex digits. For example "1a b" gives "_0031a_0020b". Because "_" is also
            // escaped (to "_005F"), the output cannot be confused with unescaped input.
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < szText.Length; i++)
            {
                char ch = szText[i];

                // The ch > 127 test escapes non-ASCII letters and digits even though
                // char.IsLetterOrDigit accepts them. For example 'é' becomes "_00E9".
                if ((i == 0 && !char.IsLetter(ch)) || !char.IsLetterOrDigit(ch) || ch > 127)
                {
                    sb.AppendFormat("_{0:X4}", (uint)ch);
                }
                else
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Passing null for both prefix and namespace writes a plain attribute with no namespace
        /// qualification.
        /// </summary>
        private static void WriteAttribute(XmlWriter writer, string name, string value)
            => writer.WriteAttributeString(null, name, null, value);

        private static void WriteAttribute(XmlWriter writer, string name, int value)
            => writer.WriteAttributeString(null, name, null, value.ToString());

        /// <summary>
        /// With bIndent set, non-null text is wrapped in a CRLF and two tabs before and a CRLF and
        /// one tab after, so element content sits indented on its own line inside the tab-indented
        /// manifest.
        /// </summary>
        private static void WriteElementString(XmlWriter writer, string text, bool bIndent = true)
        {
            if (text != null && bIndent)
            {
                text = "\r\n\t\t" + text + "\r\n\t";
            }
            writer.WriteString(text);
        }

        /// <summary>
        /// Writes the manifest XML for a translated template to manifestFilePath and returns
        /// whether it succeeded. The root element gets identifying attributes, followed by optional
        /// title, description, variables, dependencies, additionalFiles and dataSources sections,
        /// each written only when non-empty. The first failure stops later sections, sets
        /// errorText, and deletes the partly written file.
        /// </summary>
        public static bool WriteTemplateManifest(string manifestFilePath, TranslatedTemplate translatedTemplate,
            TranslationOptions translationOptions, IVarCollection varCollection, out string errorText)
        { 
            // Makes an existing file at this path writable first, so a read-only manifest left by
            // an earlier run can be replaced.
            Util.MakeFileWritable(manifestFilePath);

            FileStream fileStream;

            try
            {
                // FileMode.Create truncates an existing file, and FileShare.None blocks other
                // opens while the manifest is written.
                fileStream = new FileStream(manifestFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            }
            catch (Exception)
            {
                // Any exception from opening the file is reported only as this message. No file is
                // left behind, because none was opened.
                errorText = string.Concat("Failed to create the template manifest file: \r\n\r\n     ", manifestFilePath, "     \r\n\r\n");
                return false;
            }

            fileStream.SetLength(0);

            errorText = string.Empty;
            bool bSucceeded = true;

            // CheckCharacters = false lets text from the template pass through without the writer
            // rejecting characters that are invalid in XML. Indentation uses tabs, matching the
            // padding WriteElementString adds.
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Async = false,
                ConformanceLevel = ConformanceLevel.Document,
                CheckCharacters = false,
                Encoding = new UTF8EncodingEx(),
                Indent = true,
                IndentChars = "\t"
            };

            XmlWriter xmlWriter = XmlWriter.Create(fileStream, settings);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("templateManifest", "http://www.docvendor.example/schemas/template_manifest/2016");

            // The root element's default namespace is repeated as an explicit xmlns attribute
            // holding the same value.
            WriteAttribute(xmlWriter, "xmlns", "http://www.docvendor.example/schemas/template_manifest/2016");
            WriteAttribute(xmlWriter, "templateId", translatedTemplate.TemplateId);
            WriteAttribute(xmlWriter, "evmedexVersion", "12.0.0.0");
            WriteAttribute(xmlWriter, "fileName", Path.GetFileName(translatedTemplate.FilePath));
            WriteAttribute(xmlWriter, "effectiveCmpFile", Path.GetFileName(translatedTemplate.EffectiveCmpFilePath));

            // The warningDays and extensionDays attributes are written only alongside an
            // expiration date, and only when positive.
            if (translatedTemplate.ExpirationDate.HasValue)
            {
                WriteAttribute(xmlWriter, "expirationDate", Util.DateToXmlDateString(translatedTemplate.ExpirationDate));
                if (translatedTemplate.WarningDays > 0) WriteAttribute(xmlWriter, "warningDays", translatedTemplate.WarningDays);
                if (translatedTemplate.ExtensionDays > 0) WriteAttribute(xmlWriter, "extensionDays", translatedTemplate.ExtensionDays);
            }

            // Only spaces are trimmed. A title made only of spaces, or a null title, produces no
            // title element.
            string templateTitle = (translatedTemplate.Title ?? string.Empty).Trim(' ');
            if (!string.IsNullOrEmpty(templateTitle))
            {
                xmlWriter.WriteStartElement("title");
                WriteElementString(xmlWriter, templateTitle);
                xmlWriter.WriteEndElement();
            }

            string templateDescription = (translatedTemplate.Description ?? string.Empty).Trim(' ');
            if (!string.IsNullOrEmpty(templateDescription))
            {
                xmlWriter.WriteStartElement("description");
                WriteElementString(xmlWriter, templateDescription);
                xmlWriter.WriteEndElement();
            }

            // The variables section lists every entry of varCollection with its answer type mapped
            // to a manifest type name.
            varCollection.GetCount(out int count);
            if (count > 0)
            {
                xmlWriter.WriteStartElement("variables");
                // bSucceeded is part of the loop condition, so the first GetItem failure ends the
                // loop. The rest of the manifest is then skipped and the file is deleted.
                for (int i = 0; bSucceeded && i < count; i++)
                {
                    if (!varCollection.GetItem(i, out string varName, out string _, out IVarCollection.AnswerTypeID typeId))
                    {
                        errorText = varCollection.GetErrorText();
                        bSucceeded = false;
                    }
                    else
                    {
                        xmlWriter.WriteStartElement("variable");
                        WriteAttribute(xmlWriter, "name", varName);
                        string strTypeId;
                        switch (typeId)
                        {
                            case IVarCollection.AnswerTypeID.TEXT_TYPE: strTypeId = "text"; break;
                            case IVarCollection.AnswerTypeID.NUMBER_TYPE: strTypeId = "number"; break;
                            case IVarCollection.AnswerTypeID.DATE_TYPE: strTypeId = "date"; break;
                            case IVarCollection.AnswerTypeID.IMAGE_TYPE: strTypeId = "image"; break;
                            case IVarCollection.AnswerTypeID.TRUE_FALSE_TYPE: strTypeId = "trueFalse"; break;
                            case IVarCollection.AnswerTypeID.MULTCHOICE_TYPE: strTypeId = "multipleChoice"; break;
                            case IVarCollection.AnswerTypeID.RECORD_TYPE: strTypeId = "record"; break;
                            case IVarCollection.AnswerTypeID.TEXT_LIST_TYPE: strTypeId = "textList"; break;
                            case IVarCollection.AnswerTypeID.NUMBER_LIST_TYPE: strTypeId = "numberList"; break;
                            case IVarCollection.AnswerTypeID.DATE_LIST_TYPE: strTypeId = "dateList"; break;
                            case IVarCollection.AnswerTypeID.TRUE_FALSE_LIST_TYPE: strTypeId = "trueFalseList"; break;
                            case IVarCollection.AnswerTypeID.RECORD_LIST_TYPE: strTypeId = "recordList"; break;
                            // Answer types with no mapping above are written as "none" instead of
                            // failing the manifest.
                            default: strTypeId = "none"; break;
                        }
                        WriteAttribute(xmlWriter, "type", strTypeId);
                        xmlWriter.WriteEndElement();
                    }
                }
                xmlWriter.WriteEndElement();
            }

            if (bSucceeded)
            {
                // Each dependency gets only its file name. Directories are dropped, except in the
                // hint path below.
                if (translatedTemplate.DependentFiles.Count > 0)
                {
                    xmlWriter.WriteStartElement("dependencies");
                    foreach (FileDependency fileDependency in translatedTemplate.DependentFiles)
                    {
                        xmlWriter.WriteStartElement("dependency");
                        WriteAttribute(xmlWriter, "fileName", Path.GetFileName(fileDependency.FileName));

                        // Only a test-in-browser translation records the dependency's directory as
                        // hintPath.
                        if ((translationOptions & TranslationOptions.TestInBrowserTranslation) != 0)
                        {
                            WriteAttribute(xmlWriter, "hintPath", Path.GetDirectoryName(fileDependency.FileName));
                        }

                        string strDependencyType = string.Empty;
                        switch (fileDependency.DependencyType)
                        {
                            case FileDependencyType.ConfigFile: strDependencyType = "configFile"; break;
                            case FileDependencyType.BaseCmpFile: strDependencyType = "baseCmpFile"; break;
                            case FileDependencyType.PointedToCmpFile: strDependencyType = "pointedToCmpFile"; break;
                            case FileDependencyType.TemplateInsert: strDependencyType = "templateInsert"; break;
                            case FileDependencyType.ImageInsert: strDependencyType = "imageInsert"; break;
                            case FileDependencyType.InterviewImage: strDependencyType = "interviewImage"; break;
                            case FileDependencyType.Assemble: strDependencyType = "assemble"; break;
                            case FileDependencyType.AssembleWithInterview: strDependencyType = "assembleWithInterview"; break;
                            case FileDependencyType.AdditionalTemplate: strDependencyType = "additionalTemplate"; break;
                            // An unmapped dependency type marks failure. The remaining
                            // dependencies are still written, but every later section is skipped
                            // and the file is deleted.
                            default:
                                errorText = "Encountered an invalid template dependency type when creating the manifest for the template:\r\n\r\n     " +
                                    translatedTemplate.FilePath + "     \r\n\r\n";
                                bSucceeded = false;
                                break;
                        }
                        WriteAttribute(xmlWriter, "type", strDependencyType);

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }

                // Additional files carry only a file name, with no type attribute.
                if (bSucceeded && translatedTemplate.AdditionalFiles.Count > 0)
                {
                    xmlWriter.WriteStartElement("additionalFiles");
                    foreach (FileDependency fileDependency in translatedTemplate.AdditionalFiles)
                    {
                        xmlWriter.WriteStartElement("file");
                        WriteAttribute(xmlWriter, "fileName", Path.GetFileName(fileDependency.FileName));
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }

                if (bSucceeded && translatedTemplate.DataSources.Count > 0)
                {
                    xmlWriter.WriteStartElement("dataSources");

                    // A single buffer is shared by the data source type, field type and backfill
                    // names. Each switch assigns it before it is written, except on its failing
                    // default branch.
                    string strType = string.Empty;

                    foreach (DataSource dataSource in translatedTemplate.DataSources)
                    {
                        xmlWriter.WriteStartElement("dataSource");
                        WriteAttribute(xmlWriter, "id", dataSource.Id);
                        WriteAttribute(xmlWriter, "name", dataSource.Name);
                        switch (dataSource.Type)
                        {
                            case DataSourceType.CurrentAnswerFile: strType = "currentAnswerFile"; break;
                            case DataSourceType.AnswerFile: strType = "answerFile"; break;
                            case DataSourceType.DatabaseComponent: strType = "databaseComponent"; break;
                            case DataSourceType.Custom: strType = "custom"; break;
                            default:
                                errorText = "Encountered an invalid data source dependency type when creating the manifest for the template:\r\n\r\n     " +
                                    translatedTemplate.FilePath + "     \r\n\r\n";
                                bSucceeded = false;
                                break;
                        }
                        WriteAttribute(xmlWriter, "type", strType);
                        // Fields are written only while no failure has occurred, so a bad data
                        // source type leaves that dataSource element without fields.
                        if (bSucceeded)
                        {
                            foreach (DataSourceField dataSourceField in dataSource.GetFields())
                            {
                                xmlWriter.WriteStartElement("dataSourceField");
                                WriteAttribute(xmlWriter, "sourceName", dataSourceField.Name);
                                switch (dataSourceField.ValType)
                                {
                                    // Multiple-choice fields are stored in the manifest as "text".
                                    case ValType.Text:
                                    case ValType.MultipleChoice:
                                        strType = "text";
                                        break;
                                    case ValType.Number:
                                        strType = "number";
                                        break;
                                    case ValType.Date:
                                        strType = "date";
                                        break;
                                    case ValType.TrueFalse:
                                        strType = "trueFalse";
                                        break;
                                    default:
                                        errorText = "Encountered an invalid data source field data type when creating the manifest for the template:\r\n\r\n     " +
                                            translatedTemplate.FilePath + "     \r\n\r\n";
                                        bSucceeded = false;
                                        break;
                                }
                                WriteAttribute(xmlWriter, "type", strType);
                                switch (dataSourceField.BackfillType)
                                {
                                    case BackfillType.BackfillNever: strType = "never"; break;
                                    case BackfillType.BackfillAlways: strType = "always"; break;
                                    case BackfillType.BackfillPrompt: strType = "prompt"; break;
                                    case BackfillType.BackfillDoNotAllow: strType = "doNotAllow"; break;
                                    default:
                                        errorText = "Encountered an invalid data source field backfill type when creating the manifest for the template:\r\n\r\n     " +
                                            translatedTemplate.FilePath + "     \r\n\r\n";
                                        bSucceeded = false;
                                        break;
                                }
                                WriteAttribute(xmlWriter, "backfill", strType);
                                // isKey appears only on key fields. Non-key fields omit it.
                                if (dataSourceField.IsKey)
                                {
                                    WriteAttribute(xmlWriter, "isKey", "true");
                                }
                                xmlWriter.WriteEndElement();
                            }
                        }
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }

                // The document is closed and flushed only on success. On failure the stream is
                // closed and the file deleted, so no truncated manifest remains.
                if (bSucceeded)
                {
                    xmlWriter.WriteEndDocument();
                    xmlWriter.Flush();
                }
            }

            fileStream.Close();
            if (!bSucceeded)
            {
                File.Delete(manifestFilePath);
            }

            return bSucceeded;
        }

        // ---------------------------------------------------------------------------------
        // Overrides
        // ---------------------------------------------------------------------------------

        protected override void InitParser()
        {
            // Runs the base initialization first, then sets this parser's per-run state. All four
            // streams take their formatting from _translationOptions, which TranslateTemplate
            // assigns before calling ParseItem.
            base.InitParser();

            bool bUsePrettyFormatting = (_translationOptions & TranslationOptions.UsePrettyFormatting) != 0;

            _emitGetVarValueAllowUnans = false;

            _invStrm.SetPrettyFormatting(bUsePrettyFormatting);
            _compStrm.SetPrettyFormatting(bUsePrettyFormatting);
            _methodStrm.SetPrettyFormatting(bUsePrettyFormatting);
            _dataSourceStrm.SetPrettyFormatting(bUsePrettyFormatting);

            _marker = null;
        }

        protected override void CleanupParser()
        {
            // Empties every per-run table, queue and auxiliary stream. _invStrm is left alone
            // because it is the caller's output and already holds the finished interview text.
            _ifBlockStack.Clear();
            _compQ.Clear();
            _compQset.Clear();
            _compTable.Clear();
            _mergeVarTable.Clear();
            _compStrm.Clear();
            _methodStrm.Clear();
            _dataSourceStrm.Clear();
            _dataSourceIds.Clear();

            base.CleanupParser();
        }

        protected override IFormProc GetFormProc(TmplParseItem tmplParseItem)
        {
            // Returns null after recording an error when the template has no form processor, or
            // when the processor belongs to a form that cannot be translated.
            IFormProc formProc = tmplParseItem.GetTmplFormProc(GetFormProcMode());

            if (formProc is null)
            {
                SetError(tmplParseItem.GetLastError(), NO_SCANNER_POS);
            }
            else if (formProc.GetClass() == FORMPROC_CLASS.FC_GRAPHIC)
            {
                var graphicFormProc = (IGraphicFormProc)formProc;
                // Graphic form processors, other than the template-field kind, are rejected when
                // their document uses the old form wizard. The processor is released before
                // returning null so it is not held after the error.
                if (!(graphicFormProc is GraphicTemplateFieldFormProc) && graphicFormProc.GetDoc().HasOldFormWizard())
                {
                    string szError = string.Format(Properties.Resources.OLD_FORM_INTERVIEW, tmplParseItem.TmplFilePath);
                    SetError(szError, NO_SCANNER_POS);
                    tmplParseItem.ReleaseFormProc(formProc);
                    formProc = null;
                }
            }

            return (formProc);
        }

        protected override void DotCommandField()
        {
            // Consumes the arguments of a dot command whose opening token is the current token.
            // The opening token is kept, the scanner advances past it, and the switch then checks
            // what may follow that kind of command.
            Token typePunctToken = _token;
            GetNextToken();

            switch (typePunctToken)
            {
                // A font command may take an optional text argument. Without one, nothing more is
                // consumed and no error is raised.
                case Token.fontBeginDotCmdTkn:
                    if (_token == Token.textTkn)
                    {
                        GetNextToken();
                    }

                    break;

                // Font size and web link commands require a text argument. Anything else is a
                // syntax error.
                case Token.fontSizeBeginDotCmdTkn:
                case Token.webLinkBeginDotCmdTkn:
                    if (_token == Token.textTkn)
                    {
                        GetNextToken();
                    }
                    else
                    {
                        SetSyntaxError(Properties.Resources.DA_EXPECT_TEXT_VALUE);
                    }

                    break;

                // An image command requires a number, which may carry one leading "+" or "-". For
                // example "+2" or "1.5" are accepted, while "+" followed by a non-number is an
                // error. Any other command kind consumes nothing beyond its own token.
                case Token.imageDotCmdTkn:
                    if (_token == Token.integerTkn || _token == Token.decimalTkn)
                    {
                        GetNextToken();
                    }
                    else if (_token == Token.plusTkn || _token == Token.minusTkn)
                    {
                        GetNextToken();

                        if (_token == Token.integerTkn || _token == Token.decimalTkn)
                        {
                            GetNextToken();
                        }
                        else
                        {
                            SetSyntaxError(Properties.Resources.DA_EXPECT_NUMBER);
                        }
                    }
                    else
                    {
                        SetSyntaxError(Properties.Resources.DA_EXPECT_NUMBERPLUSMINUS);
                    }
                    break;
            }
        }

        protected override FormProcMode GetFormProcMode()
        {
            // Translation always requests form processors in the template-interview-translation
            // mode.
            return FormProcMode.BASED_ON_TEMPLATE_INTERVIEW_TRANSLATION;
        }

        /// <summary>
        /// Records a reference to targetComponent from whatever is being parsed at the moment, then
        /// queues the target for emission. The top location context decides where the reference
        /// belongs. No context, or a template or clause context, counts as the template itself; a
        /// component script or component text context records a component-to-component reference
        /// from that component. A null target is ignored.
        /// </summary>
        protected virtual void ProcessComponentReference(Component targetComponent)
        {
            if (targetComponent != null)
            {
                var lastContext = GetTopLocationParseContext();
                string filePath = _parseItem.ComponentContext.GetFilePath(targetComponent);
                if (lastContext is null)
                {
                    // This reference comes from the template itself
                    AddTemplateToComponentReference(new ComponentInformation(filePath, targetComponent.Name, targetComponent.CompType));
                }
                else
                {
                    // Context types not listed here record no reference, but the target is still
                    // queued below.
                    switch (lastContext.ContextType)
                    {
                        case ParseContextType.GraphicTmpl:
                        case ParseContextType.TextTmpl:
                        case ParseContextType.Clause:
                            // This reference comes from the template itself
                            AddTemplateToComponentReference(new ComponentInformation(filePath, targetComponent.Name, targetComponent.CompType));
                            break;

                        case ParseContextType.ComponentScript:
                            var cscContext = (CompScriptParseContext)lastContext;
                            AddComponentToComponentReference(new ComponentInformation(cscContext.CmpFilePath, cscContext.GetCompName(), cscContext.GetCompType()), new ComponentInformation(filePath, targetComponent.Name, targetComponent.CompType));
                            break;

                        case ParseContextType.ComponentText:
                            var ctContext = (CompTextParseContext)lastContext;
                            AddComponentToComponentReference(new ComponentInformation(ctContext.CmpFilePath, ctContext.GetCompName(), ctContext.GetCompType()), new ComponentInformation(filePath, targetComponent.Name, targetComponent.CompType));
                            break;
                    }
                }

                // Queued whichever context applied, so any component referenced during parsing is
                // eventually emitted by EmitQueuedComponents.
                QueueComponent(targetComponent);
            }
        }

        /// <summary>
        /// Records a direct reference between two components, both located through the component
        /// context, and queues the target. A null target does nothing, while a null source throws.
        /// </summary>
        protected virtual void ProcessComponentReference(Component sourceComponent, Component targetComponent)
        {
            if (sourceComponent is null)
            {
                throw new ArgumentNullException(nameof(sourceComponent));
            }

            if (targetComponent != null)
            {
                string sourceFilePath = _parseItem.ComponentContext.GetFilePath(sourceComponent);
                string targetFilePath = _parseItem.ComponentContext.GetFilePath(targetComponent);
                AddComponentToComponentReference(new ComponentInformation(sourceFilePath, sourceComponent.Name, sourceComponent.CompType), new ComponentInformation(targetFilePath, targetComponent.Name, targetComponent.CompType));
                QueueComponent(targetComponent);
            }
        }

        /// <summary>
        /// A reference to an option source, possibly nested inside other components, is recorded as
        /// a reference to its top-level component through the single-argument overload.
        /// </summary>
        protected virtual void ProcessComponentReference(IOptionSourceComponent optSrcComp, Component[] optSrcCompLocation)
            => ProcessComponentReference(Component.GetTopLevelComponent((Component)optSrcComp, optSrcCompLocation));

        /// <summary>
        /// In this class it only validates its arguments. Null recordComp or an empty columnName
        /// throws, and nothing is recorded.
        /// </summary>
        protected virtual void ProcessColumnReference(IRecordComponent recordComp, Component[] recordCompLocation, string columnName)
        {
            if (recordComp is null)
            {
                throw new ArgumentNullException(nameof(recordComp));
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException(nameof(columnName));
            }
        }

        /// <summary>
        /// No-op here. Being virtual, it lets a derived class track nested reference contexts.
        /// </summary>
        protected virtual void PushComponentReferenceContext()
        {
        }

        protected virtual void PopComponentReferenceContext()
        {
        }

        protected virtual void ClearComponentReferenceContext()
        {
        }

        /// <summary>
        /// Duplicate names are dropped only while the first copy is still waiting. Once dequeued, a
        /// name can be queued again, and IsComponentEmitted then prevents a second emission.
        /// </summary>
        protected void QueueComponent(Component component)
        {
            if (component != null)
            {
                if (_compQset.Add(component.Name))
                {
                    _compQ.Enqueue(component);
                }
            }
        }

        /// <summary>
        /// Follows the chain of dialogs returned by GetVarList until it reaches null or a dialog
        /// already seen, and returns the last new dialog. For example with A, B, A it returns B,
        /// and with A, B, null it also returns B. The set guarantees termination when the chain
        /// loops.
        /// </summary>
        protected Dialog GetTopParentDialog(Dialog dialog)
        {
            Dialog lastDlg;
            var dlgSet = new HashSet<Dialog>();
            do
            {
                lastDlg = dialog;
                dlgSet.Add(dialog);
                dialog = GetVarList(dialog);
            } while (dialog != null && !dlgSet.Contains(dialog));

            return (lastDlg);
        }

        /// <summary>
        /// Lets a derived class report that only part of a template is being translated.
        /// EmitComponent then emits a variable's own dialog or the variable itself, rather than the
        /// top parent dialog.
        /// </summary>
        protected virtual bool IsTranslatingPart() => false;

        /// <summary>
        /// Emits one component's definition into the components stream, whatever stream is current.
        /// It dispatches on component type to the abstract Emit method of the derived class.
        /// </summary>
        protected void EmitComponent(Component comp)
        {
            var origEmitStrm = _invStrm;
            // Redirects all emit helpers to _compStrm for this component. The original target is
            // restored at the end, so callers keep writing where they were.
            _invStrm = _compStrm;

            switch (comp.CompType)
            {
                case CompType.textFormatType:
                case CompType.dateFormatType:
                case CompType.numberFormatType:
                case CompType.trueFalseFormatType:
                case CompType.multChoiceFormatType:
                case CompType.groupFormatType:
                    EmitFormat((Format)comp);
                    break;

                case CompType.textValidationType:
                    EmitTextValidation((TextValidation)comp);
                    break;

                case CompType.compVarType:
                    EmitComputation((ComputedVariable)comp);
                    break;

                case CompType.recordVarType:
                    EmitRecordVariable((RecordVariable)comp);
                    break;

                case CompType.fixedTableType:
                    EmitFixedTable((FixedTable)comp);
                    break;

                // Database components produce no definition here.
                case CompType.dataBaseType:
                    break;

                default:
                    // Static text is never looked up for a dialog. Any other component that
                    // belongs to a dialog records a reference to that dialog.
                    Dialog varList = comp.CompType != CompType.staticTextType ? GetVarList(comp) : null;
                    if (varList != null)
                    {
                        ProcessComponentReference(comp, varList);
                        // Outside partial translation, a variable inside a nested dialog causes
                        // its outermost parent dialog to be emitted instead of the variable alone.
                        varList = IsTranslatingPart() ? null : GetTopParentDialog(varList);
                    }

                    // Priority order: the containing dialog if there is one, then the component
                    // itself as a dialog if it is a variable list, otherwise a plain variable.
                    if (varList != null)
                    {
                        EmitDialog(varList);
                    }
                    else if (comp.CompType == CompType.variableListType)
                    {
                        EmitDialog((Dialog)comp);
                    }
                    else
                    {
                        EmitVariable(comp);
                    }
                    break;
            }

            _invStrm = origEmitStrm;
        }

        protected void EmitQueuedComponents()
        {
            // Emitting a component can queue further components, so the loop runs until the queue
            // is empty or parsing has stopped on an error.
            while (ContParsing() && _compQ.Count > 0)
            {
                Component comp = _compQ.Dequeue();
                // The name is released before emitting, so a reference found while emitting this
                // component may queue it again. IsComponentEmitted then skips it.
                _compQset.Remove(comp.Name);

                if (!IsComponentEmitted(comp))
                {
                    EmitComponent(comp);
                }
            }
        }

        /// <summary>
        /// Virtual, so a derived class can widen what counts as already emitted beyond this run's
        /// table.
        /// </summary>
        protected virtual bool IsComponentEmitted(Component comp) => _compTable.Contains(comp);

        protected void ComponentEmitted(Component comp) => _compTable.Add(comp);

        /// <summary>
        /// Copies a component's precomputed definition and methods from a partially translated
        /// template instead of translating it again. It then replays the recorded references,
        /// rechecks INSERT file types, and marks the component emitted and collected.
        /// </summary>
        private void FastEmitComponent(Component comp, PartiallyTranslatedTemplate pt)
        {
            var translatedComp = pt.TranslatedComponents.Components[comp.Name];
            _compStrm.Append(translatedComp.GetEmittedDefinition(pt.TemplateContext.TemplateProperties));
            _methodStrm.Append(translatedComp.EmittedMethods);

            // Replaying the recorded references rebuilds the reference maps and queues the
            // targets, just as a full translation would.
            foreach (var item in translatedComp.ComponentRefs)
            {
                ProcessComponentReference(comp, item.Target);
            }

            // A computed variable may insert another template. An insert whose file type differs
            // from the file now being parsed is reported as an error against the INSERT text in
            // the script.
            if (comp.CompType == CompType.compVarType)
            {
                // Process any insert instructions
                foreach (var templateDependency in translatedComp.TemplateDependencies.Where(dep => dep.DependencyType == FileDependencyType.TemplateInsert))
                {
                    FileType parsingFileType = Util.GetFileType(_parseItem.ItemFilePath);
                    FileType insertFileType = Util.GetFileType(templateDependency.FileName);

                    if (parsingFileType != insertFileType && ContParsing())
                    {
                        string szError = string.Format(Properties.Resources.CANNOT_INSERT_INTO,
                            Util.GetFileTypeName(insertFileType), Util.GetFileTypeName(parsingFileType));

                        // Looks for INSERT followed by the quoted file name, ignoring case. For
                        // example, INSERT at offset 10 gives a start of 10 + 6 + 1 = 17, just past
                        // "INSERT ". If no match is found, the error range starts at 0.
                        int offset = ((ComputedVariable)comp).Script.IndexOf("INSERT " + Util.InQuotes(Path.GetFileName(templateDependency.FileName)), StringComparison.OrdinalIgnoreCase);
                        offset = offset >= 0 ? offset + "INSERT".Length + 1 : 0;
                        // The range runs from the start offset over the file name's length plus
                        // two characters. For "a.docx" at offset 17 that is 17 to 25.
                        var range = ScriptRange.Create(offset, offset + Path.GetFileName(templateDependency.FileName).Length + 2);
                        CompScriptParseContext compCtx = new CompScriptParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(comp),
                            comp.Name, comp.CompType, -1, -1, ParsePurposeType.UndefinedPurpose);
                        // The error is attached to a script context for this component, so it
                        // points into the component's script, not the template. If the context
                        // cannot be pushed, no error is set.
                        if (PushParseContext(compCtx))
                        {
                            SetError(szError, range);
                            PopParseContext();
                        }
                    }
                }
            }
            
            // Recorded in the emitted table, the public emitted-name list and the variable
            // collection, the same as a normally emitted component.
            ComponentEmitted(comp);
            EmittedComponentsList?.Add(comp.Name);
            AddToVariableCollection(comp);
        }

        /// <summary>
        /// Resolves the names in EmittedComponentsList to components and empties the list.
        /// FastEmitComponent adds each copied name back as it emits it.
        /// </summary>
        private IEnumerable<Component> GetInitialComponents()
        {
            if (EmittedComponentsList != null)
            {
                // ToList forces the lookups to run now. The lazy Select would otherwise see the
                // list only after the Clear below and yield nothing.
                var comps = EmittedComponentsList.Select((string s) => _parseItem.ComponentContext.FindComponent(s)).ToList();
                EmittedComponentsList.Clear();
                return comps;
            }
            else
            {
                return Enumerable.Empty<Component>();
            }
        }

        /// <summary>
        /// Returns how deeply a dialog nests dialogs of the same set. A dialog containing none is
        /// level 0, and otherwise it is one more than its deepest contained dialog. For example, if
        /// A lists B and B lists C, then C is 0, B is 1 and A is 2. Results are cached in the
        /// dictionary, where -1 means not yet computed.
        /// </summary>
        private int GetDialogLevel(Dictionary<string, Tuple<int, Dialog>> dialogLevel, string dialogName)
        {
            var dialogLevelTuple = dialogLevel[dialogName];
            int level = dialogLevelTuple.Item1;
            Dialog dlg = dialogLevelTuple.Item2;
            if (level < 0)
            {
                // Storing 0 before recursing makes a cycle terminate. A dialog reached again
                // during its own computation reads 0 instead of recursing forever.
                level = 0;
                dialogLevel[dialogName] = Tuple.Create(level, dlg);
                // Only items whose names are dialogs in this same set count. Other items, and
                // dialogs outside the set, are ignored.
                foreach (string name in dlg.Items.Select((DialogItemInfo item) => item.Name).Where((string n) => dialogLevel.ContainsKey(n)))
                {
                    level = Math.Max(level, 1 + GetDialogLevel(dialogLevel, name));
                }
                dialogLevel[dialogName] = Tuple.Create(level, dlg);
            }

            return level;
        }

        /// <summary>
        /// Orders components for bulk emission. Non-dialog components keep their input order and
        /// come first, followed by dialogs in ascending nesting level, so inner dialogs are emitted
        /// before the dialogs that contain them.
        /// </summary>
        private IEnumerable<Component> GetSortedComponents(IEnumerable<Component> components)
        {
            var comps = new List<Component>();
            var dialogLevel = new Dictionary<string, Tuple<int, Dialog>>();
            foreach (var comp in components)
            {
                if (comp.CompType == CompType.variableListType)
                {
                    dialogLevel.Add(comp.Name, Tuple.Create(-1, (Dialog)comp));
                }
                else
                {
                    comps.Add(comp);
                }
            }
            foreach (var name in dialogLevel.Keys.ToList())
            {
                GetDialogLevel(dialogLevel, name);
            }
            // OrderBy is a stable sort, so dialogs with equal levels keep their input order.
            foreach (Dialog dlg in dialogLevel.Values.OrderBy((Tuple<int, Dialog> t) => t.Item1).Select((Tuple<int, Dialog> t) => t.Item2))
            {
                comps.Add(dlg);
            }

            return comps;
        }

        /// <summary>
        /// Replays a partially translated template. It copies components already emitted by an
        /// earlier translation, then copies all the template's referenced components, and
        /// re-records the references from template properties and fields along with file and data
        /// source dependencies. Components referenced only through properties or fields are queued,
        /// not copied.
        /// </summary>
        private void BulkEmit(PartiallyTranslatedTemplate pt)
        {
            foreach (var comp in GetInitialComponents())
            {
                if (!IsComponentEmitted(comp))
                {
                    FastEmitComponent(comp, pt);
                }
            }

            // Components already copied in the loop above are skipped through IsComponentEmitted.
            foreach (var sortedComponent in GetSortedComponents(pt.ComponentRefs))
            {
                if (!IsComponentEmitted(sortedComponent))
                {
                    FastEmitComponent(sortedComponent, pt);
                }
            }

            foreach (var compRefInfo in pt.TranslatedTemplateProperties.ComponentRefs)
            {
                ProcessComponentReference(compRefInfo.Target);
            }

            foreach (var component in pt.TranslatedTemplateFields.ComponentRefs)
            {
                ProcessComponentReference(component);
            }

            // Passed through AddTemplateDependency, so a dependency already recorded is not added
            // again.
            foreach (var templateDependency in pt.TemplateDependencies)
            {
                AddTemplateDependency(templateDependency.DependencyType, templateDependency.FileName);
            }

            foreach (var dataSourceDependency in pt.DataSourceDependencies)
            {
                _dataSourceDependencies.Add(dataSourceDependency);
            }
        }

        protected virtual void BeginEmitting()
        {
            // The config and base CMP files
            if (!string.IsNullOrEmpty(_baseParseItem.PrimaryCmpFilePath))
            {
                // A primary component file takes precedence. The config file is recorded only when
                // there is no primary component file, while a pointed-to component file is
                // recorded in either case.
                AddTemplateDependency(FileDependencyType.BaseCmpFile, _baseParseItem.PrimaryCmpFilePath);
            }
            else if (!string.IsNullOrEmpty(_baseParseItem.ConfigFilePath))
            {
                AddTemplateDependency(FileDependencyType.ConfigFile, _baseParseItem.ConfigFilePath);
            }

            string cvPath = _baseParseItem.PointedToCmpFilePath;
            if (!string.IsNullOrEmpty(cvPath))
            {
                AddTemplateDependency(FileDependencyType.PointedToCmpFile, cvPath);
            }

            // The interview header goes into the caller's stream. The component and data source
            // headers go into their own streams so EndEmitting can place them later.
            EmitBeginInterview();

            var tempStrm = _invStrm;
            // Template properties and component file preferences are emitted inside the components
            // section, right after its header.
            _invStrm = _compStrm;

            EmitBeginComponents();

            // Emit template 'properties'
            EmitTemplateProperties();
            EmitComponentFilePreferences();

            _invStrm = _dataSourceStrm;

            EmitBeginDataSources();

            // Restores the caller's stream. Parsing that follows writes the interview body there.
            _invStrm = tempStrm;

            // A partial translation's components are copied only after every header is in place
            // and only while no error has occurred.
            if (ContParsing() && _parseItem.PartiallyTranslatedTemplate != null)
            {
                BulkEmit(_parseItem.PartiallyTranslatedTemplate);
            }
        }

        /// <summary>
        /// Assembles the final text in a fixed order: the interview body, the methods, the
        /// components section, the interview end, and the data sources section. Each auxiliary
        /// stream is cleared once appended, so a second call would append nothing from it.
        /// </summary>
        protected virtual void EndEmitting()
        {
            // Methods come directly after the body and ahead of the component definitions.
            _invStrm.Append(_methodStrm, 0, int.MaxValue);
            _methodStrm.Clear();

            var tempStrm = _invStrm;
            _invStrm = _compStrm;

            EmitEndComponents();

            _invStrm = _dataSourceStrm;

            EmitEndDataSources();

            _invStrm = tempStrm;

            // The components section, now closed, follows the methods.
            _invStrm.Append(_compStrm, 0, int.MaxValue);
            _compStrm.Clear();

            EmitEndInterview();

            // The data sources section is appended after EmitEndInterview, which places it outside
            // the interview body.
            _invStrm.Append(_dataSourceStrm, 0, int.MaxValue);
            _dataSourceStrm.Clear();
        }

        // ---------------------------------------------------------------------------------
        // Protected methods
        // ---------------------------------------------------------------------------------

        protected virtual void EmitStringProp(string s, bool appendComma = true, bool appendNewLine = true)
        {
            // Writes a quoted, escaped string value, optionally followed by a comma and the
            // stream's newline, for property lists in the emitted code.
            _invStrm.Append('"');
            _invStrm.Append(EscapeControlCharacters(s));
            _invStrm.Append('"');
            if (appendComma)
            {
                _invStrm.Append(',');
            }
            if (appendNewLine)
            {
                _invStrm.Append(NEWL());
            }
        }

        protected virtual void EmitCharProp(char c, bool appendComma = true)
        {
            _invStrm.Append('\'');
            _invStrm.Append(c);
            _invStrm.Append('\'');
            if (appendComma)
            {
                _invStrm.Append(',');
            }
            _invStrm.Append(NEWL());
        }

        protected virtual void EmitIntProp(int i, bool appendComma = true)
        {
            // The value is written as the stream formats it, with the same optional comma as the
            // other property helpers, always followed by a newline.
            _invStrm.Append(i);
            if (appendComma)
            {
                _invStrm.Append(',');
            }
            _invStrm.Append(NEWL());
        }

        protected virtual void EmitDoubleProp(double d, bool appendComma = true)
        {
            _invStrm.Append(d);
            if (appendComma)
            {
                _invStrm.Append(',');
            }
            _invStrm.Append(NEWL());
        }

        protected virtual void EmitBoolProp(bool b, bool appendComma = true, bool appendNewLine = true)
        {
            _invStrm.Append(b);
            if (appendComma)
            {
                _invStrm.Append(',');
            }
            if (appendNewLine)
            {
                _invStrm.Append(NEWL());
            }
        }

        /// <summary>
        /// Builds names such as "p3" for parameter 3 or "l0" for local 0. The char prefix
        /// concatenates with the index string.
        /// </summary>
        protected string GetLocalIdent(bool isParam, int index) => ((isParam ? 'p' : 'l') + index.ToString());

        protected string GetLocalColumnIdent(int index)
        {
            // Produces an indexer expression on record using the escaped column name. For example,
            // column Name gives record["Name"].
            var szName = EscapeControlCharacters(_optSrcComp.GetLocalName(index));
            return ("record[\"" + szName + "\"]");
        }

        /// <summary>
        /// Escapes a string for placement between double quotes in emitted code. Double quote, CR,
        /// LF, tab and backslash become two-character backslash escapes, and all other characters
        /// pass through. For example, a"b becomes a\"b. Null throws.
        /// </summary>
        public static string EscapeControlCharacters(string szText)
        {
            if (szText == null)
            {
                throw new ArgumentNullException(nameof(szText));
            }

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < szText.Length; i++)
            {
                char ch = szText[i];

                if (ch == '\"')
                {
                    sb.Append("\\\"");
                }
                else if (ch == '\r')
                {
                    sb.Append("\\r");
                }
                else if (ch == '\n')
                {
                    sb.Append("\\n");
                }
                else if (ch == '\t')
                {
                    sb.Append("\\t");
                }
                else if (ch == '\\')
                {
                    sb.Append("\\\\");
                }
                else
                {
                    sb.Append(ch);
                }
            }

            return (sb.ToString());
        }

        /// <summary>
        /// With verbatim set, a double quote is doubled as in a verbatim string literal; otherwise
        /// it gets a backslash. For example, say "hi" becomes say ""hi"" or say \"hi\". No other
        /// character is changed.
        /// </summary>
        protected string EscapeQuotes(string szText, bool verbatim)
        {
            if (szText == null)
            {
                throw new ArgumentNullException(nameof(szText));
            }

            // A string without quotes is returned as the same instance, with no copy.
            if (szText.IndexOf('\"') < 0)
            {
                return (szText);
            }

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < szText.Length; i++)
            {
                char ch = szText[i];

                if (ch == '\"')
                {
                    sb.Append(verbatim ? "\"\"" : "\\\"");
                }
                else
                {
                    sb.Append(ch);
                }
            }

            return (sb.ToString());
        }

        /// <summary>
        /// The name is the component's full name for the given location, escaped for use inside a
        /// quoted string.
        /// </summary>
        protected string EscapeName(Component comp, Component[] location = null) => EscapeControlCharacters(Component.GetFullName(comp, location));

        protected string EscapeName(Dialog comp, Component[] location = null) => EscapeControlCharacters(Component.GetFullName(comp, location));

        protected string EscapeName(ComputedVariable comp, Component[] location = null) => EscapeControlCharacters(Component.GetFullName(comp, location));

        protected string EscapeName(IScriptComponent comp, Component[] location = null) => EscapeControlCharacters(Component.GetFullName((Component)comp, location));

        /// <summary>
        /// Parses the optional list format, up to two sort keys and a filter that follow a repeat.
        /// Results go into fixed slots of format: 0 holds the list format, 1 and 2 hold sort keys
        /// prefixed "&gt;" for ascending or "&lt;" for descending, and 3 holds the filter. It
        /// returns false after setting an error and leaves untouched any slot whose clause is
        /// absent.
        /// </summary>
        protected bool ParseRepeatFormat(HDStringTable format)
        {
            // The list-format clause is taken only when the list token is not followed directly by
            // "(".
            if (_token == Token.listTkn && _scanner.GetCurrentChar() != '(')
            {
                // Only the format is specified
                GetNextToken();
                if (_token == Token.identTkn)
                {
                    format[0] = GetTokenText();
                    GetNextToken();
                }
                else
                {
                    SetSyntaxError(Properties.Resources.DA_EXPECT_LIST_FORMAT);
                    return (false);
                }
            }

            int index;
            bool isParam;
            int localIndex;
            // At most two sort keys are read, and the first is stored in slot 1. For example,
            // "ASCEND Name DESCEND Age" yields ">Name" and "<Age".
            for (index = 1; index <= 2 && (_token == Token.ascendTkn || _token == Token.descendTkn); index++)
            {
                // Sort ascending/descending
                format[index] = (_token == Token.ascendTkn ? ">" : "<");
                GetNextToken();

                if (_token == Token.identTkn)
                {
                    // Script parameters, script locals and option-source columns are rejected as
                    // sort keys. Only components named by M_SORT_KEY_COMPS are accepted.
                    if (_scriptComp != null && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out localIndex))
                    {
                        SetError(isParam ? Properties.Resources.DA_NO_PARAMS_EXPECTED : Properties.Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                        return (false);
                    }

                    if (!(_optSrcComp is null) && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out localIndex))
                    {
                        SetError(Properties.Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                        return (false);
                    }

                    // ParseComponent sets its own error on failure, so this branch returns without
                    // setting another.
                    if (ParseComponent(M_SORT_KEY_COMPS) != null)
                    {
                        format[index] += GetTokenText();
                        GetNextToken();
                    }
                    else
                    {
                        return (false);
                    }
                }
                else
                {
                    SetSyntaxError(Properties.Resources.DA_EXPECT_LIST_SORT_KEY);
                    return (false);
                }
            }

            if (_token == Token.filterTkn)
            {
                // Filter expression
                GetNextToken();

                if (_token == Token.identTkn)
                {
                    if (_scriptComp != null && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out localIndex))
                    {
                        SetError(isParam ? Properties.Resources.DA_NO_PARAMS_EXPECTED : Properties.Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                        return (false);
                    }

                    if (!(_optSrcComp is null) && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out localIndex))
                    {
                        SetError(Properties.Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                        return (false);
                    }

                    Component comp = ParseComponent(M_FILTER_COMPS);
                    if (comp != null)
                    {
                        // A computed filter must take no parameters and return true/false. For
                        // example, a computed variable returning text is rejected with
                        // DA_BAD_FILTER.
                        if (comp.CompType == CompType.compVarType)
                        {
                            if (((ComputedVariable)comp).HasParameters() || comp.ValType != ValType.TrueFalse)
                            {
                                SetError(Properties.Resources.DA_BAD_FILTER, GetTokenRange());
                                return (false);
                            }
                        }

                        // A single-select variable used as a filter must hold a true/false value.
                        if (comp.CompType == CompType.singleSelectVarType && comp.ValType != ValType.TrueFalse)
                        {
                            SetError(Properties.Resources.DA_BAD_FILTER_VAR, GetTokenRange());
                            return (false);
                        }

                        // Slot 3 stores the filter's token text after all type checks pass.
                        format[3] = GetTokenText();
                        GetNextToken();
                    }
                    else
                    {
                        return (false);
                    }
                }
                else
                {
                    SetSyntaxError(Properties.Resources.DA_EXPECT_FILTER);
                    return (false);
                }
            }

            return (true);
        }

        /// <summary>
        /// The block, indentation and newline helpers all act on whichever stream _invStrm
        /// currently points to.
        /// </summary>
        protected string BeginBlock(string beginToken = "{") => _invStrm.BeginBlock(beginToken);

        protected string EndBlock(string endToken = "}") => _invStrm.EndBlock(endToken);

        protected string Indent() => _invStrm.Indent();

        protected string EOL() => _invStrm.EOL();

        protected string NEWL() => _invStrm.NEWL();

        /// <summary>
        /// Tracks merge variables defined this run, so emitters can define each one once.
        /// CleanupParser empties the table.
        /// </summary>
        protected bool IsMergeVariableDefined(Variable variable) => _mergeVarTable.Contains(variable);

        protected void DefineMergeVariable(Variable variable) => _mergeVarTable.Add(variable);

        /// <summary>
        /// Maps a value type to its answer type one to one. Any value type not listed, including
        /// undefined, becomes NO_TYPE.
        /// </summary>
        protected static IVarCollection.AnswerTypeID ValTypeToAnswerTypeID(ValType valType)
        {
            switch (valType)
            {
                case ValType.Text: return IVarCollection.AnswerTypeID.TEXT_TYPE;
                case ValType.Number: return IVarCollection.AnswerTypeID.NUMBER_TYPE;
                case ValType.Date: return IVarCollection.AnswerTypeID.DATE_TYPE;
                case ValType.Image: return IVarCollection.AnswerTypeID.IMAGE_TYPE;
                case ValType.TrueFalse: return IVarCollection.AnswerTypeID.TRUE_FALSE_TYPE;
                case ValType.MultipleChoice: return IVarCollection.AnswerTypeID.MULTCHOICE_TYPE;
                case ValType.Record: return IVarCollection.AnswerTypeID.RECORD_TYPE;
                case ValType.TextList: return IVarCollection.AnswerTypeID.TEXT_LIST_TYPE;
                case ValType.NumberList: return IVarCollection.AnswerTypeID.NUMBER_LIST_TYPE;
                case ValType.DateList: return IVarCollection.AnswerTypeID.DATE_LIST_TYPE;
                case ValType.TrueFalseList: return IVarCollection.AnswerTypeID.TRUE_FALSE_LIST_TYPE;
                case ValType.RecordList: return IVarCollection.AnswerTypeID.RECORD_LIST_TYPE;
                default: return IVarCollection.AnswerTypeID.NO_TYPE;
            }
        }

        protected void AddToVariableCollection(string varName, IVarCollection.AnswerTypeID answerTypeID)
        {
            if (!(_varCollection is null))
            {
                // The second name passed is the variable name converted by Util.HDToJSVarName. A
                // rejected add becomes a parse error at the current token range.
                if (!_varCollection.AddItem(varName, Util.HDToJSVarName(varName, null), answerTypeID))
                {
                    SetError(_varCollection.GetErrorText(), GetTokenRange());
                }
            }
        }

        /// <summary>
        /// Adds a component to the variable collection with an answer type chosen by component
        /// type. Single-select, table and list variables derive it from their value type, static
        /// text is stored with no type, and variable lists are stored as true/false. Component
        /// types not listed, such as computations and formats, are not added.
        /// </summary>
        protected void AddToVariableCollection(Component comp)
        {
            switch (comp.CompType)
            {
                case CompType.textVarType: AddToVariableCollection(comp.Name, IVarCollection.AnswerTypeID.TEXT_TYPE); break;
                case CompType.numberVarType: AddToVariableCollection(comp.Name, IVarCollection.AnswerTypeID.NUMBER_TYPE); break;
                case CompType.dateVarType: AddToVariableCollection(comp.Name, IVarCollection.AnswerTypeID.DATE_TYPE); break;
                case CompType.imageVarType: AddToVariableCollection(comp.Name, IVarCollection.AnswerTypeID.IMAGE_TYPE); break;
                case CompType.trueFalseVarType: AddToVariableCollection(comp.Name, IVarCollection.AnswerTypeID.TRUE_FALSE_TYPE); break;
                case CompType.multChoiceVarType: AddToVariableCollection(comp.Name, IVarCollection.AnswerTypeID.MULTCHOICE_TYPE); break;
                case CompType.singleSelectVarType: AddToVariableCollection(comp.Name, ValTypeToAnswerTypeID(comp.ValType)); break;
                case CompType.tableVarType: AddToVariableCollection(comp.Name, ValTypeToAnswerTypeID(comp.ValType)); break;
                case CompType.listVarType: AddToVariableCollection(comp.Name, ValTypeToAnswerTypeID(comp.ValType)); break;
                case CompType.staticTextType: AddToVariableCollection(comp.Name, IVarCollection.AnswerTypeID.NO_TYPE); break;
                case CompType.variableListType: AddToVariableCollection(comp.Name, IVarCollection.AnswerTypeID.TRUE_FALSE_TYPE); break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Entries are compared by FileDependency equality, so the same file with the same type is
        /// recorded once. Nothing is recorded while _templateDependencies is null.
        /// </summary>
        protected void AddTemplateDependency(FileDependencyType type, string fileName)
        {
            if (!(_templateDependencies is null))
            {
                var dep = new FileDependency(fileName, type);
                if (!_templateDependencies.Contains(dep))
                {
                    _templateDependencies.Add(dep);
                }
            }
        }

        /// <summary>
        /// Classifies a dialog's answer source text, trimmed of spaces, and returns the data source
        /// name through dataSourceName. An empty source means none and CURRENT ANSWER FILE means
        /// the current answer file. A name in braces is custom, with the braces and surrounding
        /// spaces removed, so "{ Clients }" gives Clients. Otherwise a database component of that
        /// name makes it a database source, and any other name is treated as custom.
        /// </summary>
        protected DataSourceType GetDataSourceType(Dialog varList, out string dataSourceName)
        {
            dataSourceName = (varList.AnswerSource ?? string.Empty).Trim(' ');

            DataSourceType dataSourceType;

            if (string.IsNullOrEmpty(dataSourceName))
            {
                dataSourceType = DataSourceType.None;
            }
            else if (dataSourceName == "CURRENT ANSWER FILE")
            {
                // The comparison is exact and case-sensitive, so a differently cased spelling
                // falls through to the later checks.
                dataSourceType = DataSourceType.CurrentAnswerFile;
            }
            else if (dataSourceName.Length > 2 && dataSourceName[0] == '{' && dataSourceName[dataSourceName.Length - 1] == '}')
            {
                // Length above 2 excludes "{}" itself, which then goes through the database lookup
                // and becomes custom if no database matches.
                dataSourceName = dataSourceName.Substring(1, dataSourceName.Length - 2).Trim(' ');
                dataSourceType = DataSourceType.Custom;
            }
            else if (_parseItem.GetComponent(dataSourceName, CompMask.M_DATABASE) is DataBase)
            {
                dataSourceType = DataSourceType.DatabaseComponent;
            }
            else
            {
                dataSourceType = DataSourceType.Custom;
            }

            return (dataSourceType);
        }

        /// <summary>
        /// Builds the fields of a dialog's answer source, one per dialog item that names a
        /// variable, filling both the list and a map from variable to field. Errors are raised in a
        /// variable-list parse context. On a duplicate field or a custom source without a key
        /// field, both outputs are emptied. If the context cannot be pushed, nothing is added.
        /// </summary>
        protected void GetDataSourceFields(DataSourceType dataSourceType, Dialog varList,
            List<DataSourceField> dataSourceFields, Dictionary<Variable, DataSourceField> dataSourceFieldDict)
        {
            bool bKeyField;

            bool bSuccess = true;
            bool bCustomKeyPresent = false;

            CompMask validCompTypes = CompMask.M_ALL_VARIABLES;

            var varListParseContext = new VariableListParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(varList), varList.Name);
            if (PushParseContext(varListParseContext))
            {
                for (int i = 0; bSuccess && i < varList.ItemsCount; i++)
                {
                    // The list index is updated before each item, so errors raised for that item
                    // point at the right entry of the dialog.
                    varListParseContext.SetListIndex(i);

                    var dlgItem = varList.Items[i];
                    // Items without a name are skipped, as are names that do not resolve to a
                    // variable component.
                    Component comp = !string.IsNullOrEmpty(dlgItem.Name) ? GetComponent(dlgItem.Name, CompMask.M_ALL_COMPONENTS) : null;
                    if (comp != null && (Component.CompTypeToMask(comp.CompType) & validCompTypes) != 0)
                    {
                        // GetVarFromName returns the mapped source name for this item along with
                        // its value and backfill types. Only spaces are trimmed.
                        string varName = GetVarFromName(varList, i, out ValType valType, out BackfillType backfillType).Trim(' ');

                        bKeyField = false;
                        // With no mapping, the field takes the variable's own name and value type
                        // and never backfills. Non-computed variables without a usable value type
                        // still produce a field after the error is reported.
                        if (string.IsNullOrEmpty(varName))
                        {
                            varName = comp.Name;
                            valType = comp.ValType;
                            if (comp.CompType != CompType.compVarType && valType == ValType.Undefined)
                            {
                                SetError(Properties.Resources.UNDEFINED_VALUE_TYPE, NO_SCANNER_POS, comp.Name);
                            }
                            else if (comp.CompType != CompType.compVarType && valType == ValType.None)
                            {
                                SetError(Properties.Resources.WRONG_VALUE_TYPE, NO_SCANNER_POS, comp.Name, Value.ValueName(valType));
                            }
                            backfillType = BackfillType.BackfillNever;
                        }
                        else if (dataSourceType == DataSourceType.Custom)
                        {
                            // For custom sources, a name ending in {key} in any case marks the key
                            // field and loses the marker, so "ClientId {key}" gives ClientId. A
                            // name that is only "{key}" is not treated as a key.
                            const string Marker = "{key}";
                            int markerCharCount = Marker.Length;
                            int varNameCharCount = varName.Length;
                            if (varNameCharCount > markerCharCount && varName.EndsWith(Marker, StringComparison.OrdinalIgnoreCase))
                            {
                                varName = varName.Substring(0, varNameCharCount - markerCharCount).Trim(' ');
                                bKeyField = bCustomKeyPresent = true;
                            }
                        }

                        var dataSourceField = new DataSourceField(varName, valType, backfillType, bKeyField);
                        // Duplicates are judged by DataSourceField equality. The first duplicate
                        // ends the item loop and causes both outputs to be cleared below.
                        if (dataSourceFields.Contains(dataSourceField))
                        {
                            SetError(Properties.Resources.DUPLICATE_ANSWER_SOURCE_MAP, NO_SCANNER_POS, varList.Name, varName);
                            bSuccess = false;
                        }
                        else
                        {
                            dataSourceFields.Add(dataSourceField);
                            // The cast relies on the M_ALL_VARIABLES mask check above, which
                            // admits only variable components.
                            dataSourceFieldDict[(Variable)comp] = dataSourceField;
                        }
                    }
                }

                // A custom answer source must have at least one {key} field. Other source types
                // need none.
                if (dataSourceType == DataSourceType.Custom && !bCustomKeyPresent)
                {
                    SetError(Properties.Resources.ANWSER_SOUCE_KEY_MISSING, NO_SCANNER_POS, varList.AnswerSource, varList.Name);
                    bSuccess = false;
                }

                if (!bSuccess)
                {
                    dataSourceFields.Clear();
                    dataSourceFieldDict.Clear();
                }

                PopParseContext();
            }
        }

        /// <summary>
        /// Refills the sorted list, keyed by field name, using the list's own comparer.
        /// SortedList.Add throws ArgumentException if two fields share a name under that comparer.
        /// </summary>
        protected void GetSortedDataSourceFields(List<DataSourceField> dataSourceFields, SortedList<string,DataSourceField> sortedDataSourceFields)
        {
            sortedDataSourceFields.Clear();
            foreach (var dsf in dataSourceFields)
            {
                sortedDataSourceFields.Add(dsf.Name, dsf);
            }
        }
        
        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-1 and returns the 20-byte digest as a 28-character
        /// Base64 string.
        /// </summary>
        private static void GetBase64SHA1Hash(string s, out string base64SHA1Hash)
        {
            var bytes = Encoding.UTF8.GetBytes(s);
            using (var hash = System.Security.Cryptography.SHA1.Create())
            {
                base64SHA1Hash = Convert.ToBase64String(hash.ComputeHash(bytes));
            }
        }

        protected string GetDataSourceId(string dataSourceName, List<DataSourceField> dataSourceFields)
        {
            string key = dataSourceName;
            // The ID is to uniquely different instances of datasource in this template
            key = key.ToUpper();
            // Ordinal ordering makes the key independent of the order the fields were listed in.
            // For example, fields b (Text) and A (Number) on source Clients give CLIENTS, then A
            // with its Number code, then b with its Text code, because "A" sorts before "b".
            SortedList<string, DataSourceField> sortedDataSourceFields = new SortedList<string, DataSourceField>(StringComparer.Ordinal);
            GetSortedDataSourceFields(dataSourceFields, sortedDataSourceFields);
            foreach (var kvp in sortedDataSourceFields)
            {
                var dsf = kvp.Value;
                key = key + dsf.Name;
                // Only names and value codes enter the key. Two sources with the same uppercased
                // name and the same field names and types share an id even if backfill or key
                // flags differ.
                key = key + Value.ValueCode(dsf.ValType).ToString();
            }

            // The key is hashed to a fixed-length id, however long the source name and field list
            // are.
            GetBase64SHA1Hash(key, out var id);
            return id;
        }

        /// <summary>
        /// Registers a data source once per id in this run, emitting its definition and adding it
        /// to the dependencies. The caller's field list is always emptied, including when the id is
        /// a repeat and nothing else happens.
        /// </summary>
        protected void AddDataSourceDependency(string dataSourceId, string dataSourceName, DataSourceType dataSourceType, List<DataSourceField> dataSourceFields)
        {
            string key = dataSourceId;
            if (_dataSourceIds.Contains(key))
            {
                dataSourceFields.Clear();
                return;
            }

            // Fields are stored in name order using the default string comparer, unlike the
            // ordinal ordering used to build the id.
            SortedList<string, DataSourceField> sortedDataSourceFields = new SortedList<string, DataSourceField>();
            GetSortedDataSourceFields(dataSourceFields, sortedDataSourceFields);
            dataSourceFields.Clear();
            var dataSource = new DataSource(dataSourceId, dataSourceName, dataSourceType, sortedDataSourceFields.Values);

            // The current answer file is recorded as a dependency but has no emitted definition.
            if (dataSourceType != DataSourceType.CurrentAnswerFile)
            {
                EmitDataSource(dataSource);
            }

            if (!(_dataSourceDependencies is null))
            {
                _dataSourceDependencies.Add(dataSource);
            }

            if (key == null)
            {
                SetError(Properties.Resources.OUT_OF_MEMORY, NO_SCANNER_POS); return;
            }
            // Remembering the id makes a later dialog with the same source and fields reuse this
            // definition.
            _dataSourceIds.Add(key);

        }

        /// <summary>
        /// Emits a template property as a preference only when the template defines it. An absent
        /// property emits nothing.
        /// </summary>
        private void EmitTemplateProperty(string name)
        {
            if (_baseParseItem.TemplateProperties.Contains(name))
            {
                EmitPreference(name, _baseParseItem.TemplateProperties.GetString(name, ""));
            }
        }

        /// <summary>
        /// The same rule applied to the component file's preferences.
        /// </summary>
        private void EmitComponentFilePreference(string name)
        {
            if (_baseParseItem.Preferences.Contains(name))
            {
                EmitPreference(name, _baseParseItem.Preferences.GetString(name, ""));
            }
        }

        /// <summary>
        /// Emits a locale property normalized to a known language id. A missing or blank locale
        /// becomes en-US, and an unrecognized one is reported as an error in that property's
        /// context.
        /// </summary>
        private void EmitTemplateLanguageProperty(string name)
        {
            string locale = _baseParseItem.TemplateProperties.Contains(name)
                ? _baseParseItem.TemplateProperties.GetString(name, "")
                : null;

            // Fix up blank locales that might have made it this far
            if (string.IsNullOrWhiteSpace(locale))
            {
                locale = "en-US";
            }

            if (Lang.TryGetLangInfo(locale, out LanguageCode langCode, out LangInfo langInfo))
            {
                // A recognized language code emits its canonical id. Otherwise the id from the
                // language info is used.
                locale = langCode != LanguageCode.noLanguage ? Lang.GetLangID(langCode) : langInfo._id;
                EmitPreference(name, locale);
                return;
            }

           
            // The error is raised only when the property context can be pushed, and CheckIfError
            // runs after the context is popped.
            if (PushTemplatePropertyParseContext(name))
            {
                SetError(Properties.Resources.AD_UNKNOWN_LANG_CODE, NO_SCANNER_POS, locale);
                PopParseContext();
                CheckIfError();
            }
        }

        protected virtual void EmitTemplateProperties()
        {
            // Emits properties stored in the template's self-coding
            // properties like TEMPLATE ID, DOCUMENT TITLE, and INSTANT UPDATE

            if (_parseItem.PartiallyTranslatedTemplate != null)
            {
                // The finished property text from a partial translation is copied as is, and every
                // check below is skipped.
                _invStrm.Append(_parseItem.PartiallyTranslatedTemplate.TranslatedTemplateProperties.EmittedDefinition);
                return;
            }

            // guid
            if (ContParsing() && !Guid.TryParseExact(_baseParseItem.TemplateProperties.TemplateId, "D", out var _))
            {
                // The template id must parse as a GUID in the hyphenated "D" form of 8-4-4-4-12
                // hex digits. Braced or unhyphenated forms fail.
                if (PushTemplatePropertyParseContext("(TEMPLATE_ID)"))
                {
                    SetError(Properties.Resources.INVALID_TEMPLATE_ID, NO_SCANNER_POS);
                    PopParseContext();
                    CheckIfError();
                }
            }

            // repeat context
            if (ContParsing() && _baseParseItem.TemplateProperties.AuxiliaryTemplateOnly)
            {
                // A repeat context applies only to auxiliary-only templates. An empty context name
                // passes without checks.
                if (PushTemplatePropertyParseContext("(REPEAT_CONTEXT)"))
                {
                    string szRepeatContext = _baseParseItem.TemplateProperties.RepeatContext;
                    if (!string.IsNullOrEmpty(szRepeatContext))
                    {
                        // Only a variable list qualifies, and it must also be repeated. Either way
                        // the component is recorded as referenced so it is emitted.
                        Component repeatContextComp = _baseParseItem.ComponentContext.FindComponent(szRepeatContext, CompMask.M_VARIABLE_LIST);
                        if (repeatContextComp is Component)
                        {
                            ProcessComponentReference(repeatContextComp);

                            if (repeatContextComp is Dialog dlgComp && !dlgComp.IsRepeated)
                            {
                                string szError = string.Format(Properties.Resources.DLG_NOT_REPEATED_DIALOG_REPEAT_CONTEXT, szRepeatContext);
                                SetError(szError, NO_SCANNER_POS);
                            }
                        }
                        else
                        {
                            // When the name is not a variable list, it is looked up among all
                            // components only to word the error. A found component produces an
                            // unexpected-variable message, and an unknown name produces an
                            // unknown-token message.
                            repeatContextComp = _baseParseItem.ComponentContext.FindComponent(szRepeatContext, CompMask.M_ALL_COMPONENTS);
                            ProcessComponentReference(repeatContextComp);
                            Token expectedToken = (repeatContextComp != null) ? Token.varTkn : Token.unknownTkn;
                            string szError = BuildSyntaxErrorMsg(expectedToken, szRepeatContext) + GetCompExpectedText(CompMask.M_VARIABLE_LIST);
                            SetError(szError, NO_SCANNER_POS);
                        }
                    }

                    // Pop and check for error
                    PopParseContext();
                    CheckIfError();
                }
            }

            // document title computation
            if (ContParsing() && _baseParseItem.TemplateProperties.UseDocumentTitleComputation &&
                Util.GetFileType(_baseParseItem.TemplateContext.FilePath) != FileType.UnknownFileType)
            {
                // Checked only when the template's file type is known. The named component must be
                // a computed variable returning text and taking no parameters.
                if (PushTemplatePropertyParseContext("(DOCUMENT_TITLE_COMPUTATION)"))
                {
                    string documentTitleComp = _baseParseItem.TemplateProperties.DocumentTitleComputation;
                    if (!string.IsNullOrEmpty(documentTitleComp))
                    {
                        Component comp = _baseParseItem.ComponentContext.FindComponent(documentTitleComp, CompMask.M_COMPUTED_VAR);
                        if (comp is Component)
                        {
                            var compComp = comp as ComputedVariable;
                            ProcessComponentReference(comp);
                            if (compComp.ResultType != ValType.Text)
                            {
                                string szError = string.Format(Properties.Resources.DA_COMP_RESULT_TYPE_TEXT_EXPECTED, documentTitleComp);
                                SetError(szError, NO_SCANNER_POS);
                            }
                            else if (compComp.HasParameters())
                            {
                                string szError = string.Format(Properties.Resources.DA_COMP_NO_PARAMS_EXPECTED, documentTitleComp);
                                SetError(szError, NO_SCANNER_POS);
                            }
                        }
                        else
                        {
                            // As for the repeat context, the broader lookup only chooses the error
                            // wording and records the reference.
                            comp = _baseParseItem.ComponentContext.FindComponent(documentTitleComp, CompMask.M_ALL_COMPONENTS);
                            ProcessComponentReference(comp);
                            Token expectedToken = (comp != null) ? Token.varTkn : Token.unknownTkn;
                            string szError = BuildSyntaxErrorMsg(expectedToken, documentTitleComp) + GetCompExpectedText(CompMask.M_COMPUTED_VAR);
                            SetError(szError, NO_SCANNER_POS);
                        }
                    }

                    // Pop context and check for error
                    PopParseContext();
                    CheckIfError();
                }
            }

            // pdf conversion condition
            if (ContParsing() && _baseParseItem.TemplateProperties.OutputAsPDFDecision == ConvertToPDFDecision.Condition &&
                Util.GetFileType(_baseParseItem.TemplateContext.FilePath) == FileType.JavaScriptInterviewFile && PushTemplatePropertyParseContext("(OUTPUT_AS_PDF_CONDITION)"))
            {
                // Perform some checks
                string szPDFCond = _baseParseItem.TemplateProperties.OutputAsPDFCondition;
                // Checked only for JavaScript interview files whose PDF output depends on a
                // condition. The condition may be a true/false variable, or a computed variable
                // returning true/false and taking no parameters. Every message starts with the PDF
                // conversion text.
                if (!string.IsNullOrEmpty(szPDFCond))
                {
                    Component pdfCondComp = _baseParseItem.ComponentContext.FindComponent(szPDFCond, CompMask.M_COMPUTED_VAR | CompMask.M_TRUE_FALSE_VAR);
                    if (pdfCondComp is Component)
                    {
                        ProcessComponentReference(pdfCondComp);
                        if (pdfCondComp is ComputedVariable pdfCondCompComp)
                        {
                            if (pdfCondCompComp.ResultType != ValType.TrueFalse)
                            {
                                string szError = string.Concat(Properties.Resources.DA_COMP_PDF_CONVERSION, string.Format(Properties.Resources.DA_COMP_RESULT_TYPE_TF_EXPECTED, szPDFCond));
                                SetError(szError, NO_SCANNER_POS);
                            }
                            else if (pdfCondCompComp.HasParameters())
                            {
                                string szError = string.Concat(Properties.Resources.DA_COMP_PDF_CONVERSION, string.Format(Properties.Resources.DA_COMP_NO_PARAMS_EXPECTED, szPDFCond));
                                SetError(szError, NO_SCANNER_POS);
                            }
                        }
                    }
                    else
                    {
                        pdfCondComp = _baseParseItem.ComponentContext.FindComponent(szPDFCond, CompMask.M_ALL_COMPONENTS);
                        ProcessComponentReference(pdfCondComp);
                        Token expectedToken = (pdfCondComp != null) ? Token.varTkn : Token.unknownTkn;
                        string szError = Properties.Resources.DA_COMP_PDF_CONVERSION + BuildSyntaxErrorMsg(expectedToken, szPDFCond) + GetCompExpectedText(CompMask.M_COMPUTED_VAR | CompMask.M_TRUE_FALSE_VAR);
                        SetError(szError, NO_SCANNER_POS);
                    }
                }

                // Pop context and check for error
                PopParseContext();
                CheckIfError();
            }

            // Properties are emitted only when every check above passed. Each is written only if
            // the template defines it, except the two locale properties, which are always written
            // with en-US as the fallback.
            if (ContParsing())
            {
                EmitTemplateProperty("(TEMPLATE_ID)");
                EmitTemplateProperty("(ADDITIONAL_TEMPLATES)");
                EmitTemplateProperty("(OTHER_ADDITIONAL_FILES)");
                EmitTemplateLanguageProperty("(ASSEMBLY_LOCALE)");
                EmitTemplateProperty("(ASSEMBLY_LOCALE_THOUSANDS_SEPARATOR)");
                EmitTemplateProperty("(ASSEMBLY_LOCALE_DECIMAL_SEPARATOR)");

                EmitTemplateProperty("(TEMPLATE TITLE)");
                EmitTemplateProperty("(HIDE_INTERVIEW_OUTLINE)");
                EmitTemplateProperty("(HIDE_END_OF_INTERVIEW)");
                EmitTemplateProperty("(NEXT_FOLLOWS_OUTLINE)");
                EmitTemplateProperty("(ENABLE_NAVIGATION_PAST_REQUIRED_VARIABLES)");
                EmitTemplateLanguageProperty("(INTERVIEW LOCALE)");
                EmitTemplateProperty("(TARGET INTERVIEW VERSION)");
                EmitTemplateProperty("(HELP BUTTON TEXT)");
                EmitTemplateProperty("(DISABLE_IRRELEVANT_ANSWERS)");
                EmitTemplateProperty("(GENERATE_DEFAULT_INTERVIEW)");
                EmitTemplateProperty("(IRREL_VAR_DEFAULT)");
                EmitTemplateProperty("(USE_RAGGED_PROMPTS)");
                EmitTemplateProperty("(NO ANSWER FILE)");
                EmitTemplateProperty("(MARK_ANSWER_FIELDS)");
                EmitTemplateProperty("(UNANSWERED VAR PLACEHOLDER)");
                EmitTemplateProperty("(SERVER_INITIAL_INTERVIEW_OUTLINE)");
                EmitTemplateProperty("(SERVER_CAN_CHANGE_INTERVIEW_OUTLINE)");
                EmitTemplateProperty("(SERVER_INITIAL_RESOURCE_PANE)");
                EmitTemplateProperty("(SERVER_CAN_CHANGE_RESOURCE_PANE)");
                EmitTemplateProperty("(SERVER_INITIAL_INSTANT_UPDATE)");
                EmitTemplateProperty("(SERVER_CAN_CHANGE_INSTANT_UPDATE)");
                EmitTemplateProperty("(SERVER_SINGLE_PAGE_INTERVIEW)");
            }
        }

        private void EmitComponentFilePreferences()
        {
        }

        /// <summary>
        /// Adds a target component id under its file path, creating the set for a path seen for the
        /// first time. The HashSet makes repeated references to the same component collapse into
        /// one entry.
        /// </summary>
        private static void AddComponentReference(Dictionary<string, HashSet<ComponentId>> targetDict, ComponentInformation targetComponent)
        {
            if (!targetDict.TryGetValue(targetComponent.FilePath, out var componentIds))
            {
                componentIds = new HashSet<ComponentId>();
                targetDict.Add(targetComponent.FilePath, componentIds);
            }

            componentIds.Add(new ComponentId(targetComponent.Name, targetComponent.Type));
        }

        private void AddTemplateToComponentReference(ComponentInformation targetComponent)
        {
            AddComponentReference(_templateToComponentRefs, targetComponent);
        }

        /// <summary>
        /// Finds or creates the entry for the source component's file, then the entry for the
        /// source component, and adds the target under the target's file path. Repeated calls with
        /// the same pair leave the maps unchanged.
        /// </summary>
        private void AddComponentToComponentReference(ComponentInformation sourceComponent, ComponentInformation targetComponent)
        {
            // Get existing source component file or create one
            if (!_componentToComponentRefs.TryGetValue(sourceComponent.FilePath, out var sourceDict))
            {
                sourceDict = new Dictionary<ComponentId, Dictionary<string, HashSet<ComponentId>>>();
                _componentToComponentRefs.Add(sourceComponent.FilePath, sourceDict);
            }

            // Get existing source component or create one
            var sourceComponentId = new ComponentId(sourceComponent.Name, sourceComponent.Type);
            // Source components are keyed by ComponentId equality, while the file paths at both
            // levels ignore case.
            if (!sourceDict.TryGetValue(sourceComponentId, out var targetDict))
            {
                targetDict = new Dictionary<string, HashSet<ComponentId>>(StringComparer.OrdinalIgnoreCase);
                sourceDict.Add(sourceComponentId, targetDict);
            }

            AddComponentReference(targetDict, targetComponent);
        }

        /// <summary>
        /// Immutable identity of a component: the file that holds it, its name and its type. It is
        /// used only to build reference entries.
        /// </summary>
        private struct ComponentInformation
        {
            internal ComponentInformation(string componentFilePath, string componentName, CompType componentType)
            {
                this.FilePath = componentFilePath;
                this.Name = componentName;
                this.Type = componentType;
            }

            internal string FilePath { get; }

            internal string Name { get; }

            internal CompType Type { get; }
        }

        /// <summary>
        /// Hook called after an error is set in a template property context. It does nothing here,
        /// and a derived class can override it to react to the error.
        /// </summary>
        protected virtual void CheckIfError() { }
    }
}
