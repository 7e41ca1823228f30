namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Groups component properties into categories.
	/// </summary>
	public enum ComponentCategory
	{
		/// <summary>
		/// Values are explicit and must not be renumbered.
		/// </summary>
		Behavior = 0,
		Display = 1,
		General = 2,
		Script = 3,
		WindowOptions = 4,
		Notes = 5
	}
}
