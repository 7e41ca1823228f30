using System;

namespace EvmeDex.Core.HubClient.Exceptions
{
    /// <summary>
    /// A call to the hub or its identity server did not succeed.
    /// </summary>
    public class FailedRequestException : Exception
    {
        public FailedRequestException(string message) : base(message)
        {
        }

        public FailedRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
