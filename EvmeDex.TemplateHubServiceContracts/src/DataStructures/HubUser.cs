namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	/// <summary>
	/// Contains the different types of roles a hubuser can have.
	/// </summary>
	public static class HubUser
	{

		/// <summary>
		/// The template user role type
		/// </summary>
		public const string TemplateUser = "TemplateUser";

		/// <summary>
		/// The root admin role type
		/// </summary>
		public const string RootAdministrator = "RootAdministrator";

		/// <summary>
		/// The tenancy admin role type
		/// </summary>
		public const string TenancyAdministrator = "TenancyAdministrator";

		/// <summary>
		/// The template uploader role type
		/// </summary>
		public const string TemplateUploader = "TemplateUploader";

	}
}
