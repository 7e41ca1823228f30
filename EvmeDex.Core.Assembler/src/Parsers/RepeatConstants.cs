namespace EvmeDex.Core.Assembler.Parsers
{
	/// <summary>
	/// Limits of repeats: RepeatDataStack holds this many nested levels.
	/// </summary>
	internal enum RepeatConstants
	{
		MAX_RPT_NEST_LEVEL = 4
	}
}
