using System;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Indicates whether a variable should be displayed inline (next to its prompt), on the next line, or wide.
	/// </summary>
	[Flags]
	public enum VariablePlacement
	{
		/// <summary>
		/// The variable placement should be decided based on variable size.
		/// </summary>
		Default = 0,
		/// <summary>
		/// The variable should be displayed on the line following its prompt.
		/// </summary>
		OnPreviousLine = 1,
		/// <summary>
		/// The variable should fill the width of the dialog, and optionally appear on its own line.
		/// </summary>
		Wide = 2
	}
}
