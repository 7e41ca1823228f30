namespace EvmeDex.TemplateHubServiceContracts.Security
{
	/// <summary>
	/// Responsible for containing the type of authentication flow. The Hybrid flow allows the
	/// UI clients (QA and SD) to access the STH api. The ClientCredentials flow allows the system
	/// API token.
	/// </summary>
	public enum AuthFlowType
	{
		/// <summary>
		/// None is 0 and so is the default, but ClaimsHubUser never yields it.
		/// </summary>
		None = 0,
		Hybrid = 1,
		ClientCredentials = 2
	}
}
