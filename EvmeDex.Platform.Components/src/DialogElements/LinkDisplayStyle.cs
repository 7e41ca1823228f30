using System;

namespace EvmeDex.Platform.Components.DialogElements
{
	/// <summary>
	/// Specifies how a link should be displayed in some context.
	/// </summary>
	[Flags]
	public enum LinkDisplayStyle
	{
		/// <summary>
		/// Display the link's display text.
		/// </summary>
		Text = 1,
		/// <summary>
		/// Display the link's image, if it has one.
		/// </summary>
		Image = 2
	}
}
