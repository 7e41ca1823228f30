namespace EvmeDex.Platform.Utility
{
	/// <summary>
	/// One level of the repeat-data stack (HDContext.RepeatStack): the repeated dialog and the index of its current entry.
	/// </summary>
	public class RepeatContext
	{
		public string Name { get; set; }

		public int Index { get; set; }
	}
}
