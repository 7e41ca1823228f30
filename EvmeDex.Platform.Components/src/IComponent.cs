/*
 * Exposes the minimum shared by components: name, read-only state, component type and value type.
 */
using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Components
{
	public interface IComponent
	{
		string Name { get; }
		bool IsReadOnly { get; }
		CompType CompType { get; }
		ValType ValType { get; }
	}
}
