/*
 * Code-behind for a WPF list of templates that keeps each item's IsChecked flag in step with the
 * ListBox selection, bracketing each selection change with the view model's
 * OnSelectedItemsUpdating and OnSelectedItemsUpdated calls. When multiple selection is allowed,
 * Shift+click range selection is done by hand, using the ListBox's non-public anchor item read by
 * reflection. The sort and filter popups close once an option is checked, and focus returns to
 * their buttons. Each loaded list item gets Enter and double-click bindings to the edit command,
 * which are removed again on unload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using EvmeDex.Platform.Controls.Extensions;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Author.Views.Templates
{
    public partial class TemplateListView : UserControl
    {
        public TemplateListView()
        {
            InitializeComponent();

            if (!Util.UseHptForms)
            {
                HPTTemplatesButton.Visibility = Visibility.Collapsed;
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            SearchTextBox.Focus();
        }

        private void CancelSearchButton_Click(object sender, RoutedEventArgs e)
        {
            SortButton.Focus();
        }

        private void SortButton_Closed(object sender, RoutedEventArgs e)
        {
            SortButton.Focus();
        }

        private void FilterButton_Closed(object sender, RoutedEventArgs e)
        {
            FilterButton.Focus();
        }

        private void FilterOptionChecked(object sender, RoutedEventArgs e)
        {
            FilterButton.IsOpen = false;
        }

        private void SortOptionChecked(object sender, RoutedEventArgs e)
        {
            SortButton.IsOpen = false;
        }

        private void TemplateListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the DataContext is not a TemplateListViewModel, the selection change is left to
            // the ListBox and no IsChecked flag is touched.
            if (!(DataContext is TemplateListViewModel viewModel)) return;

            viewModel.OnSelectedItemsUpdating();

            foreach (object item in e.AddedItems)
            {
                ((CheckableTemplateViewModel)item).IsChecked = true;
            }
            // With multiple selection on, a deselected item that is no longer in ItemListView
            // keeps IsChecked true, so its check is not lost just because it left the visible
            // list.
            foreach (CheckableTemplateViewModel item in e.RemovedItems)
            {
                if (!viewModel.AllowMultipleSelection || viewModel.ItemListView.Contains(item))
                {
                    item.IsChecked = false;
                }
            }

            viewModel.OnSelectedItemsUpdated();
        }

        private void SelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(DataContext is TemplateListViewModel viewModel)) return;

            viewModel.OnSelectedItemsUpdating();

            TemplateListBox.SelectAll();

            viewModel.OnSelectedItemsUpdated();
        }

        private void UnselectedAllExecuted(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is TemplateListViewModel viewModel)) return;

            viewModel.OnSelectedItemsUpdating();

            TemplateListBox.UnselectAll();

            viewModel.OnSelectedItemsUpdated();
        }

        private void TemplateListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(DataContext is TemplateListViewModel viewModel) || !viewModel.AllowMultipleSelection)
            {
                return;
            }

            // Only a plain Shift press matches; Shift combined with Ctrl or Alt falls through to
            // the ListBox's normal click handling.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (!(e.OriginalSource is DependencyObject obj)) return;

                // The click target's enclosing ListBoxItem is looked up, and clicks that land
                // outside any item are ignored.
                var item = obj.GetVisualParent<ListBoxItem>();

                if (item == null)
                {
                    return;
                }

                int currentIndex = TemplateListBox.Items.IndexOf(item.Content);
                if (currentIndex < 0)
                {
                    return;
                }

                int anchorIndex = GetAnchorItemIndex();
                if (anchorIndex < 0)
                {
                    return;
                }

                // Example: anchor at index 5 and a Shift+click on index 2 give the range 2 to 5,
                // so items 2, 3, 4 and 5 are checked and added to SelectedItems, while the
                // existing selection outside that range is kept.
                var minIndex = Math.Min(anchorIndex, currentIndex);
                var maxIndex = Math.Max(currentIndex, anchorIndex);
                for (var i = minIndex; i <= maxIndex; i++)
                {
                    if (TemplateListBox.Items[i] is CheckableTemplateViewModel itemViewModel)
                    {
                        itemViewModel.IsChecked = true;
                        TemplateListBox.SelectedItems.Add(itemViewModel);
                    }
                }

                // Marking the event handled stops the ListBox from also processing this click,
                // which would otherwise apply its own selection on top of the range just added.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reads the ListBox's non-public AnchorItem property and that object's non-public Index
        /// property by reflection, and returns -1 if there is no anchor or either property cannot
        /// be found.
        /// </summary>
        private int GetAnchorItemIndex()
        {
            var anchorItemValue = typeof(ListBox).GetProperty(
                "AnchorItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?
                .GetValue(TemplateListBox);

            if (anchorItemValue is object anchorItem)
            {
                var itemIndexProperty = anchorItem.GetType().GetProperty(
                    "Index", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                if (itemIndexProperty != null)
                {
                    return (int)itemIndexProperty.GetValue(anchorItem);
                }
            }

            return -1;
        }

        private void OnListBoxItemLoaded(object sender, RoutedEventArgs args)
        {
            if (!(DataContext is TemplateListViewModel viewModel)) return;

            var item = (ListBoxItem)sender;
            // Existing bindings are cleared first, so an item that is loaded more than once does
            // not end up with duplicate Enter or double-click bindings.
            item.InputBindings.Clear();

            var inputBinding = new InputBinding(
                viewModel.EditTemplateCommand, new KeyGesture(Key.Return));
            // The empty Binding takes the item's own data as the command parameter, so
            // EditTemplateCommand receives the template under the item.
            BindingOperations.SetBinding(inputBinding, InputBinding.CommandParameterProperty, new Binding());
            item.InputBindings.Add(inputBinding);

            var doubleInputBinding = new InputBinding(
                viewModel.EditTemplateCommand, new MouseGesture(MouseAction.LeftDoubleClick));
            BindingOperations.SetBinding(doubleInputBinding, InputBinding.CommandParameterProperty, new Binding());
            item.InputBindings.Add(doubleInputBinding);
        }

        private void OnListBoxItemUnloaded(object sender, RoutedEventArgs args)
        {
            var item = (ListBoxItem)sender;
            // Bindings are cleared before the collection is emptied, so the removed InputBindings
            // no longer stay bound to the item's data.
            foreach (InputBinding inputBinding in item.InputBindings)
            {
                BindingOperations.ClearAllBindings(inputBinding);
            }
            item.InputBindings.Clear();
        }
    }
}
