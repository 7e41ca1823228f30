using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The answer suggestion source selector of a text variable.
	/// </summary>
	public interface ITextVariableOptionSourceVM : IVariableOptionSourceVM<TextVariable>
	{
	}
}
