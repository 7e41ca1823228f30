using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Core.Assembler.Pipelines.Steps
{
    /// <summary>
    /// The result of executing an assembly step.
    /// </summary>
    public class AssemblyStepResult
    {
        /// <summary>
        /// Any status other than Succeeded stops the pipeline.
        /// </summary>
        public enum StatusType
        {
            Succeeded,
            Failed,
            Cancelled
        }

        /// <summary>
        /// Instances come only from the static Success, Cancelled and Failed members.
        /// </summary>
        private AssemblyStepResult(StatusType status, string errorMessage, IEnumerable<ParseContext> parseContext)
        {
            Status = status;
            ErrorMessage = errorMessage;
            ParseContext = parseContext;
        }

        /// <summary>
        /// The parse context goes into the pipeline's ErrorInfo together with the message.
        /// </summary>
        public static AssemblyStepResult Failed(string errorMessage, IEnumerable<ParseContext> parseContext) => new AssemblyStepResult(StatusType.Failed, errorMessage, parseContext);

        /// <summary>
        /// Indicates whether the step succeeded, failed or was cancelled.
        /// </summary>
        public StatusType Status { get; private set; }

        /// <summary>
        /// Any error messages that occurred while executing the specified step.
        /// </summary>
        public string ErrorMessage { get; private set; }
        
        /// <summary>
        /// Any context associated with the error.
        /// </summary>
        public IEnumerable<ParseContext> ParseContext { get; private set; }
        
        /// <summary>
        /// A result that indicates the step succeeded.
        /// </summary>
        public static AssemblyStepResult Success { get; } = new AssemblyStepResult(StatusType.Succeeded, string.Empty, Enumerable.Empty<ParseContext>());

        /// <summary>
        /// A result that indicates the step was cancelled.
        /// </summary>
        public static AssemblyStepResult Cancelled { get; } = new AssemblyStepResult(StatusType.Cancelled, "The Assembly has been cancelled", Enumerable.Empty<ParseContext>());
    }
}
