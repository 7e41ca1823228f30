/*
 * Orders command switches by category and, within one category, by their parser enum integer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvmeDex.Platform.Utility {
internal class CommandSwitchComparer : IComparer<CommandSwitch> {

	public int Compare(CommandSwitch s1, CommandSwitch s2) {
		int r = s1.CommandCategory.CompareTo(s2.CommandCategory);
		if (0 == r)
			r = s1.ParserEnumInt.CompareTo(s2.ParserEnumInt);
		return r;
	}
}
}
