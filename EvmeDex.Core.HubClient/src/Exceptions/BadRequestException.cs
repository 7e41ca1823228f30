using System;

namespace EvmeDex.Core.HubClient.Exceptions
{
    /// <summary>
    /// Exception that indicates that a request to the Hub returned a 400 status
    /// </summary>
    public class BadRequestException : FailedRequestException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BadRequestException"/> class.
        /// </summary>
        /// <param name="tokenUri">The request URI.</param>
        public BadRequestException(Uri tokenUri) : base($"The call to {tokenUri} returned a Bad Request status")
        {
            // RequestUri is kept so callers can tell which call was rejected. The message is built
            // from the same URI.
            RequestUri = tokenUri;
        }
        /// <summary>
        /// Gets the request URI.
        /// </summary>
        /// <value>
        /// The request URI.
        /// </value>
        public Uri RequestUri { get; }
    }
}
