namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// This interface allows controls to check whether a listbox item is currently checked
	/// as a generic operation which is limited to classes implementing this interface.
	/// </summary>
	public interface ICheckableListItem
	{
		/// <summary>
		/// Nullable, so an item can report the indeterminate state as well as checked and
		/// unchecked.
		/// </summary>
		bool? IsChecked { get; set; }
	}
}
