/*
 * Defines a local variable as a settable name paired with a value type.
 */
using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Components
{
	public interface ILocalVarDef
	{
		string Name { get; set; }
		ValType Type { get; set; }
	}
}
