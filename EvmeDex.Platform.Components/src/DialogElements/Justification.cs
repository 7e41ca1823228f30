namespace EvmeDex.Platform.Components.DialogElements
{
	/// <summary>
	/// Describes the various means of alignment for display/link text and list variable items.
	/// </summary>
	public enum Justification
	{
		/// <summary>
		/// Align items on their left edge.
		/// </summary>
		Left = 0,
		/// <summary>
		/// Center the items.
		/// </summary>
		Center,
		/// <summary>
		/// Align the items on their right edge.
		/// </summary>
		Right
	}
}
