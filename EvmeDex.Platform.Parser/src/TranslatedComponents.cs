/*
 * Merges the per-component translation results of a whole context into one snapshot. It holds
 * errors sorted by component name, a reverse index of which components refer to each name, and
 * deduplicated template and data-source dependencies. It also keeps trigger files with the latest
 * time stamp for each path, and missing files. The two constructors run the same merge: one takes
 * a dictionary already keyed by name, the other keys a sequence by each component's name.
 * CreateSequential and Create run a translator delegate over every component and drop null
 * results, the latter in parallel. Dump renders the merged state as a plain-text report.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Represents an translated snapshot of a component context.
    /// NOTE: Instances of this class are thread-safe. Methods of the underlying
    /// types and structures (such as Components, Errors, etc.) are thread-safe 
    /// for read operations.
    /// </summary>
    public class TranslatedComponents
    {
        /// <summary>
        /// Maps key of component name to all the items that reference it.
        /// </summary>
        readonly IImmutableDictionary<string, List<CompRefInfo>> _referencedBy;

        /// <summary>
        /// All errors that occurred while translating all components.
        /// </summary>
        readonly List<ErrorInfo> _errors = new List<ErrorInfo>();

        /// <summary>
        /// All the conditional file dependencies in this document
        /// </summary>
        readonly HashSet<FileDependency> _templateDependencies = new HashSet<FileDependency>();

        /// <summary>
        /// All the data sources used in this document's database components.
        /// </summary>
        readonly HashSet<DataSource> _dataSourceDependencies = new HashSet<DataSource>();

        /// <summary>
        /// A list of files used to resolve template element conditions. File paths are 
        /// stored as keys, time stamps as values.
        /// </summary>
        readonly Dictionary<string, DateTime?> _triggerFiles = new Dictionary<string, DateTime?>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A list of missing conditional files. If any of these files has been created or 
        /// modified, the document tree must be refreshed to reflect any change to 
        /// conditional text.
        /// </summary>
        private readonly HashSet<string> _missingFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The dictionary is used as Components exactly as given; its keys are not checked against
        /// component names. The reverse index is keyed by each reference target's name, with
        /// default case-sensitive string comparison.
        /// </summary>
        public TranslatedComponents(
            IComponentContext componentContext,
            bool usePrettyFormatting,
            IImmutableDictionary<string, TranslatedComponent> translatedComponents)
        {
            if (componentContext == null)
                throw new ArgumentNullException(nameof(componentContext));
            if (!componentContext.IsReadOnly)
                throw new ArgumentException("Parameter 'componentContext' must be read-only");
            if (translatedComponents == null)
                throw new ArgumentNullException(nameof(translatedComponents));

            ComponentContext = componentContext;
            UsePrettyFormatting = usePrettyFormatting;

            ImmutableDictionary<string, List<CompRefInfo>>.Builder referencedByBuilder = ImmutableDictionary.CreateBuilder<string, List<CompRefInfo>>();
            List<ErrorInfo> errors = new List<ErrorInfo>();

            foreach (KeyValuePair<string, TranslatedComponent> kvp in translatedComponents)
            {
                TranslatedComponent translatedComponent = kvp.Value;

                // Errors are gathered unsorted here and ordered once after the loop.
                errors.AddRange(translatedComponent.Errors);

                foreach (CompRefInfo refInfo in translatedComponent.ComponentRefs)
                {
                    string referencedName = refInfo.Target.Name;

                    // The first reference to a name creates its list. For example, if A and B both
                    // reference C, the index maps C to both references, in the order they were
                    // enumerated.
                    if (!referencedByBuilder.TryGetValue(referencedName, out List<CompRefInfo> componentRefInfos))
                    {
                        componentRefInfos = new List<CompRefInfo>();
                        referencedByBuilder[referencedName] = componentRefInfos;
                    }

                    componentRefInfos.Add(refInfo);
                }

                foreach (FileDependency fileDependency in translatedComponent.TemplateDependencies)
                {
                    _templateDependencies.Add(fileDependency);
                }

                foreach (DataSource dataSource in translatedComponent.DataSourceDependencies)
                {
                    _dataSourceDependencies.Add(dataSource);
                }

                foreach (KeyValuePair<string, DateTime?> kvp2 in translatedComponent.TriggerFiles)
                {
                    // A path already present is replaced only by a strictly later time stamp.
                    // Because the lifted > operator is false when either side is null, a null
                    // newcomer never replaces an entry and an existing null is never replaced. For
                    // example, 10:00 followed by 11:00 keeps 11:00, while 10:00 followed by 9:00
                    // or null keeps 10:00.
                    if (_triggerFiles.TryGetValue(kvp2.Key, out DateTime? previousValue))
                    {
                        if (!(kvp2.Value > previousValue))
                            continue;
                    }
                    _triggerFiles[kvp2.Key] = kvp2.Value;
                }

                foreach (string missingFile in translatedComponent.MissingFiles)
                {
                    _missingFiles.Add(missingFile);
                }
            }

            // Errors are sorted by component name. LINQ's ordering is stable, so errors from the
            // same component keep their original order.
            _errors.AddRange(from e in errors orderby e.ComponentName select e);
            this.Components = translatedComponents;
            _referencedBy = referencedByBuilder.ToImmutable();
        }

        /// <summary>
        /// Enumerating translatedComponents here is what runs the lazy query from CreateSequential,
        /// so translation actually happens inside this constructor.
        /// </summary>
        public TranslatedComponents(IComponentContext componentContext, bool usePrettyFormatting, IEnumerable<TranslatedComponent> translatedComponents)
        {
            if (componentContext == null)
                throw new ArgumentNullException(nameof(componentContext));
            if (!componentContext.IsReadOnly)
                throw new ArgumentException("Parameter 'componentContext' must be read-only");
            if (translatedComponents == null)
                throw new ArgumentNullException(nameof(translatedComponents));

            ImmutableDictionary<string, TranslatedComponent>.Builder translatedComponentsBuilder = ImmutableDictionary.CreateBuilder<string, TranslatedComponent>();

            ComponentContext = componentContext;
            UsePrettyFormatting = usePrettyFormatting;

            ImmutableDictionary<string, List<CompRefInfo>>.Builder referencedByBuilder = ImmutableDictionary.CreateBuilder<string, List<CompRefInfo>>();
            List<ErrorInfo> errors = new List<ErrorInfo>();
            foreach (TranslatedComponent translatedComponent in translatedComponents)
            {
                errors.AddRange(translatedComponent.Errors);
                // Builder.Add throws ArgumentException if two results share a component name.
                translatedComponentsBuilder.Add(translatedComponent.Component.Name, translatedComponent);

                foreach (var refInfo in translatedComponent.ComponentRefs)
                {
                    string referencedName = refInfo.Target.Name;

                    if (!referencedByBuilder.TryGetValue(referencedName, out List<CompRefInfo> componentRefInfos))
                    {
                        componentRefInfos = new List<CompRefInfo>();
                        referencedByBuilder[referencedName] = componentRefInfos;
                    }

                    componentRefInfos.Add(refInfo);
                }

                foreach (FileDependency fileDependency in translatedComponent.TemplateDependencies)
                {
                    _templateDependencies.Add(fileDependency);
                }

                foreach (DataSource dataSource in translatedComponent.DataSourceDependencies)
                {
                    _dataSourceDependencies.Add(dataSource);
                }

                // Merges trigger files by the same latest-time-stamp rule as the dictionary
                // constructor.
                foreach (KeyValuePair<string, DateTime?> kvp in translatedComponent.TriggerFiles)
                {
                    if (_triggerFiles.TryGetValue(kvp.Key, out DateTime? previousValue))
                    {
                        if (!(kvp.Value > previousValue))
                            continue;
                    }
                    _triggerFiles[kvp.Key] = kvp.Value;
                }

                foreach (string missingFile in translatedComponent.MissingFiles)
                {
                    _missingFiles.Add(missingFile);
                }
            }

            _errors.AddRange(from e in errors orderby e.ComponentName select e);
            this.Components = translatedComponentsBuilder.ToImmutable();
            _referencedBy = referencedByBuilder.ToImmutable();
        }


        public IComponentContext ComponentContext { get; }

        public bool UsePrettyFormatting { get; }

        /// <summary>
        /// Keyed by component name; Dump and the reverse-reference lookup rely on these keys.
        /// </summary>
        public IImmutableDictionary<string, TranslatedComponent> Components { get; }

        /// <summary>
        /// Computed from the merged error list on each read.
        /// </summary>
        public bool HasErrors => _errors.Count > 0;

        public IEnumerable<ErrorInfo> Errors => _errors;

        /// <summary>
        /// A null name throws. An unknown name returns an empty sequence, never null. Matching is
        /// case-sensitive.
        /// </summary>
        public IEnumerable<CompRefInfo> GetReferencedBy(string componentName)
        {
            if (componentName == null)
                throw new ArgumentNullException(nameof(componentName));

            if (_referencedBy.TryGetValue(componentName, out List<CompRefInfo> refs))
            {
                return refs;
            }
            else
                return Enumerable.Empty<CompRefInfo>();
        }

        public IEnumerable<FileDependency> TemplateDependencies => _templateDependencies;

        public IEnumerable<DataSource> DataSourceDependencies => _dataSourceDependencies;

        public IEnumerable<KeyValuePair<string, DateTime?>> TriggerFiles => _triggerFiles;

        public IEnumerable<string> MissingFiles => _missingFiles;

        /// <summary>
        /// Translate the components in the provided component context sequentially, using the provided
        /// translator delegate.
        /// </summary>
        /// <param name="componentContext">The component context.</param>
        /// <param name="usePrettyFormatting">True to use pretty formatting.</param>
        /// <param name="translator">
        /// The delegate to use to translate each component. Should return 
        /// null if the component is not translatable.
        /// </param>
        public static TranslatedComponents CreateSequential(
            IComponentContext componentContext,
            bool usePrettyFormatting,
            ComponentTranslator translator)
        {
            if (componentContext == null)
                throw new ArgumentNullException(nameof(componentContext));
            if (!componentContext.IsReadOnly)
                throw new ArgumentException("Parameter 'componentContext' must be read-only");
            if (translator == null)
                throw new ArgumentNullException(nameof(translator));

            // The query is lazy: the translator runs once per component only when the constructor
            // enumerates it, in the context's order, and null results are skipped.
            var translatedComponents =
                from comp in componentContext
                let translatedComponent = translator(comp, componentContext, usePrettyFormatting)
                where translatedComponent != null
                select translatedComponent;
            return new TranslatedComponents(componentContext, usePrettyFormatting, translatedComponents);
        }

        /// <summary>
        /// Translate the components in the provided component context in parallel, using the provided
        /// translator delegate.
        /// </summary>
        /// <param name="componentContext">The component context.</param>
        /// <param name="usePrettyFormatting">True to use pretty formatting.</param>
        /// <param name="translator">
        /// The delegate to use to translate each component. Must be thread-safe. Should return 
        /// null if the component is not translatable.
        /// </param>
        public static TranslatedComponents Create(
            IComponentContext componentContext,
            bool usePrettyFormatting,
            ComponentTranslator translator)
        {
            if (componentContext == null)
                throw new ArgumentNullException(nameof(componentContext));
            if (!componentContext.IsReadOnly)
                throw new ArgumentException("Parameter 'componentContext' must be read-only");
            if (translator == null)
                throw new ArgumentNullException(nameof(translator));

            // AsParallel calls the translator on several threads at once. ToImmutableDictionary
            // throws if two results share a component name, and result order does not matter
            // because the output is keyed.
            IImmutableDictionary<string, TranslatedComponent> translatedComponents =
                (from comp in componentContext.AsParallel()
                 let translatedComponent = translator(comp, componentContext, usePrettyFormatting)
                 where translatedComponent != null
                 select translatedComponent).ToImmutableDictionary(t => t.Component.Name, t => t);
            return new TranslatedComponents(componentContext, usePrettyFormatting, translatedComponents);
        }

        /// <summary>
        /// Components named in names are written first, in that order, with repeats skipped. The
        /// rest follow in dictionary order. For example, names B, B with components A, B, C writes
        /// B once, then A and C. A name missing from Components throws KeyNotFoundException.
        /// </summary>
        public string Dump(TemplateProperties templateProperties, IEnumerable<string> names = null)
        {
            HashSet<string> writtenNames = new HashSet<string>();
            StringBuilder defs = new StringBuilder();
            StringBuilder methods = new StringBuilder();

            if (names != null)
            {
                foreach (var name in names)
                {
                    if (!writtenNames.Contains(name))
                    {
                        writtenNames.Add(name);
                        TranslatedComponent tc = Components[name];
                        defs.Append(tc.GetEmittedDefinition(templateProperties));
                        methods.Append(tc.EmittedMethods);
                    }
                }
            }
            foreach (var kvp in Components)
            {
                TranslatedComponent tc = kvp.Value;
                string name = tc.Component.Name;

                if (!writtenNames.Contains(name))
                {
                    writtenNames.Add(name);
                    defs.Append(tc.GetEmittedDefinition(templateProperties));
                    methods.Append(tc.EmittedMethods);
                }
            }

            // The report has fixed sections, each closed by a ">>>><<<<" line: errors, methods,
            // definitions, template dependencies, references.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Errors:");
            foreach (var error in Errors)
            {
                // Each error message is escaped with Json.Escape and written on its own line.
                sb.AppendLine(Json.Escape(error.Message, false));
            }
            sb.AppendLine(">>>><<<<");
            sb.AppendLine("Methods:");
            sb.Append(methods.ToString());
            sb.AppendLine(">>>><<<<");
            sb.AppendLine("Component definitions:");
            sb.Append(defs.ToString());
            sb.AppendLine(">>>><<<<");

            sb.AppendLine("Template dependencies:");
            foreach (FileDependency fileDependency in TemplateDependencies)
            {
                // Each dependency line is the file name and the dependency type, separated by two
                // spaces.
                sb.AppendLine(string.Format("{0}  {1}", fileDependency.FileName, fileDependency.DependencyType));
            }

            sb.AppendLine(">>>><<<<");
            sb.AppendLine("References:");
            // Only translated components get their own lines. A name that appears only as a target
            // still shows inside other components' lists.
            foreach (KeyValuePair<string, TranslatedComponent> kvp in Components)
            {
                string name = kvp.Key;
                TranslatedComponent comp = kvp.Value;
                if (comp.ComponentRefs.Any())
                {
                    string refs = string.Join(", ", comp.ComponentRefs.Select(info => "'" + info.Target.Name + "'"));
                    sb.AppendLine("'" + name + "' references " + refs);
                }
                // Incoming references come from the reverse index, each listed by its source
                // component's name.
                var referencedBy = GetReferencedBy(name);
                if (referencedBy.Any())
                {
                    string refsBy = string.Join(", ", referencedBy.Select(c => "'" + c.Source.Name + "'"));
                    sb.AppendLine("'" + name + "' is referenced by " + refsBy);
                }
            }
            sb.AppendLine(">>>><<<<");
            return sb.ToString();
        }
    }
}
