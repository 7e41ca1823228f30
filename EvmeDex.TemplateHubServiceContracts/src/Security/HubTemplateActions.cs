namespace EvmeDex.TemplateHubServiceContracts.Security
{
	/// <summary>
	/// Responsible for defining what actions an action can perform on a template. NOT implemented.
	/// </summary>
	public enum HubTemplateActions
	{
		/// <summary>
		/// Read is 0 and so is also the default value.
		/// </summary>
		Read
	}
}
