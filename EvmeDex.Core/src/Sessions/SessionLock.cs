namespace EvmeDex.Core.Sessions;

/// <summary>
/// Both locking modes leave the lock held until the ModelModificationHandle is disposed; forgetting
/// that blocks later lockers.
/// </summary>
public enum SessionLock
{
	/// <summary>
	/// Get the session model without acquiring a lock
	/// </summary>
	NoLock,

	/// <summary>
	/// Wait for the session lock to be acquired before returning
	/// The lock must be released by calling Dispose() on  ModelModificationHandle
	/// </summary>
	LockWithWait,

	/// <summary>
	/// Return a null immediately if the session lock is already held
	/// The lock must be released by calling Dispose() on  ModelModificationHandle
	/// </summary>
	LockWithNoWait
}
