namespace EvmeDex.Platform.Components.DialogElements
{
	/// <summary>
	/// Specifies what a <see cref="Link" /> is supposed to look like to the user.
	/// </summary>
	/// <remarks>
	/// Typically, this is used to determine how an HTML <c>&lt;a&gt;</c> tag should be displayed. 
	/// </remarks>
	public enum LinkDisplayType
	{
		/// <summary>
		/// Display the link as a button. (e.g., &lt;a class="hd_linkbutton" ...&gt;)
		/// </summary>
		Button,
		/// <summary>
		/// Display the link as a hyperlink. (e.g., &lt;a class="hd_hyperlink" ...&gt;)
		/// </summary>
		Hyperlink
	}
}
