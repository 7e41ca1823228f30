using System;

namespace EvmeDex.Core.HubClient.Exceptions
{
    /// <summary>
    ///     Exception that indicates that the user used incorrect credentials while trying to authenticate
    /// </summary>
    public class NotAuthorizedException : FailedRequestException
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="NotAuthorizedException" /> class.
        /// </summary>
        /// <param name="tokenUri">The token URI.</param>
        public NotAuthorizedException(Uri tokenUri) : base($"Not authorization to call {tokenUri}")
        {
            // Derives from FailedRequestException, so handlers for that type also catch
            // authorization failures. This overload builds its message from the URI.
            RequestUri = tokenUri;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotAuthorizedException"/> class.
        /// </summary>
        /// <param name="tokenUri">The request URI.</param>
        /// <param name="message">The message.</param>
        public NotAuthorizedException(Uri tokenUri, string message) : base(message)
        {
            // Used for both token errors and 401/403 replies from the hub. The message tells these
            // cases apart, and RequestUri records the URI that was called.
            RequestUri = tokenUri;
        }

        /// <summary>
        ///     Gets the request URI.
        /// </summary>
        /// <value>
        ///     The request URI.
        /// </value>
        public Uri RequestUri { get; }
    }
}
