/*
 * Names the two actions an iteration can perform: colorizing or hiding clutter.
 */
namespace EvmeDex.Platform.WordAddIn {
	public enum IterationAction {
		ColorizeAction,
		HideClutterAction
	}
}
