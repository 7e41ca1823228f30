namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// OK is zero, so a default TemplateStatus counts as valid.
	/// </summary>
	public enum TemplateStatus
	{
		OK,
		Error,
		DependencyError,
		// Checkout states of a template in a workspace (Author's template list sorts on them).
		CheckedOutToMe,
		CheckedOutToOther,
		Available
	}
}
