/*
 * Holds find options as a [Flags] enum, so values combine with bitwise OR and are tested by
 * masking.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.Common
{
	[Flags]
	public enum FindFlags
	{
		MatchCase = 0x0,
		WholeWordOnly = 0x1
	}
}
