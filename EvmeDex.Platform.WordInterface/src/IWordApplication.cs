/*
 * Application-level handle to the undo record, the current selection and the screen-updating
 * switch.
 */
namespace EvmeDex.Platform.WordInterface {
	public interface IWordApplication {
		IWordUndoRecord UndoRecord { get; }
		IWordSelection Selection { get; }
		bool ScreenUpdating { get; set; }
	}
}
