using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Represents a template field translated by the parser.
    /// </summary>
    public class TranslatedTemplateField
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TranslatedTemplateField" /> class.
        /// </summary>
        /// <param name="fieldText">The text of the field, as it occurs within the template.</param>
        /// <param name="templateContext">The context in which the field occurs, as it occurred when it was translated.</param>
        /// <param name="usePrettyFormatting">Indicates whether pretty formatting was used in the C# translation.</param>
        /// <param name="error">Information about a parsing error, if one occurred.</param>
        /// <param name="componentRefs">Component references detected in the translated field.</param>
        /// <param name="templateDependencies">File-based dependencies detected in the translated field.</param>
        /// <param name="dataSourceDependencies">External data source dependencies detected in the translated field.</param>
        /// <param name="triggerFiles">Collection of files that should trigger flushing document caches when these files are modified.</param>
        /// <param name="missingFiles">List of files expected to exist at document assembly time which do not exist at template parse/save time.</param>
        /// <param name="fieldKind">The kind of field the field is, as classified by the parser.</param>
        /// <param name="emittedInterviewFunctionPart">Text representing the part of the C# "Interview" function that will be emitted for the field.</param>
        /// <param name="mergeVars">Variables present in the text passed into PerformMerge, but not recorded explicitly in any component references (text like in merge fields).</param>
        public TranslatedTemplateField(string fieldText, ITemplateContext templateContext, bool usePrettyFormatting, ErrorInfo error, IEnumerable<CompRefInfo> componentRefs, IEnumerable<FileDependency> templateDependencies, IEnumerable<DataSource> dataSourceDependencies, IEnumerable<KeyValuePair<string, DateTime?>> triggerFiles, IEnumerable<string> missingFiles, FieldKind fieldKind, string emittedInterviewFunctionPart, IEnumerable<Variable> mergeVars)
        {
            // The context must already be read-only because this object keeps it for the field's
            // lifetime; a context that could still change would no longer describe the state the
            // field was translated in.
            if (templateContext == null) throw new ArgumentNullException(nameof(templateContext));
            if (!templateContext.IsReadOnly) throw new ArgumentException("Parameter 'templateContext' must be read-only");

            // A null field text is stored as an empty string, so later lookups keyed by FieldText
            // never receive null.
            FieldText = fieldText ?? string.Empty;
            TemplateContext = templateContext;
            UsePrettyFormatting = usePrettyFormatting;
            Error = error;
            // The dependency collections are required and stored as given, not copied, so an empty
            // sequence stands for "none found" and null is rejected.
            ComponentRefs = componentRefs ?? throw new ArgumentNullException(nameof(componentRefs));
            TemplateDependencies = templateDependencies ?? throw new ArgumentNullException(nameof(templateDependencies));
            DataSourceDependencies = dataSourceDependencies ?? throw new ArgumentNullException(nameof(dataSourceDependencies));
            TriggerFiles = triggerFiles ?? throw new ArgumentNullException(nameof(triggerFiles));
            MissingFiles = missingFiles ?? throw new ArgumentNullException(nameof(missingFiles));
            FieldKind = fieldKind;
            // A null emitted part becomes an empty string so debug dumps and code emission can
            // append it without a null check.
            EmittedInterviewFunctionPart = emittedInterviewFunctionPart ?? string.Empty;
            // MergeVars, unlike the other sequences, is not checked, so it may be null and readers
            // must allow for that.
            MergeVars = mergeVars;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslatedTemplateField" /> class.
        /// </summary>
        /// <param name="other">A <see cref="TranslatedTemplateField" /> instance to copy properties from.</param>
        /// <param name="templateContext">The context in which the field occurs, as it occurred when it was translated.</param>
        public TranslatedTemplateField(TranslatedTemplateField other, ITemplateContext templateContext)
        {
            // This constructor gives an existing translation a new read-only context; every other
            // value is shared with the source instance, so both refer to the same collections.
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (templateContext == null) throw new ArgumentNullException(nameof(templateContext));
            if (!templateContext.IsReadOnly) throw new ArgumentException("Parameter 'templateContext' must be read-only");

            FieldText = other.FieldText;
            TemplateContext = templateContext;
            UsePrettyFormatting = other.UsePrettyFormatting;
            Error = other.Error;
            ComponentRefs = other.ComponentRefs;
            TemplateDependencies = other.TemplateDependencies;
            DataSourceDependencies = other.DataSourceDependencies;
            TriggerFiles = other.TriggerFiles;
            MissingFiles = other.MissingFiles;
            FieldKind = other.FieldKind;
            EmittedInterviewFunctionPart = other.EmittedInterviewFunctionPart;
            MergeVars = other.MergeVars;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the text of the field, as it occurs within the template.
        /// </summary>
        public string FieldText { get; }

        /// <summary>
        /// Gets the context in which the field occurs, as it occurred when it was translated.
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
        /// Gets a value indiciating whether a parsing error occurred while parsing this field.
        /// </summary>
        public bool HasError => Error != null;

        /// <summary>
        /// Gets information about a parsing error, if one occurred.
        /// </summary>
        public ErrorInfo Error { get; }

        /// <summary>
        /// Gets component references detected in the translated field.
        /// </summary>
        public IEnumerable<CompRefInfo> ComponentRefs { get; }
        
        /// <summary>
        /// Gets file-based dependencies detected in the translated field.
        /// </summary>
        public IEnumerable<FileDependency> TemplateDependencies { get; }
        
        /// <summary>
        /// Gets external data source dependencies detected in the translated field.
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
        /// Gets the kind of field the field is, as classified by the parser.
        /// </summary>
        public FieldKind FieldKind { get; }

        /// <summary>
        /// Gets text representing the part of the C# "Interview" function that will be emitted for the field.
        /// </summary>
        public string EmittedInterviewFunctionPart { get; }

        /// <summary>
        /// Gets variables present in the text passed into PerformMerge, but not recorded explicitly in any component references (text like in merge fields).
        /// </summary>
        public IEnumerable<Variable> MergeVars { get; }
        #endregion
    }
}
