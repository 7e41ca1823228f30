namespace EvmeDex.TemplateHubServiceContracts.Security
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Responsible for defining the type of user that can access the STH API.
	/// </summary>
	public interface IHubUser
	{
		/// <summary>
		/// Gets the name of the user performing the action.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		string Name { get; }

		/// <summary>
		/// Gets the email address of the user performing the action.
		/// </summary>
		/// <value>
		/// The email address.
		/// </value>
		string Email { get; }

		/// <summary>
		/// Gets the identifier of the user performing the action.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		Guid Id { get; }

		/// <summary>
		/// Gets the tenancy identifier.
		/// </summary>
		/// <value>
		/// The tenancy identifier.
		/// </value>
		Guid TenancyId { get; }

		/// <summary>
		/// Gets the tenancy group identifier.
		/// </summary>
		/// <value>
		/// The tenancy group identifier.
		/// </value>
		Guid TenancyGroupId { get; }

		/// <summary>
		/// Gets the connection identifier.
		/// </summary>
		/// <value>
		/// The connection identifier.
		/// </value>
		Guid ConnectionId { get; }

		/// <summary>
		/// Gets the identifier of the client that is interacting with the STH service.
		/// </summary>
		/// <value>
		/// The identifier of the client.
		/// </value>
		string ClientId { get; }

		/// <summary>
		/// Gets the users's access token.
		/// </summary>
		/// <value>
		/// The users's access token.
		/// </value>
		string AccessToken { get; }

		/// <summary>
		/// Gets the language locale.
		/// </summary>
		/// <value>
		/// The language locale.
		/// </value>
		string LanguageLocale { get; }

		/// <summary>
		/// Gets the list of scopes the user has been granted.
		/// </summary>
		/// <value>
		/// The list of scopes the user has been granted.
		/// </value>
		ICollection<string> Scopes { get; }

		/// <summary>
		/// Gets the list of roles the user has been given to the STH service.
		/// </summary>
		/// <value>
		/// The list of roles.
		/// </value>
		ICollection<string> Roles { get; }

		/// <summary>
		/// Gets a value indicating whether this user is a root or tenant admin.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is an admin; otherwise, <c>false</c>.
		/// </value>
		bool IsAdmin { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is root admin.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is root admin; otherwise, <c>false</c>.
		/// </value>
		bool IsRootAdmin { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is tenancy admin.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is tenancy admin; otherwise, <c>false</c>.
		/// </value>
		bool IsTenancyAdmin { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is uploader.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is uploader; otherwise, <c>false</c>.
		/// </value>
		bool IsUploader { get; }

		/// <summary>
		/// Gets the type of the authentication flow.
		/// </summary>
		/// <value>
		/// The type of the authentication flow.
		/// </value>
		AuthFlowType AuthFlowType { get; }
	}
}
