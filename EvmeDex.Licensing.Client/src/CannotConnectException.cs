using System;

namespace EvmeDex.Licensing.Client
{
    /// <summary>
    /// Exception thrown when a network error prevents the client from connecting to the server.
    /// </summary>
    [Serializable]
    class CannotConnectException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CannotConnectException" /> class.
        /// </summary>
        internal CannotConnectException() : base("Cannot connect to the licensing server.")
        {}
    }
}
