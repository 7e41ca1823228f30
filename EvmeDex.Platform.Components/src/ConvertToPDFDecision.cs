namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Indicates whether this answer file should be cnoverted into PDF when assembled or left as the original file type.
	/// </summary>
	public enum ConvertToPDFDecision : int
	{
		/// <summary>
		/// Condition means the choice is decided when the file is assembled.
		/// </summary>
		DoNotConvert = 0,
		Convert = 1,
		Condition = 2
	}
}
