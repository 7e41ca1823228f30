/*
 * Shows a name-sorted, searchable list of dictionary variables that match the view model's
 * component type, and copies the picked entry's name and notes into the view model. A data context
 * change supplies the list, typing in the search box re-runs the filter, and a single selection
 * writes back.
 */
using System.Linq;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;

namespace EvmeDex.Platform.Views.Developer.FieldEditor
{
	public partial class DictionaryVariableSelector
	{
		/// <summary>
		/// Set only when the DataContext becomes a VariableComponentNameSelectorVM; the selection
		/// handler writes into it.
		/// </summary>
		private VariableComponentNameSelectorVM _viewModel;
		private CollectionViewSource _filteredDictionary;

		public DictionaryVariableSelector()
		{
			InitializeComponent();
			DictionarySearch.TextChanged += (_, __) => _filteredDictionary.View.Refresh();
			_filteredDictionary = new();
			_filteredDictionary.SortDescriptions.Add(new("Name", System.ComponentModel.ListSortDirection.Ascending));
			_filteredDictionary.Filter += (_, e) =>
			{
				// Items that are not dictionary entries are hidden.
				if (e.Item is not EvmeDex.Platform.Content.VariableDictionaryEntry descriptor)
				{
					e.Accepted = false;
					return;
				}

				var searchText = DictionarySearch.Text;
				// Searches shorter than two characters, such as "a", show every entry; "ab" keeps
				// names containing "ab" in any case.
				if (searchText == string.Empty || searchText.Length < 2)
				{
					e.Accepted = true;
					return;
				}

				e.Accepted = descriptor.Name.IndexOf(searchText, System.StringComparison.CurrentCultureIgnoreCase) >= 0;
			};
			VariablesList.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding()
			{
				Source = _filteredDictionary,
				Mode = System.Windows.Data.BindingMode.OneWay
			});
		}

		private void VariablesList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Clearing the selection or adding several items at once leaves the view model
			// unchanged.
			if (e.AddedItems.Count == 1)
			{
				var selected = e.AddedItems[0] as EvmeDex.Platform.Content.VariableDictionaryEntry;
				_viewModel.ComponentName = selected.Name;
				_viewModel.ComponentNotes = selected.Notes;
			}
		}

		private void DictionaryVariableSelector_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue is VariableComponentNameSelectorVM viewModel)
			{
				_viewModel = viewModel;
				// ToList takes a snapshot, so later changes to VariableDictionary appear only
				// after the next data context change.
				_filteredDictionary.Source = _viewModel.VariableDictionary.Where(descriptor => descriptor.ComponentType == _viewModel.FilterComponentType).ToList();
			}
		}
	}
}
