using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The option source selector of a selection (single- or multi-select) variable.
	/// </summary>
	public interface ISelectionVariableOptionSourceVM : IVariableOptionSourceVM<SelectionVariable>
	{
	}
}
