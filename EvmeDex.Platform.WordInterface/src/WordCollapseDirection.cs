/*
 * Chooses which end of a range IWordRange.Collapse keeps: the start or the end.
 */
namespace EvmeDex.Platform.WordInterface {
	public enum WordCollapseDirection {
		Start,
		End,
	}
}
