/*
 * Enumerations for package creation progress message kinds and job lifecycle states.
 */
namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects
{
	public enum PackageCreationProgressType
	{
		Diagnostic,
		PackageCreationSuccessful,
		PackageCreationFailed,
		PackageCreationWarning
	}

	public enum PackageCreationState
	{
		/// <summary>
		/// None is the zero default value.
		/// </summary>
		None,
		Started,
		InProgress,
		Completed,
		Cancelled,
		Failed
	}
}
