using System;

namespace EvmeDex.Core.Assembler.Exceptions
{
    /// <summary>
    /// An exception that indicates the assembly of a document failed.
    /// </summary>
    public class FailedAssemblyException : Exception
    {
        /// <summary>
        /// Thrown by the steps when a template parse item fails to initialize.
        /// </summary>
        public FailedAssemblyException(string message) : base(message)
        {
        }
    }
}
