/*
 * Gathers what one translation produces: errors, the emitted interview text, a variable
 * collection, and sets of referenced libraries, files, data sources and trigger files.
 */
#nullable enable
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser
{
    public class TranslationResult
    {
        public List<ErrorInfo> Errors { get; } = new();

        /// <summary>
        /// Computed from Errors on each read, so adding one ErrorInfo makes it true.
        /// </summary>
        public bool HasErrors => Errors.Count > 0;

        public string EmittedInterview { get; set; } = string.Empty;

        public IVarCollection VarCollection { get; } = DummyVarCollection.Create();

        public HashSet<TargetComponentLibrary> TemplateToComponentRefs { get; } = new();

        public HashSet<SourceComponentLibrary> ComponentToComponentRefs { get; } = new();

        public HashSet<FileDependency> DependentFiles { get; } = new();

        public HashSet<EvmeDex.Platform.Components.DataSource> DataSources { get; } = new();

        /// <summary>
        /// Keys ignore case, so "A.xml" and "a.xml" share one entry.
        /// </summary>
        public Dictionary<string, DateTime?> TriggerFiles { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A set assigned here keeps its own comparer, not this case-insensitive one.
        /// </summary>
        public HashSet<string> MissingFiles { get; set; } = new(StringComparer.OrdinalIgnoreCase);

        public bool HasRowRepeat { get; set; }

        public List<string> EmittedComponentsList { get; } = new();
    }
}
