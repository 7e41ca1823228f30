namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// FieldWidth specifies how to determine the width for a field editor.
	/// </summary>
	public enum FieldWidth
	{
		// Make sure not to change existing values, because those values are stored in the stap file.

		/// <summary>
		/// Field width is determined by type:
		/// Text - Full
		/// Number - 15
		/// Date - 15
		/// </summary>
		Default = 0,
		/// <summary>
		/// Width is set to full width available.
		/// </summary>
		Full = 1,
		/// <summary>
		/// EvmeDex adjusts field width to longest answer in answer file.
		/// </summary>
		Calculated = 2,
		/// <summary>
		/// Use a specific value for the width.
		/// </summary>
		Exact = 3
	}
}
