using System.ComponentModel;
using System.Windows.Data;
using Prism.Mvvm;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// View model of <see cref="DraggableScriptItemListViewControl"/>: the provider's script items,
	/// sorted by category (<see cref="IScriptItem.PrimarySort"/>) and then by name.
	/// </summary>
	public class DraggableScriptItemListViewControlViewModel : BindableBase
	{
		public DraggableScriptItemListViewControlViewModel(IScriptItemProvider provider)
		{
			Provider = provider;
			var source = new CollectionViewSource { Source = provider?.ScriptItemCollection };
			source.SortDescriptions.Add(new SortDescription(nameof(IScriptItem.PrimarySort), ListSortDirection.Ascending));
			source.SortDescriptions.Add(new SortDescription(nameof(IScriptItem.Name), ListSortDirection.Ascending));
			ScriptItems = source.View;
		}

		public IScriptItemProvider Provider { get; }

		public ICollectionView ScriptItems { get; }
	}
}
