/*
 * Shape kinds reported by IWordShape.Type; any shape that is not a text box or group is Other.
 */
namespace EvmeDex.Platform.WordInterface {
	public enum WordShapeType {
		TextBox,
		Group,
		Other,
	}
}
