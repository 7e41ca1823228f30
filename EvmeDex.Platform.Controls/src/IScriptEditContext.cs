/*
 * Exposes a script editor's context: repository access, the item restriction filter, and error
 * state as a flag, change event and validation task.
 */
using EvmeDex.Platform.Content;
using System;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Controls
{
	public interface IScriptEditContext
	{
		IComponentRepositoryContext ComponentRepositoryContext { get; }
		ScriptEditorListRestriction ScriptItemRestriction { get; set; }
		bool HasError { get; }
		event EventHandler<EventArgs> ErrorChanged;
		Task<HDScriptValidationResult> ValidationTask { get; }
	}
}
