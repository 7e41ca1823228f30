using System.Collections.Generic;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Pipelines
{
    /// <summary>
    /// A wrapper to carry contextual information through the assembly pipeline.
    /// </summary>
    /// <typeparam name="T">The type of the assembled document</typeparam>
    public class AssemblyPipelineContext<T>
    {
        /// <summary>
        /// The context for this assembly
        /// </summary>
        public AssemblyBase Assembly { get; set; }

        /// <summary>
        /// A template cache to use when inserting files to/from the document
        /// </summary>
        public TemplateCache TemplateCache { get; set; }

        /// <summary>
        /// Template file path
        /// </summary>
        public string TemplateFilePath { get; set; }

        /// <summary>
        /// The set of answers to assemble against
        /// </summary>
        public IAnswerSet AnswerSet { get; set; }

        /// <summary>
        /// Assembly options
        /// </summary>
        public AssemblyOptions AssemblyOptions { get; set; }

        /// <summary>
        /// State variables for the assembly
        /// </summary>
        public MarkedVariables MarkedVariables { get; set; }

        /// <summary>
        /// Assembled paths
        /// </summary>
        public IList<HDContext> AssemblePaths { get; set; }

        /// <summary>
        /// Inserted file paths
        /// </summary>
        public HDStringTable InsertPaths { get; set; }

        /// <summary>
        /// Information about the current repeat
        /// </summary>
        public IList<RepeatContext> RepeatContext { get; set; }

        /// <summary>
        /// Preferences specified in the template which needed to be processed post assembly
        /// </summary>
        public PostAssemblyPreferences PostProcessingPreferences { get; set; }
        
        /// <summary>
        /// The document containing the assembled content
        /// </summary>
        public T AssembledDocument { get; set; }
    }
}
