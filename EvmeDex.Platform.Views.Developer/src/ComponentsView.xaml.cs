using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Controls.Extensions;
using System.Reflection;
using EvmeDex.Platform.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	public partial class ComponentsView
	{
		public ComponentsView()
		{
			InitializeComponent();
		}

		private void SearchButton_Click(object sender, RoutedEventArgs e)
		{
			SearchTextBox.Focus();
		}

		private void CancelSearchButton_Click(object sender, RoutedEventArgs e)
		{
			// Moves focus off the search box, away from the text being cleared.
			SortButton.Focus();
		}

		#region ContextMenu management

		/// <summary>
		/// Refreshes whether paste can run before the menu is drawn, so the paste entry shows the
		/// current state.
		/// </summary>
		private void ComponentsList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			((ComponentsViewModel) DataContext)?.PasteComponentsCommand.RaiseCanExecuteChanged();
		}

		#endregion

		private void ComponentsList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Always focus the list box when an item is clicked on. Note that the ListBox is also setup to focus
			// on any PreviewMouseDown event.
			if (sender is ListBox && !((ListBox)sender).IsFocused)
			{
				((ListBox) sender).Focus();
			}

			// We only do things differently for multi-select (AllowMultipleSelection = true)
			if (!(DataContext is ComponentsViewModel viewmodel && viewmodel.AllowMultipleSelection))
			{
				return;
			}

			switch (e.ChangedButton)
			{
				case MouseButton.Left:
				{
					// Ctrl-Click is handled, so ignore it
					if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						return;
					}

					// Handle the behavior of Left Button + Shift in a way that we can check all items within the range.
					// Shift by itself is really handled in ComponentsList_SelectionChanged().
					if (Keyboard.Modifiers == ModifierKeys.Shift && e.OriginalSource is DependencyObject dobject &&
						dobject.GetVisualParent<ListBoxItem>() is ListBoxItem lbi)
					{
						var start = ComponentsList.Items.IndexOf(lbi.Content);
						// A click outside the listed items gives no range to check.
						if (start < 0)
						{
							return; // safety check
						}
						var end = GetAnchorItemIndex();
						if (end < 0)
						{
							return; // safety check
						}

						// collect boundaries
						int rangeStart = System.Math.Min(end, start);
						int rangeEnd = System.Math.Max(start, end);

						// Checks every item between the anchor and the clicked item, inclusive,
						// whichever way the click went; for example, an anchor at 7 and a click at
						// 3 checks items 3 through 7.
						for (int index = rangeStart; index <= rangeEnd; ++index)
						{
							if (ComponentsList.Items[index] is IComponentDescriptorEx cd)
							{
								cd.IsChecked = true;
								ComponentsList.SelectedItems.Add(cd);
							}
						}

						// Marking the event handled keeps the list box from replacing the range
						// with its own Shift selection.
						e.Handled = true;
					}

					break;
				}
				case MouseButton.Right:
				{
					if (e.OriginalSource is DependencyObject dobject &&
						dobject?.GetVisualParent<ListBoxItem>() is ListBoxItem lbi &&
						lbi?.Content is IComponentDescriptorEx cli && cli.IsChecked == true)
					{
						// If the item clicked on was checked AND the RMB was pressed then cancel
						// that operation to keep the selection intact so right-clicking doesn't
						// unselect anything (when doing multi-selections).
						e.Handled = true;
					}

					break;
				}
			}
		}

		/// <summary>
		/// The list box keeps its Shift-selection anchor in a non-public property, so it is read by
		/// reflection; -1 means no anchor is set or the property could not be found.
		/// </summary>
		private int GetAnchorItemIndex()
		{
			System.Reflection.PropertyInfo pi = typeof(ListBox).GetProperty("AnchorItem", BindingFlags.Instance | BindingFlags.NonPublic);
			object anchorItem = pi?.GetValue(ComponentsList);
			if (anchorItem != null)
			{
				System.Reflection.PropertyInfo indexProp = anchorItem.GetType().GetProperty("Index", BindingFlags.Instance | BindingFlags.NonPublic);
				if (indexProp != null)
				{
					return (int)indexProp.GetValue(anchorItem);
				}
			}
			return -1;
		}

		private void ComponentsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!(DataContext is ComponentsViewModel viewmodel))
			{
				return;
			}

			// The selection changes are bracketed by these two calls so the view model sees the
			// whole batch at once.
			viewmodel.OnSelectedItemsUpdating();

			foreach (var item in e.AddedItems)
			{
				// The control tries to make changes like this also once the item is added
				// but at that point it's too late to take advantage of those changes. So we
				// do these now.
				((IComponentDescriptorEx)item).IsChecked = true;
			}

			foreach (IComponentDescriptorEx item in e.RemovedItems)
			{
				// When multi-selection is enabled we want to keep the checkboxes in
				// sync with the highlighted items unless the item was removed due
				// to the filtering of items for display.
				if (!viewmodel.AllowMultipleSelection || viewmodel.ItemListView.Contains(item))
				{
					item.IsChecked = false;
				}
			}

			viewmodel.OnSelectedItemsUpdated();
		}

		private void SortButton_Closed(object sender, RoutedEventArgs e)
		{
			// Returns focus to the sort button once its drop-down closes.
			SortButton.Focus();
		}

		private void RadioButton_Click(object sender, RoutedEventArgs e)
		{
			// Picking a sort option closes the drop-down.
			SortButton.IsOpen = false;
		}

		private void SelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (DataContext is ComponentsViewModel viewmodel)
			{
				viewmodel.OnSelectedItemsUpdating();
				ComponentsList.SelectAll();
				viewmodel.OnSelectedItemsUpdated();
			}
		}

		/// <summary>
		/// Wired to the uncheck-all button, so it takes the plain routed-event signature.
		/// </summary>
		private void UnselectedAllExecuted(object sender, RoutedEventArgs e)
		{
			if (DataContext is ComponentsViewModel viewmodel)
			{
				viewmodel.OnSelectedItemsUpdating();
				ComponentsList.UnselectAll();
				viewmodel.OnSelectedItemsUpdated();
			}
		}
	}
}
