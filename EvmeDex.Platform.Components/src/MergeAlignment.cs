namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// When using a fixed length merge with text, this specifies whether the text should be left- or right-aligned in the fixed-length target.
	/// </summary>
	public enum MergeAlignment
	{
		Left = 0,
		Right = 1
	}
}
