using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interface describing how to create an instance of <see cref="IScriptEditContext"/>
	/// which is needed for creating a <see cref="IComputationEditor"/> and also required
	/// by the <see cref="IVariableMetadataProvider"/>  when calling <c>FindVariable</c>.
	/// </summary>
	public interface IScriptEditContextFactory
	{
		/// <summary>
		/// Creates an instance of <see cref="IScriptEditContext"/> as specified by the
		/// <paramref name="resultValueType"/>.
		/// </summary>
		IScriptEditContext CreateScriptEditContext(ValType resultValueType);
	}
}
