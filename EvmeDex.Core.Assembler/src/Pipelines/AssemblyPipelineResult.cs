using System.IO;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Core.Assembler.Pipelines
{
    /// <summary>
    /// Compiled results of an assembly.
    /// </summary>
    public class AssemblyPipelineResult
    {
        /// <summary>
        /// Indicates if the assembly was successful
        /// </summary>
        public bool Succeeded { get; set; }
        
        /// <summary>
        /// Information about any errors that occurred during the course of the assembly
        /// </summary>
        public ErrorInfo Errors { get; set; }
        
        /// <summary>
        /// Any outstanding preferences set as the result of the assembly
        /// </summary>
        public PostAssemblyPreferences Preferences { get; set; }
        
        /// <summary>
        /// An assembled document as a Stream
        /// </summary>
        public Stream AssembledDocument { get; set; }
    }
}
