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
		Available,
		// A template named by a dependency that is not in the workspace (Author's template details).
		Missing
	}
}
