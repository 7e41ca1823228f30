namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Marks a filterable, sortable list of checkable items (MultiSelectableList).
	/// </summary>
	public interface IMultiSelectableList
	{
	}
}
