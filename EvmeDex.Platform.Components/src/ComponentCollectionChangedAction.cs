namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Describes the kind of change made to a component collection.
	/// </summary>
	public enum ComponentCollectionChangedAction
	{
		Add = 0,
		Remove = 1,
		/// <summary>
		/// 2 and 3 are unused; Reset is 4.
		/// </summary>
		Reset = 4,
		Update = 5,
		Property = 6
	}
}
