namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Identifies the kind of collection to which a component belongs.
	/// </summary>
	public enum ComponentCollectionMode
	{
		/// <summary>
		/// Values are explicit and must stay stable.
		/// </summary>
		Primary = 0,
		PointedTo = 1,
		Shared = 2
	}
}
