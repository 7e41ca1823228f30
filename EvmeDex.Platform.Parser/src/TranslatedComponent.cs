/*
 * Holds the result of translating one component: the component, its read-only context, errors,
 * linked dialog and database, outgoing references, dependencies, and the emitted definition and
 * methods text. The definition is stored without any auto-interview attribute, together with an
 * insertion offset, indent and formatting flag. GetEmittedDefinition decides on each call, from
 * the template's irrelevant-variable default, whether to splice an "ai" attribute in at that
 * offset. The second constructor reuses every result of an existing instance but attaches a
 * different read-only context.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Represents the results of translating a component to XML.
    /// </summary>
    /// <remarks>
    /// This class is thread-safe after the constructor has finished.
    /// </remarks>
    public class TranslatedComponent
    {
        /// <summary>
        /// This member variable is used to hold the definition
        /// that was emitted for the component. If the component has an
        /// auto-interview setting, the definition is modified to include 
        /// the attribute before emitting. See <see cref="GetEmittedDefinition(TemplateProperties)"/>.
        /// </summary>
        private readonly string _emittedDefinition;
        /// <summary>
        /// Character offset into _emittedDefinition where the attribute fragment is inserted. Any
        /// value outside 0 through the definition's length, such as -1, means nothing is ever
        /// inserted.
        /// </summary>
        private readonly int _aiPos;
        /// <summary>
        /// Formatting flag applied to the inserted fragment, independent of UsePrettyFormatting.
        /// </summary>
        private readonly bool _aiPretty;
        /// <summary>
        /// Block indent applied to the inserted fragment so that it lines up with the surrounding
        /// definition.
        /// </summary>
        private readonly int _aiIndent;

        /// <summary>
        /// Component and context must be read-only, or ArgumentException is thrown. linkedDialog
        /// and linkedDataBase may be null, while the other reference arguments may not. aiPos is
        /// not range-checked here; an out-of-range value only disables insertion later.
        /// </summary>
        public TranslatedComponent(
            Component component,
            IComponentContext componentContext,
            bool usePrettyFormatting,
            IEnumerable<ErrorInfo> errors,
            Dialog linkedDialog,
            DataBase linkedDataBase,
            IEnumerable<CompRefInfo> componentRefs,
            IEnumerable<FileDependency> templateDependencies,
            IEnumerable<DataSource> dataSourceDependencies,
            IEnumerable<KeyValuePair<string, DateTime?>> triggerFiles,
            IEnumerable<string> missingFiles,
            string emittedDefinition,
            int aiPos,
            bool aiPretty,
            int aiIndent,
            string emittedMethods)
        {
            if (component == null)
                throw new ArgumentNullException(nameof(component));
            if (!component.IsReadOnly)
                throw new ArgumentException("Parameter 'component' must be read-only");
            if (componentContext == null)
                throw new ArgumentNullException(nameof(componentContext));
            if (!componentContext.IsReadOnly)
                throw new ArgumentException("Parameter 'componentContext' must be read-only");
            if (errors == null)
                throw new ArgumentNullException(nameof(errors));

            Component = component;
            ComponentContext = componentContext;
            UsePrettyFormatting = usePrettyFormatting;
            // Like the other result classes, HasErrors is fixed when the object is built.
            HasErrors = errors.Any();
            Errors = errors;
            LinkedDialog = linkedDialog;
            LinkedDataBase = linkedDataBase;
            ComponentRefs = componentRefs ?? throw new ArgumentNullException(nameof(componentRefs));
            TemplateDependencies = templateDependencies ?? throw new ArgumentNullException(nameof(templateDependencies));
            DataSourceDependencies = dataSourceDependencies ?? throw new ArgumentNullException(nameof(dataSourceDependencies));
            TriggerFiles = triggerFiles ?? throw new ArgumentNullException(nameof(triggerFiles));
            MissingFiles = missingFiles ?? throw new ArgumentNullException(nameof(missingFiles));
            _emittedDefinition = emittedDefinition ?? throw new ArgumentNullException(nameof(emittedDefinition));
            _aiPos = aiPos;
            _aiPretty = aiPretty;
            _aiIndent = aiIndent;
            EmittedMethods = emittedMethods ?? throw new ArgumentNullException(nameof(emittedMethods));
        }

        /// <summary>
        /// Shares every collection and string of other by reference and swaps in only the context.
        /// The component needs no read-only check here because other's constructor already enforced
        /// it.
        /// </summary>
        public TranslatedComponent(TranslatedComponent other, IComponentContext componentContext)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            if (componentContext == null)
                throw new ArgumentNullException(nameof(componentContext));
            if (!componentContext.IsReadOnly)
                throw new ArgumentException("Parameter 'componentContext' must be read-only");

            Component = other.Component;
            ComponentContext = componentContext;
            UsePrettyFormatting = other.UsePrettyFormatting;
            HasErrors = other.HasErrors;
            Errors = other.Errors;
            LinkedDialog = other.LinkedDialog;
            LinkedDataBase = other.LinkedDataBase;
            ComponentRefs = other.ComponentRefs;
            TemplateDependencies = other.TemplateDependencies;
            DataSourceDependencies = other.DataSourceDependencies;
            TriggerFiles = other.TriggerFiles;
            MissingFiles = other.MissingFiles;
            _emittedDefinition = other._emittedDefinition;
            _aiPos = other._aiPos;
            _aiPretty = other._aiPretty;
            _aiIndent = other._aiIndent;
            EmittedMethods = other.EmittedMethods;
        }


        public Component Component { get; }

        /// <summary>
        /// Component context is a frozen snapshot of all the model components and 
        /// variables as they are at the time of translation
        /// </summary>
        public IComponentContext ComponentContext { get; }

        /// <summary>
        /// The formatting choice used when this component was translated.
        /// </summary>
        public bool UsePrettyFormatting { get; }

        public bool HasErrors { get; }

        public IEnumerable<ErrorInfo> Errors { get; }

        /// <summary>
        /// May be null; the first constructor accepts null for it.
        /// </summary>
        public Dialog LinkedDialog { get; }

        /// <summary>
        /// May be null; the first constructor accepts null for it.
        /// </summary>
        public DataBase LinkedDataBase { get; }

        public IEnumerable<CompRefInfo> ComponentRefs { get; }

        public IEnumerable<FileDependency> TemplateDependencies { get; }

        public IEnumerable<DataSource> DataSourceDependencies { get; }

        public IEnumerable<KeyValuePair<string, DateTime?>> TriggerFiles { get; }

        public IEnumerable<string> MissingFiles { get; }

        /// <summary>
        /// Gets a string representing the definition of the translated 
        /// component. If this component has an auto-interview setting, 
        /// the "ai" attribute is created in the string and the specified irrelevant 
        /// variable default value is used.
        /// </summary>
        public string GetEmittedDefinition(TemplateProperties templateProperties)
        {
            if (templateProperties == null)
                throw new ArgumentNullException(nameof(templateProperties));
            if (!templateProperties.IsReadOnly)
                throw new ArgumentException("Parameter 'templateProperties' must be read-only");

            // The bounds allow an offset equal to the length, which appends the fragment at the
            // very end. Any negative offset skips the splice entirely.
            if (_aiPos >= 0 && _aiPos <= _emittedDefinition.Length)
            {
                // The cast assumes any component with an in-range offset is a Variable; any other
                // type throws InvalidCastException.
                AutoInterviewAction autoInterviewAction = ((Variable)Component).GetAutoIntvwVarType(templateProperties.IrrelevantVariableDefault);
                // When the action is Ignore, the stored definition is returned unchanged.
                if (autoInterviewAction != AutoInterviewAction.Ignore)
                {
                    const string autoInterviewPart = "ai";
                    // Hide is written as "H". Every other action that is not Ignore is written
                    // as "I".
                    string autoInterviewValue = autoInterviewAction == AutoInterviewAction.Hide ? "H" : "I";

                    // The fragment is a comma, the stream's line break, then ai, a colon and the
                    // quoted value, formatted with the stored flag and indent.
                    SourceCodeStream autoIntvwFragment = new SourceCodeStream();
                    autoIntvwFragment.SetPrettyFormatting(_aiPretty);
                    autoIntvwFragment.SetBlockIndent(_aiIndent);
                    autoIntvwFragment.Append(',');
                    autoIntvwFragment.Append(autoIntvwFragment.NEWL());
                    autoIntvwFragment.Append(autoInterviewPart, ":");
                    autoIntvwFragment.Append('"');
                    autoIntvwFragment.Append(TranslationParser.EscapeControlCharacters(autoInterviewValue));
                    autoIntvwFragment.Append('"');
                    string autoIntvwFragmentStr = autoIntvwFragment.ToString();

                    // The builder is sized to the exact final length: prefix, then fragment, then
                    // the remainder starting at the offset. For example, the definition {"n":"x"}
                    // with offset 8 becomes {"n":"x", followed by the line break, ai:"H" and the
                    // closing brace.
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(_emittedDefinition.Length + autoIntvwFragmentStr.Length);
                    sb.Append(_emittedDefinition, 0, _aiPos);
                    sb.Append(autoIntvwFragmentStr);
                    sb.Append(_emittedDefinition, _aiPos, _emittedDefinition.Length - _aiPos);
                    return sb.ToString();
                }
            }
            // Also reached when the offset is out of range, so the stored text is returned as is.
            return _emittedDefinition;
        }

        /// <summary>
        /// Method text emitted for the component, stored and returned without change.
        /// </summary>
        public string EmittedMethods { get; }
    }
}
