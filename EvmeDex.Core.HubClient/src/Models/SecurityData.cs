namespace EvmeDex.Core.HubClient.Models
{
    /// <summary>
    /// Contains all of the information needed to authenticate a user's request
    /// </summary>
    public class SecurityData
    {
        /// <summary>
        /// Gets or sets the url for the user service.
        /// </summary>
        /// <value>
        /// The user service URL.
        /// </value>
        public string UserServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the application secret.
        /// </summary>
        /// <value>
        /// The application secret.
        /// </value>
        public string ApplicationSecret { get; set; }

        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        /// <value>
        /// The client id.
        /// </value>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the scope to use when requesting an access token.
        /// </summary>
        /// <value>
        /// The scope for what to request.
        /// </value>
        public string Scope { get; set; }
    }
}
