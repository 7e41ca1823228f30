namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Result of calling NumberVarDef.IsValidAnswer() to check (at run time) whether an answer meets a variable's validation requirements.
	/// </summary>
	public enum NumberValidationResult
	{
		/// <summary>
		/// The answer is valid.
		/// </summary>
		Valid,
		/// <summary>
		/// The answer is not a valid number.
		/// </summary>
		ErrorNotANumber,
		/// <summary>
		/// The answer is above the Number variable's configured maximum.
		/// </summary>
		ErrorTooBig,
		/// <summary>
		/// The answer is below the Number variable's configured minimum.
		/// </summary>
		ErrorTooSmall,
		/// <summary>
		/// The answer was outside the Number variable's configured range.
		/// </summary>
		ErrorOutOfRange
	}
}
