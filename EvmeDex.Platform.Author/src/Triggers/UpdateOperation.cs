/*
 * Two-value enum that tells a set operation apart from an append operation.
 */
namespace EvmeDex.Platform.Author.Triggers
{
	public enum UpdateOperation { Set, Append }
}
