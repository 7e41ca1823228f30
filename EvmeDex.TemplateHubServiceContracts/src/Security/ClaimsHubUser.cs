namespace EvmeDex.TemplateHubServiceContracts.Security
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Security.Claims;
	using EvmeDex.TemplateHubServiceContracts.DataStructures;

	/// <summary>
	/// Represents the user of the template hub.
	/// </summary>
	/// <seealso cref="IHubUser" />
	public class ClaimsHubUser : IHubUser
	{
		public ClaimsHubUser(ClaimsPrincipal principal)
		{
			// The claims are copied to a list once. SingleOrDefault throws if a claim type it
			// looks for appears more than once, so a token with repeated id, name, email or tenant
			// claims fails here.
			var claims = principal.Claims.ToList();
			// Either the short sub type or the long nameidentifier type is accepted, and having
			// both throws. A missing id becomes Guid.Empty. A value that is not a GUID makes new
			// Guid throw FormatException.
			Id = new Guid(claims.SingleOrDefault(x => x.Type == "sub" || x.Type.Equals("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", StringComparison.InvariantCultureIgnoreCase))?.Value ?? Guid.Empty.ToString());
			Name = claims.SingleOrDefault(x => x.Type == "name")?.Value ?? string.Empty;
			Email = principal.Claims.SingleOrDefault(x => x.Type == "email")?.Value ?? string.Empty;
			// Falls back to client_thIdDb when thIdDb is absent, so a client token can still
			// supply this id. Both missing gives Guid.Empty.
			ConnectionId = new Guid(claims.SingleOrDefault(x => x.Type == "thIdDb")?.Value ?? claims.SingleOrDefault(x => x.Type == "client_thIdDb")?.Value ?? Guid.Empty.ToString());
			TenancyId = new Guid(claims.SingleOrDefault(x => x.Type == "tenantid")?.Value ?? Guid.Empty.ToString());
			TenancyGroupId = new Guid(principal.Claims.SingleOrDefault(x => x.Type == "tenantGroup")?.Value ?? Guid.Empty.ToString());
			ClientId = claims.SingleOrDefault(x => x.Type == "client_id")?.Value ?? string.Empty;
			AccessToken = claims.SingleOrDefault(x => x.Type == "token" || x.Type == "access_token")?.Value ?? string.Empty;
			// Always en-GB, because no claim is read for the locale.
			LanguageLocale = "en-GB";
			// Scope and role claims may repeat, so these arrays hold every match and may be empty.
			// The role checks below compare exact strings.
			Scopes = claims.Where(x => x.Type == "scope").Select(x => x.Value).ToArray();
			Roles = claims.Where(x => x.Type == "role").Select(x => x.Value).ToArray();

			// A token with no subject id is taken as ClientCredentials. Any subject id makes it
			// Hybrid.
			AuthFlowType = Id == Guid.Empty ? AuthFlowType.ClientCredentials : AuthFlowType.Hybrid;
		}

		/// <summary>
		/// Gets the name of the user performing the action.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name { get; }

		/// <summary>
		/// Gets the email address of the user performing the action.
		/// </summary>
		/// <value>
		/// The email address.
		/// </value>
		public string Email { get; }

		/// <summary>
		/// Gets the identifier of the user performing the action.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		public Guid Id { get; }

		/// <summary>
		/// Gets the tenancy identifier.
		/// </summary>
		/// <value>
		/// The tenancy identifier.
		/// </value>
		public Guid TenancyId { get; }

		/// <summary>
		/// Gets the tenancy group identifier.
		/// </summary>
		/// <value>
		/// The tenancy group identifier.
		/// </value>
		public Guid TenancyGroupId { get; }

		/// <summary>
		/// Gets the connection identifier.
		/// </summary>
		/// <value>
		/// The connection identifier.
		/// </value>
		public Guid ConnectionId { get; }

		/// <summary>
		/// Gets the identifier of the client that is interacting with the STH service.
		/// </summary>
		/// <value>
		/// The identifier of the client.
		/// </value>
		public string ClientId { get; }

		/// <summary>
		/// Gets the users's access token.
		/// </summary>
		/// <value>
		/// The users's access token.
		/// </value>
		public string AccessToken { get; }

		/// <summary>
		/// Gets the language locale.
		/// </summary>
		/// <value>
		/// The language locale.
		/// </value>
		public string LanguageLocale { get; }

		/// <summary>
		/// Gets the list of scopes the user has been granted.
		/// </summary>
		/// <value>
		/// The list of scopes the user has been granted.
		/// </value>
		public ICollection<string> Scopes { get; }

		/// <summary>
		/// Gets the users roles.
		/// </summary>
		/// <value>
		/// The users roles.
		/// </value>
		public ICollection<string> Roles { get; }

		/// <summary>
		/// Gets a value indicating whether this user is the a root or tenant admin. If false, indicates this
		/// is is a regular HubUser. If true, indicates the user has the ability to manage templates.
		/// </summary>
		/// <value>
		///   <c>true</c> if this user is the a root or tenant admin; otherwise, <c>false</c>.
		/// </value>
		public bool IsAdmin => IsRootAdmin || IsTenancyAdmin;

		/// <summary>
		/// Gets a value indicating whether this instance is root admin.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is root admin; otherwise, <c>false</c>.
		/// </value>
		public bool IsRootAdmin => Roles.Contains(HubUser.RootAdministrator);

		/// <summary>
		/// Gets a value indicating whether this instance is tenancy admin.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is tenancy admin; otherwise, <c>false</c>.
		/// </value>
		public bool IsTenancyAdmin => Roles.Contains(HubUser.TenancyAdministrator);

		/// <summary>
		/// Gets a value indicating whether this instance is uploader.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is uploader; otherwise, <c>false</c>.
		/// </value>
		public bool IsUploader => Roles.Contains(HubUser.TemplateUploader);


		/// <summary>
		/// Gets the authentication flow type.
		/// </summary>
		/// <value>
		/// The type of the authentication flow.
		/// </value>
		public AuthFlowType AuthFlowType { get; }
	}
}
