namespace EvmeDex.TemplateHubServiceContracts.Security
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// This is an empty user so that actions can be performed without logging in.
	/// </summary>
	public class UnAuthenticatedHubUser : IHubUser
	{
		/// <summary>
		/// Gets a value indicating whether this instance is root admin.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is root admin; otherwise, <c>false</c>.
		/// </value>
		public bool IsRootAdmin => true;

		/// <summary>
		/// Gets a value indicating whether this instance is tenant admin.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is tenant admin; otherwise, <c>false</c>.
		/// </value>
		public bool IsTenancyAdmin => true;

		/// <summary>
		/// Gets the type of the authentication flow.
		/// </summary>
		/// <value>
		/// The type of the authentication flow.
		/// </value>
		public AuthFlowType AuthFlowType { get; }

		/// <summary>
		/// Gets the name of the user performing the action.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name { get; } = "Unauthenticated";

		/// <summary>
		/// Gets the email address of the user performing the action.
		/// </summary>
		/// <value>
		/// The email address.
		/// </value>
		public string Email { get; } = string.Empty;

		/// <summary>
		/// Gets the identifier of the user performing the action.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		public Guid Id { get; } = Guid.Empty;

		/// <summary>
		/// Gets the tenancy identifier.
		/// </summary>
		/// <value>
		/// The tenancy identifier.
		/// </value>
		public Guid TenancyId { get; } = Guid.Empty;

		/// <summary>
		/// Gets the tenancy group identifier.
		/// </summary>
		/// <value>
		/// The tenancy group identifier.
		/// </value>
		public Guid TenancyGroupId { get; } = Guid.Empty;

		/// <summary>
		/// Gets the connection identifier.
		/// </summary>
		/// <value>
		/// The connection identifier.
		/// </value>
		public Guid ConnectionId { get; } = Guid.Empty;

		/// <summary>
		/// Gets the identifier of the client that is interacting with the STH service.
		/// </summary>
		/// <value>
		/// The identifier of the client.
		/// </value>
		public string ClientId { get; } = string.Empty;

		/// <summary>
		/// Gets the users's access token.
		/// </summary>
		/// <value>
		/// The users's access token.
		/// </value>
		public string AccessToken { get; } = string.Empty;

		/// <summary>
		/// Gets the language locale.
		/// </summary>
		/// <value>
		/// The language locale.
		/// </value>
		public string LanguageLocale { get; } = "en-GB";

		/// <summary>
		/// Gets the list of scopes the user has been granted.
		/// </summary>
		/// <value>
		/// The list of scopes the user has been granted.
		/// </value>
		public ICollection<string> Scopes { get; } = new List<string>();

		/// <summary>
		/// Gets the list of roles the user has been given to the STH service.
		/// </summary>
		/// <value>
		/// The list of roles.
		/// </value>
		public ICollection<string> Roles { get; } = new List<string>();

		/// <summary>
		/// Gets or sets a value indicating whether this instance is an admin.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is an admin; otherwise, <c>false</c>.
		/// </value>
		public bool IsAdmin { get; set; } = true;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is uploader.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is uploader; otherwise, <c>false</c>.
		/// </value>
		public bool IsUploader { get; set; } = true;
	}
}
