using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Core.Assembler.Pipelines.Steps.Intake
{
    /// <summary>
    /// Executes the server parser component of the Intake Wizard Assembler.
    /// </summary>
    public class ExecuteIntakeTemplateStep : IAssemblyStep<string>
    {
        /// <summary>
        /// Executes the step
        /// </summary>
        /// <param name="context">The context containing the templates to execute and content to assemble.</param>
        /// <param name="cancellationToken">Cancellation may be requested as a result of the user or some other event like a timeout.</param>
        /// <returns>The result of executing the step.</returns>
        /// <remarks>
        /// This step is not implemented; the pipeline terminates assembly logic within itself because to
        /// assemble an intake wizard, we need to point to the intake wizard and have it compile and assemble the
        /// interior interview component instead.
        /// </remarks>
        public Task<AssemblyStepResult> Execute(AssemblyPipelineContext<string> context, CancellationToken cancellationToken)
        {
            // Always succeeds without doing any work; this pipeline's output is the
            // pseudo-template path made when the pipeline starts.
            return Task.FromResult(AssemblyStepResult.Success);
        }
    }
}
