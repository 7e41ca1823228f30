/*
 * Lists repeat kinds: none, series or spreadsheet, numbered 0 to 2.
 */
namespace EvmeDex.Platform.Components
{
	public enum RepeatType
	{
		None = 0,
		Series = 1,
		Spreadsheet = 2
	}
}
