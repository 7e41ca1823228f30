using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Core.Assembler.Pipelines.Steps
{
	/// <summary>
	/// One unit of work within a pipeline for documents of type T.
	/// </summary>
	public interface IAssemblyStep<T>
	{
		/// <summary>
		/// Perform the core work for the step.
		/// Any final validation/preparation for the step before it executes should take place in the constructor.
		/// </summary>
		Task<AssemblyStepResult> Execute( AssemblyPipelineContext<T> context, CancellationToken cancellationToken );
	}
}
