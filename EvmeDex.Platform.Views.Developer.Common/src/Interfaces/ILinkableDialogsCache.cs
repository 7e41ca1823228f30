using System.Collections.ObjectModel;
using System.Threading.Tasks;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// Keeps an observable list of linkable dialogs, refreshed by UpdateLinkedDialogsAsync, and
	/// answers by name whether a dialog is linkable.
	/// </summary>
	public interface ILinkableDialogsCache
	{
		ObservableCollection<IComponentDescriptor> LinkableDialogs { get; }
		Task UpdateLinkedDialogsAsync();
		bool IsLinkableDialog(string DialogName);
	}
}
