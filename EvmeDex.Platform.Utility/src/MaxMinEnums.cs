/*
 * Reports bounds for four switch enums from the array Enum.GetValues returns, so each Max is the
 * member count minus one and each Min is always 0. An enum of five members gives 4 and 0, which
 * equal its highest and lowest values only when they run 0 to 4.
 */
using System;

namespace EvmeDex.Platform.Utility {
public class MaxMinEnums {
	public static int MaxLibrarySwitch() {
		return Enum.GetValues(typeof(AuthorSwitchEnum)).GetUpperBound(0);
	}

	public static int MinLibrarySwitch() {
		return Enum.GetValues(typeof(AuthorSwitchEnum)).GetLowerBound(0);
	}

	public static int MaxAutomatorSwitch() {
		return Enum.GetValues(typeof(AutomatorSwitchEnum)).GetUpperBound(0);
	}


	public static int MinAutomatorSwitch() {
		return Enum.GetValues(typeof(AutomatorSwitchEnum)).GetLowerBound(0);
	}

	public static int MaxTemplateSwitch() {
		return Enum.GetValues(typeof(TemplateSwitchEnum)).GetUpperBound(0);
	}

	public static int MinTemplateSwitch() {
		return Enum.GetValues(typeof(TemplateSwitchEnum)).GetLowerBound(0);
	}

	public static int MaxFillerSwitch() {
		return Enum.GetValues(typeof(FillerSwitchEnum)).GetUpperBound(0);
	}

	public static int MinFillerSwitch() {
		return Enum.GetValues(typeof(FillerSwitchEnum)).GetLowerBound(0);
	}
}
}
