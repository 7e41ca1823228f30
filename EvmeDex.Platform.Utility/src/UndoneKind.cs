namespace EvmeDex.Platform.Utility
{
	/// <summary>
	/// What an undone change was (UndoneEventArgs.Kind).
	/// </summary>
	public enum UndoneKind
	{
		Property,
		Collection,
		Other
	}
}
