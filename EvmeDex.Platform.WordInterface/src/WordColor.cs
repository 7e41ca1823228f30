/*
 * Small set of named colors plus an Unknown member.
 */
namespace EvmeDex.Platform.WordInterface {
	public enum WordColor {
		Blue,
		Green,
		DarkRed,
		LightGray,
		Gray,
		Unknown 
	}
}
