namespace EvmeDex.TemplateHubServiceContracts.Security
{
	/// <summary>
	/// Responsible for containing the STH permissions available. NOT Implemented.
	/// </summary>
	public enum HubTemplatePermissions
	{
		/// <summary>
		/// ReadAll is 0, so an unset permission reads as ReadAll.
		/// </summary>
		ReadAll,
		ReadSingle,
		DeleteSingle
	}
}
