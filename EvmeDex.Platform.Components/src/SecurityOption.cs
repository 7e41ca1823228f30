namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// This enumeration is used to represent security settings within a EvmeDex component file.
	/// </summary>
	[System.Flags]
	public enum SecurityOption
	{
		/// <summary>
		/// This bit indicates that the file is locked for editing.  In the EvmeDex
		/// development environment, the file cannot be changed.  If LOCK_ASM_FORM
		/// is also set, the file cannot be opened in the development environment.
		/// </summary>
		LOCK_FILE			= 0x0001,

		/// <summary>
		/// This bit indicates that the file has an expiration date.
		/// </summary>
		EXPIRE_FILE			= 0x0002,

		/// <summary>
		/// This bit indicates that assembly and forms usage of the file are allowed.
		/// </summary>
		LOCK_ASM_FORM		= 0x0004
	}
}
