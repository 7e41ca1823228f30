using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// The edit context of a script component (computation or dialog script): the component, its parameters and locals.
	/// </summary>
	public interface IComponentScriptEditContext
	{
		Component Component { get; }

		Variable ScriptVariable { get; }

		CompParametersDef GetParameters();

		LocalVarsDef GetLocals();
	}
}
