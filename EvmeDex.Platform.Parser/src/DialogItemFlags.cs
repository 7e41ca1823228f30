namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// Bits of a dialog item's placement that tell where its variable stands relative to its prompt.
	/// </summary>
	[System.Flags]
	public enum DialogItemFlags
	{
		VariableAbove = 0x1,
		VariableBelow = 0x2
	}

	/// <summary>
	/// Results of reading a text file's content (ITextFormProc.StripFile returns the count of characters read).
	/// </summary>
	public static class FilePosFlags
	{
		/// <summary>No characters were left to read.</summary>
		public const int EOF = 0;
	}
}
