using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// What the field editor accepts as the option source of a selection variable.
	/// </summary>
	public static class OptionSourceAndSelectionVariableInfo
	{
		/// <summary>
		/// Tables, dialogs (variable lists) and fixed tables.
		/// </summary>
		public const CompMask optionSourceMask = CompMask.M_ALL_OPTION_SOURCES;
	}
}
