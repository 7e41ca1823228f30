using EvmeDex.IdentityServiceContracts.Enums;

namespace EvmeDex.IdentityServiceContracts.DataStructures
{
    /// <summary>
    /// A result object containing information about the success or failure of some operation.
    /// </summary>
    /// <remarks>
    /// Constructing a ServiceStatus object with no arguments will yield
    /// a successful status.
    /// </remarks>
    public sealed class ServiceStatus
    {
        /// <summary>
        /// Constructs a <see cref="ServiceStatus"/> object with the given <paramref name="status"/> value and <paramref name="reason"/>.
        /// </summary>
        /// <param name="status">The <see cref="Status"/> of the operation.</param>
        /// <param name="reason">A string giving the reason the given <paramref name="status"/> exists.</param>
        public ServiceStatus(Status status, string reason)
        {
            // Status and Reason are get-only, so they can be set only in this constructor. Every
            // ServiceStatus keeps the values it was built with for its whole lifetime.
            Status = status;
            // The reason is stored exactly as passed, so a null given here stays null. Only the
            // shorter constructors substitute an empty string, and readers of Reason that need a
            // non-null value depend on that.
            Reason = reason;
        }

        /// <summary>
        /// Constructs a <see cref="ServiceStatus"/> object with the given <paramref name="status"/> value and no reason string.
        /// </summary>
        /// <param name="status">The <see cref="Status"/> of the operation.</param>
        public ServiceStatus(Status status) : this(status, string.Empty) { }

        /// <summary>
        /// Constructs a <see cref="ServiceStatus"/> object with no reason string and a <see cref="EvmeDex.IdentityServiceContracts.Enums.Status.Success"/> value for <see cref="Status"/>.
        /// </summary>
        public ServiceStatus() : this(Enums.Status.Success, string.Empty) { }

        /// <summary>
        /// A value indicating the status of the operation. <see cref="Status.Success"/> indicates success,
        /// any other value indicates an error of some kind.
        /// </summary>
        public Status Status { get; }

        /// <summary>
        /// A string indicating the reason behind the <see cref="Status"/>. This will likely be an empty string when
        /// <see cref="Status"/> is <see cref="Status.Success"/>
        /// </summary>
        public string Reason { get; }
    }
}
