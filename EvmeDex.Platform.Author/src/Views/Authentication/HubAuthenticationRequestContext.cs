using EvmeDex.Platform.Views.Common;
using System;

namespace EvmeDex.Platform.Author.Views.Authentication
{
    /// <summary>
    /// Carries the dialog's inputs, the two uris, and its output, the token, which is filled in
    /// when authentication completes.
    /// </summary>
    public sealed class HubAuthenticationRequestContext : RequestContextBase
    {
        #region Public members

        /// <summary>
        /// Title is fixed for the lifetime of the context and can only be set here.
        /// </summary>
        public HubAuthenticationRequestContext(string title)
        {
            Title = title;
        }

        /// <summary>
        /// The window title
        /// </summary>
        public override string Title { get; }

        /// <summary>
        /// The Uri where <see cref="HubAuthenticationControl"/> establishes authentication with server.
        /// </summary>
        public Uri AuthorizationUri { get; set; }

        /// <summary>
        /// Uri used by server during login process to inform <see cref="HubAuthenticationControl"/> it can open authentication window to confirm authentication request.
        /// </summary>
        public Uri RedirectUri { get; set; }

        /// <summary>
        /// Authentication token established by server. 
        /// Both <see cref="AuthorizationUri"/> and <see cref="RedirectUri"/> parameters needed to obtain this authentication Token.
        /// </summary>
        public string AuthorizationToken { get; set; }

        #endregion
    }
}
