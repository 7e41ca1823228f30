using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using System.Text;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Represents the properties of a template translated by the parser.
    /// </summary>
    public class TranslatedTemplateProperties
    {
        /// <summary>
        /// Built once from the component references, mapping each target name to a merged reference
        /// record for name lookups.
        /// </summary>
        private readonly IImmutableDictionary<string, CompRefInfo> _referencedBy;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TranslatedTemplateProperties" /> class.
        /// </summary>
        /// <param name="templateContext">The context in which the template properties occur, as it occurred when it was translated.</param>
        /// <param name="usePrettyFormatting">Indicates whether pretty formatting was used in the C# translation.</param>
        /// <param name="errors">A collection of <see cref="ErrorInfo" /> objects indicating parsing errors, if any occurred.</param>
        /// <param name="componentRefs">Component references detected in the translated text.</param>
        /// <param name="templateDependencies">File-based dependencies detected in the translated text.</param>
        /// <param name="dataSourceDependencies">External data source dependencies detected in the translated text.</param>
        /// <param name="triggerFiles">Collection of files that should trigger flushing document caches when these files are modified.</param>
        /// <param name="missingFiles">List of files expected to exist at document assembly time which do not exist at template parse/save time.</param>
        /// <param name="emittedDefinition">The C# member definition text that will be emitted.</param>
        public TranslatedTemplateProperties(ITemplateContext templateContext, bool usePrettyFormatting, IEnumerable<ErrorInfo> errors, IEnumerable<CompRefInfo> componentRefs, IEnumerable<FileDependency> templateDependencies, IEnumerable<DataSource> dataSourceDependencies, IEnumerable<KeyValuePair<string, DateTime?>> triggerFiles, IEnumerable<string> missingFiles, string emittedDefinition)
        {
            if (templateContext == null) throw new ArgumentNullException(nameof(templateContext));
            if (!templateContext.IsReadOnly) throw new ArgumentException("Parameter 'templateContext' must be read-only");

            TemplateContext = templateContext;
            UsePrettyFormatting = usePrettyFormatting;

            var componentRefLookup = ImmutableDictionary.CreateBuilder<string, CompRefInfo>();

            // The error sequence is stored as given; HasErrors enumerates it each time it is read.
            Errors = errors ?? throw new ArgumentNullException(nameof(errors));
            ComponentRefs = componentRefs ?? throw new ArgumentNullException(nameof(componentRefs));
            
            // This loop runs before the null checks on the later arguments, so an invalid call can
            // enumerate the references before it throws.
            foreach (var crefInfo in componentRefs)
            {
                var name = crefInfo.Target.Name;

                // References to the same target name are merged into one record, first creating it
                // from the first reference seen.
                if (!componentRefLookup.TryGetValue(name, out var info))
                {
                    info = new CompRefInfo(crefInfo.Source, crefInfo.Target);
                    componentRefLookup[name] = info;
                }
                info.AddFrom(crefInfo);
            }

            TemplateDependencies = templateDependencies ?? throw new ArgumentNullException(nameof(templateDependencies));
            DataSourceDependencies = dataSourceDependencies ?? throw new ArgumentNullException(nameof(dataSourceDependencies));
            TriggerFiles = triggerFiles ?? throw new ArgumentNullException(nameof(triggerFiles));
            MissingFiles = missingFiles ?? throw new ArgumentNullException(nameof(missingFiles));
            // A null definition is stored as an empty string so the dump can append it directly.
            EmittedDefinition = emittedDefinition ?? string.Empty;
            _referencedBy = componentRefLookup.ToImmutable();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslatedTemplateProperties" /> class.
        /// </summary>
        /// <param name="other">A <see cref="TranslatedTemplateProperties" /> instance to copy properties from.</param>
        /// <param name="templateContext">The template context in which the field occurs, as it occurred when it was translated.</param>
        public TranslatedTemplateProperties(TranslatedTemplateProperties other, ITemplateContext templateContext)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (templateContext == null) throw new ArgumentNullException(nameof(templateContext));
            if (!templateContext.IsReadOnly) throw new ArgumentException("Parameter 'templateContext' must be read-only");

            // Copies all results from another instance, sharing the lookup and the collections,
            // and swaps in only the new read-only context.
            TemplateContext = templateContext;
            UsePrettyFormatting = other.UsePrettyFormatting;
            Errors = other.Errors;
            ComponentRefs = other.ComponentRefs;
            _referencedBy = other._referencedBy;
            TemplateDependencies = other.TemplateDependencies;
            DataSourceDependencies = other.DataSourceDependencies;
            TriggerFiles = other.TriggerFiles;
            MissingFiles = other.MissingFiles;
            EmittedDefinition = other.EmittedDefinition;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the context in which the template properties occur, as it occurred when it was translated.
        /// </summary>
        public ITemplateContext TemplateContext { get; }

        /// <summary>
        /// Gets the Platform <see cref="IComponentContext" /> the parser was using when it translated this field.
        /// </summary>
        public IComponentContext ComponentContext => TemplateContext.ComponentContext;

        /// <summary>
        /// Gets a value indicating whether pretty formatting was used in the C# translation.
        /// </summary>
        public bool UsePrettyFormatting { get; }

        /// <summary>
        /// Gets a value indiciating whether any parsing errors occurred while parsing this sequence of fields.
        /// </summary>
        public bool HasErrors => Errors.Any();

        /// <summary>
        /// Gets a collection of <see cref="ErrorInfo" /> objects indiciating parsing errors, if any occurred.
        /// </summary>
        public IEnumerable<ErrorInfo> Errors { get; }

        /// <summary>
        /// Gets the set of <see cref="CompRefInfo" /> objects representing component references detected in the template properties.
        /// </summary>
        /// <remarks>Component references can come from Components collected at save time or a declared use of a
        /// component reference in text that will be merged in during document assembly.</remarks>
        public IEnumerable<CompRefInfo> ComponentRefs { get; }

        /// <summary>
        /// Gets a value indicating whether any referenced component is referenced by a specified component.
        /// </summary>
        /// <param name="componentName">Name of the referenced component to be tested for.</param>
        /// <returns><see langword="true" /> if the referenced component is referenced by <paramref name="componentName" />; <see langword="false" /> otherwise</returns>
        public bool GetReferencedBy(string componentName)
        {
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
        /// Gets the set of <see cref="FileDependency" /> objects representing file-based dependencies detected in the translated text.
        /// </summary>
        public IEnumerable<FileDependency> TemplateDependencies { get; }

        /// <summary>
        /// Gets the set of <see cref="DataSource" /> objects representing external data source dependencies detected in the translated text.
        /// </summary>
        public IEnumerable<DataSource> DataSourceDependencies { get; }

        /// <summary>
        /// Gets the collection of files that should trigger flushing document caches when these files are modified.
        /// </summary>
        public IEnumerable<KeyValuePair<string, DateTime?>> TriggerFiles { get; }

        /// <summary>
        /// Gets the list of files expected to exist at document assembly time which do not exist at template parse/save time.
        /// </summary>
        public IEnumerable<string> MissingFiles { get; }

        /// <summary>
        /// Gets the C# member definition text that will be emitted.
        /// </summary>
        public string EmittedDefinition { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a <see cref="TranslatedTemplateProperties" /> object for the properties of a template.
        /// </summary>
        /// <param name="templateContext">The template context in which the field occurs.</param>
        /// <param name="usePrettyFormatting">Indicates whether pretty formatting is to be used in the C# translation.</param>
        /// <param name="translator">A function that will be invoked to do the actual translation.</param>
        /// <returns><see cref="TranslatedTemplateProperties" /> object representing translations of the <paramref name="templateContext" />.</returns>
        public static TranslatedTemplateProperties Create(ITemplateContext templateContext, bool usePrettyFormatting, TemplatePropertiesTranslator translator)
        {
            // The context must be read-only before it is passed to the translator, matching the
            // check in the constructors.
            if (templateContext == null) throw new ArgumentNullException(nameof(templateContext));
            if (!templateContext.IsReadOnly) throw new ArgumentException("Parameter 'templateContext' must be read-only");
            if (translator == null) throw new ArgumentNullException(nameof(translator));

            // The translator builds the whole result; this method adds no processing of its own.
            return translator(templateContext, usePrettyFormatting);
        }

        /// <summary>
        /// Returns a detailed string representation of an object, formatted for debugging purposes.
        /// </summary>
        /// <returns>String representing the current state of the object.</returns>
        public string Dump()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Errors:");
            foreach (var error in Errors)
                sb.AppendLine(Json.Escape(error.Message, false));

            sb.AppendLine(">>>><<<<");

            sb.AppendLine("Emitted text:");
            // Append, not AppendLine, so unless the definition ends with a line break, the
            // separator that follows lands on the same line.
            sb.Append(EmittedDefinition);

            sb.AppendLine(">>>><<<<");

            sb.AppendLine("Referenced components:");
            foreach (var cr in ComponentRefs)
            {
                var c = cr.Target;
                sb.AppendLine("\t" + c.Name);
            }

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
