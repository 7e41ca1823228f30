using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Represents a collection of template field translations.
    /// </summary>
    public class TranslatedTemplateFields
    {
        /// <summary>
        /// Maps each referenced component's name to one merged reference record, so a lookup by
        /// name covers every field that referred to that component.
        /// </summary>
        private readonly IImmutableDictionary<string, CompRefInfo> _referencedBy;
        private readonly IImmutableDictionary<string, TranslatedTemplateField> _translatedTemplateFields;
        private readonly List<ErrorInfo> _errors = new List<ErrorInfo>();
        private readonly HashSet<Component> _componentRefs = new HashSet<Component>();
        private readonly HashSet<FileDependency> _templateDependencies = new HashSet<FileDependency>();
        private readonly HashSet<DataSource> _dataSourceDependencies = new HashSet<DataSource>();
        /// <summary>
        /// Case-insensitive, so two spellings of one path that differ only in letter case count as
        /// a single trigger file.
        /// </summary>
        private readonly Dictionary<string, DateTime?> _triggerFiles = new Dictionary<string, DateTime?>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Case-insensitive for the same reason as the trigger files: a missing file is reported
        /// once whatever its letter case.
        /// </summary>
        private readonly HashSet<string> _missingFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TranslatedTemplateFields" /> class.
        /// </summary>
        /// <param name="templateContext">The template context in which the fields occur.</param>
        /// <param name="usePrettyFormatting">Indicates whether pretty formatting was used in the C# translation.</param>
        /// <param name="translatedTemplateFields">The collection of translated field strings, indexed by field text.</param>
        public TranslatedTemplateFields(ITemplateContext templateContext, bool usePrettyFormatting, IImmutableDictionary<string, TranslatedTemplateField> translatedTemplateFields)
        {
            if (templateContext == null) throw new ArgumentNullException(nameof(templateContext));
            if (!templateContext.IsReadOnly) throw new ArgumentException("Parameter 'templateContext' must be read-only");
            if (translatedTemplateFields == null) throw new ArgumentNullException(nameof(translatedTemplateFields));

            TemplateContext = templateContext;
            UsePrettyFormatting = usePrettyFormatting;

            // Extract errors; component references; file-based dependencies
            var componentRefLookup = ImmutableDictionary.CreateBuilder<string, CompRefInfo>();
            var errs = new List<ErrorInfo>();

            // Every field's results are merged into the shared sets; since the input is keyed by
            // field text, each distinct field contributes only once.
            foreach (var kvp in translatedTemplateFields)
            {
                var trField = kvp.Value;

                if (trField.HasError)
                    errs.Add(trField.Error);

                foreach (var crefInfo in trField.ComponentRefs)
                {
                    var c = crefInfo.Target;
                    _componentRefs.Add(c);
                    var name = c.Name;

                    // The first reference to a name creates the merged record; each later
                    // reference, including the first, is folded in through AddFrom.
                    if (!componentRefLookup.TryGetValue(name, out var info))
                    {
                        info = new CompRefInfo(crefInfo.Source, crefInfo.Target);
                        componentRefLookup[name] = info;
                    }
                    info.AddFrom(crefInfo);
                }

                foreach (var fd in trField.TemplateDependencies)
                    _templateDependencies.Add(fd);

                foreach (var ds in trField.DataSourceDependencies)
                    _dataSourceDependencies.Add(ds);

                foreach (var t in trField.TriggerFiles)
                {
                    var triggerFile = t.Key;

                    // When a file is already recorded, the newer timestamp wins. A lifted
                    // comparison with null on either side is false, so a null new value never
                    // replaces an existing one, while a dated value does replace a recorded null.
                    // For example, a recorded 10:00 followed by 09:00 keeps 10:00.
                    if (_triggerFiles.TryGetValue(triggerFile, out var value))
                    {
                        if (!(t.Value > value))
                            continue;
                    }

                    _triggerFiles[triggerFile] = t.Value;
                }

                foreach (var missingFile in trField.MissingFiles)
                    _missingFiles.Add(missingFile);
            }

            // The dictionary's enumeration order is unspecified, so errors are sorted by field
            // number to report them in template order.
            _errors.AddRange(errs.OrderBy(e => e.FieldNumber));
            _translatedTemplateFields = translatedTemplateFields;
            _referencedBy = componentRefLookup.ToImmutable();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslatedTemplateFields" /> class.
        /// </summary>
        /// <param name="templateContext">The template context in which the fields occur.</param>
        /// <param name="usePrettyFormatting">Indicates whether pretty formatting was used in the C# translation.</param>
        /// <param name="translatedTemplateFields">A sequence of translated field text in the order they appear in the field sequence.</param>
        public TranslatedTemplateFields(ITemplateContext templateContext, bool usePrettyFormatting, IEnumerable<TranslatedTemplateField> translatedTemplateFields)
        {
            if (templateContext == null) throw new ArgumentNullException(nameof(templateContext));
            if (!templateContext.IsReadOnly) throw new ArgumentException("Parameter 'templateContext' must be read-only");
            if (translatedTemplateFields == null) throw new ArgumentNullException(nameof(translatedTemplateFields));

            var translatedFieldDefs = ImmutableDictionary.CreateBuilder<string, TranslatedTemplateField>();
            TemplateContext = templateContext;
            UsePrettyFormatting = usePrettyFormatting;

            // Extract errors; component references; file-based dependencies
            var componentRefLookup = ImmutableDictionary.CreateBuilder<string, CompRefInfo>();
            var errs = new List<ErrorInfo>();

            foreach (var ttf in translatedTemplateFields)
            {
                // A repeated field text is skipped entirely, so its errors and dependencies are
                // not counted twice.
                if (!translatedFieldDefs.ContainsKey(ttf.FieldText))
                {
                    translatedFieldDefs.Add(ttf.FieldText, ttf);

                    if (ttf.HasError)
                        errs.Add(ttf.Error);

                    foreach (var crefInfo in ttf.ComponentRefs)
                    {
                        var c = crefInfo.Target;
                        _componentRefs.Add(c);
                        var name = c.Name;

                        if (!componentRefLookup.TryGetValue(name, out var info))
                        {
                            info = new CompRefInfo(crefInfo.Source, crefInfo.Target);
                            componentRefLookup[name] = info;
                        }
                        info.AddFrom(crefInfo);
                    }

                    foreach (var fd in ttf.TemplateDependencies)
                        _templateDependencies.Add(fd);

                    foreach (var ds in ttf.DataSourceDependencies)
                        _dataSourceDependencies.Add(ds);

                    foreach (var t in ttf.TriggerFiles)
                    {
                        var triggerFile = t.Key;

                        if (_triggerFiles.TryGetValue(triggerFile, out var value))
                        {
                            // Same rule as the dictionary constructor: the later timestamp is kept
                            // and a null never overwrites a recorded date.
                            if (!(t.Value > value))
                                continue;
                        }

                        _triggerFiles[triggerFile] = t.Value;
                    }

                    foreach (var missingFile in ttf.MissingFiles)
                        _missingFiles.Add(missingFile);
                }
            }

            // Field order is restored from the error's field number rather than from the order of
            // the input sequence.
            _errors.AddRange(errs.OrderBy(e => e.FieldNumber));
            _translatedTemplateFields = translatedFieldDefs.ToImmutable();
            _referencedBy = componentRefLookup.ToImmutable();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the template context in which the fields occur.
        /// </summary>
        public ITemplateContext TemplateContext { get; }

        /// <summary>
        /// Gets the Platform <see cref="IComponentContext" /> the parser was using when it translated these fields.
        /// </summary>
        public IComponentContext ComponentContext => TemplateContext.ComponentContext;

        /// <summary>
        /// Gets a value indicating whether pretty formatting was used in the C# translation.
        /// </summary>
        public bool UsePrettyFormatting { get; }

        /// <summary>
        /// Gets the collection of translated field strings, indexed by field text.
        /// </summary>
        public IImmutableDictionary<string, TranslatedTemplateField> TranslatedFields => _translatedTemplateFields;

        /// <summary>
        /// Gets a value indiciating whether any parsing errors occurred while parsing this sequence of fields.
        /// </summary>
        public bool HasErrors => _errors.Count > 0;

        /// <summary>
        /// Gets the sequence of errors that occurred while parsing this sequence of fields.
        /// </summary>
        public IEnumerable<ErrorInfo> Errors => _errors;

        /// <summary>
        /// Gets the set of component references detected in the fields.
        /// </summary>
        /// <remarks>Component references can come from a declared use of a component reference in text
        /// that will be merged in during document assembly.</remarks>
        public IEnumerable<Component> ComponentRefs => _componentRefs;

        /// <summary>
        /// Gets a value indicating whether any referenced component is referenced by a specified component.
        /// </summary>
        /// <param name="componentName">Name of the referenced component to be tested for.</param>
        /// <returns><see langword="true" /> if the referenced component is referenced by <paramref name="componentName" />; <see langword="false" /> otherwise</returns>
        public bool GetReferencedBy(string componentName)
        {
            // Lookup is by referenced component name, case-sensitive as in the default comparer of
            // the immutable builder.
            if (componentName == null) throw new ArgumentNullException(nameof(componentName));

            return _referencedBy.ContainsKey(componentName);
        }

        /// <summary>
        /// Returns a <see cref="CompRefInfo" /> object representing the referring location of a specified component.
        /// </summary>
        /// <param name="componentName">Name of the referenced component to be tested for.</param>
        /// <returns>The <see cref="CompRefInfo" />; <see langword="null" /> if the specified component is not detected in the fields.</returns>
        public CompRefInfo GetReferencedByEx(string componentName)
        {
            if (componentName == null) throw new ArgumentNullException(nameof(componentName));

            return _referencedBy.TryGetValue(componentName, out var info) ? info : null;
        }

        /// <summary>
        /// Gets the set of file-based dependencies detected in the fields.
        /// </summary>
        public IEnumerable<FileDependency> TemplateDependencies => _templateDependencies;

        /// <summary>
        /// Gets the set of external data source dependencies detected in the fields.
        /// </summary>
        public IEnumerable<DataSource> DataSourceDependencies => _dataSourceDependencies;

        /// <summary>
        /// Gets the collection of files that should trigger flushing document caches when these files are modified.
        /// </summary>
        public IEnumerable<KeyValuePair<string, DateTime?>> TriggerFiles => _triggerFiles;

        /// <summary>
        /// Gets the list of files expected to exist at document assembly time which do not exist at template parse/save time.
        /// </summary>
        public IEnumerable<string> MissingFiles => _missingFiles;
        #endregion

        #region Methods
        /// <summary>
        /// Creates a sequential <see cref="TranslatedTemplateFields" /> object for a set of template fields.
        /// </summary>
        /// <param name="templateContext">The template context in which the field occurs.</param>
        /// <param name="templateFields">The list of <see cref="TemplateField" /> objects representing the fields.</param>
        /// <param name="usePrettyFormatting">Indicates whether pretty formatting is to be used in the C# translation.</param>
        /// <param name="translator">A function that will be invoked to do the actual translation.</param>
        /// <returns><see cref="TranslatedTemplateFields" /> object representing translations of the <paramref name="templateFields" />.</returns>
        public static TranslatedTemplateFields CreateSequential(ITemplateContext templateContext, IImmutableList<TemplateField> templateFields, bool usePrettyFormatting, TemplateFieldTranslator translator)
        {
            if (templateContext == null) throw new ArgumentNullException(nameof(templateContext));
            if (!templateContext.IsReadOnly) throw new ArgumentException("Parameter 'templateContext' must be read-only");
            if (templateFields == null) throw new ArgumentNullException(nameof(templateFields));
            if (translator == null) throw new ArgumentNullException(nameof(translator));

            var transFieldDefs = ImmutableDictionary.CreateBuilder<string, TranslatedTemplateField>();
            // Numbers are 1-based and count every field, repeats included, so a translated field's
            // number is the position of its first occurrence; for fields A, B, A the numbers given
            // are 1 and 2.
            var fieldNumber = 0;
            
            foreach (var templateField in templateFields)
            {
                fieldNumber++;

                // Only translate each unique field once
                if (!transFieldDefs.ContainsKey(templateField.FieldText))
                {
                    // A later occurrence of the same text is not translated again and keeps the
                    // first occurrence's number and location.
                    transFieldDefs[templateField.FieldText] = translator(templateField.FieldText, templateContext, usePrettyFormatting, fieldNumber, templateField.FieldLocation);
                }
            }

            return new TranslatedTemplateFields(templateContext, usePrettyFormatting, transFieldDefs.ToImmutable());
        }

        /// <summary>
        /// Creates a <see cref="TranslatedTemplateFields" /> object for a set of template fields asynchronously (on a .NET thread pool thread).
        /// </summary>
        /// <param name="templateContext">The template context in which the field occurs.</param>
        /// <param name="templateFields">The list of <see cref="TemplateField" /> objects representing the fields.</param>
        /// <param name="usePrettyFormatting">Indicates whether pretty formatting is to be used in the C# translation.</param>
        /// <param name="translator">A function that will be invoked to do the actual translation.</param>
        /// <returns><see cref="TranslatedTemplateFields" /> object representing translations of the <paramref name="templateFields" />.</returns>
        public static TranslatedTemplateFields Create(ITemplateContext templateContext, IImmutableList<TemplateField> templateFields, bool usePrettyFormatting, TemplateFieldTranslator translator)
        {
            if (templateContext == null) throw new ArgumentNullException(nameof(templateContext));
            if (!templateContext.IsReadOnly) throw new ArgumentException("Parameter 'templateContext' must be read-only");
            if (templateFields == null) throw new ArgumentNullException(nameof(templateFields));
            if (translator == null) throw new ArgumentNullException(nameof(translator));

            // Same de-duplication as the sequential version, but each translation runs as its own
            // thread-pool task and this method blocks until all finish.
            var transFieldDefs = ImmutableDictionary.CreateBuilder<string, TranslatedTemplateField>();
            var tasks = new List<Task<TranslatedTemplateField>>();
            var fieldNumber = 0;

            foreach (var templateField in templateFields)
            {
                fieldNumber++;
                // The loop variable is copied so each task's closure sees its own field number
                // instead of the final counter value.
                var currentFieldNumber = fieldNumber;

                // Only translate each unique field once
                if (!transFieldDefs.ContainsKey(templateField.FieldText))
                {
                    // Kick off the translation on a worker thread
                    tasks.Add(Task.Run(() => translator(templateField.FieldText, templateContext, usePrettyFormatting, currentFieldNumber, templateField.FieldLocation)));
                    // A null placeholder records that a task was started for this text, so later
                    // duplicates do not start another one.
                    transFieldDefs.Add(templateField.FieldText, null);
                }
            }

            // Waits on all tasks; if any translator throws, Wait raises an AggregateException and
            // no collection is returned.
            Task.WhenAll(tasks).Wait();

            foreach (var task in tasks)
            {
                var ttf = task.Result;
                // Each placeholder is replaced by the key the translator reported; this relies on
                // the result's FieldText matching the text it was asked to translate, or a
                // placeholder stays null.
                transFieldDefs[ttf.FieldText] = ttf;
            }

            return new TranslatedTemplateFields(templateContext, usePrettyFormatting, transFieldDefs.ToImmutable());
        }

        /// <summary>
        /// Returns a detailed string representation of an object, formatted for debugging purposes.
        /// </summary>
        /// <param name="fieldTexts">List of field texts to dump. These are the parsed merged-field texts in the same sequence as the field translation calls.</param>
        /// <returns>String representing the current state of the object.</returns>
        public string Dump(IEnumerable<string> fieldTexts)
        {
            var sb = new StringBuilder();

            sb.AppendLine("Errors:");
            foreach (var error in Errors)
                sb.AppendLine(Json.Escape(error.Message, false));

            sb.AppendLine(">>>><<<<");

            sb.AppendLine("Emitted text:");
            // Every text passed in must be a key of the translations, or the indexer throws
            // KeyNotFoundException; a repeated text is emitted again each time.
            foreach (var fieldText in fieldTexts)
            {
                sb.Append(_translatedTemplateFields[fieldText].EmittedInterviewFunctionPart);
                // The bullet separates the emitted parts of consecutive fields in the dump.
                sb.Append('●');
            }

            sb.AppendLine(">>>><<<<");

            sb.AppendLine("Referenced components:");
            foreach (var c in ComponentRefs)
                sb.AppendLine("\t" + c.Name);

            sb.AppendLine(">>>><<<<");

            sb.AppendLine("Template dependencies:");
            foreach (var fd in TemplateDependencies)
                sb.AppendLine($"{fd.FileName}  {fd.DependencyType}");

            sb.AppendLine(">>>><<<<");

            return sb.ToString();
        }
        #endregion
    }
}
