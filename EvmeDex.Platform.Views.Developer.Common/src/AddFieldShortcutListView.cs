/*
 * A list box that turns a double-click on an item, or the Return key, into a call of
 * SelectionCommand with that item. When nothing is selected yet, it selects a newly focused item
 * so that Return has something to send. Both triggers go through ExecuteSelectionCommand, which
 * checks CanExecute before running the command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvmeDex.Platform.Controls.Extensions;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class AddFieldShortcutListView : ListBox
	{
		public static readonly DependencyProperty SelectionCommandProperty =
			DependencyProperty.RegisterAttached("SelectionCommand", typeof(ICommand), typeof(AddFieldShortcutListView));

		public static void SetSelectionCommandProperty(DependencyObject element, ICommand value)
		{
			element.SetValue(SelectionCommandProperty, value);
		}

		public static ICommand GetSelectionCommandProperty(DependencyObject element)
		{
			return (ICommand)element.GetValue(SelectionCommandProperty);
		}

		public ICommand SelectionCommand
		{
			get => (ICommand)GetValue(SelectionCommandProperty);
			set => SetValue(SelectionCommandProperty, value);
		}

		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			// A double-click that lands outside any item gives no ListBoxItem, and then no command
			// runs.
			var item = ((DependencyObject)e.OriginalSource).GetVisualParent<ListBoxItem>();
			if (item == null) { return; }
			ExecuteSelectionCommand(item.Content);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Return is marked handled and kept from the base ListBox. Every other key goes to
				// the base, so normal list navigation still works.
				e.Handled = true;
				ExecuteSelectionCommand(SelectedItem);
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			if (SelectedItem == null)
			{
				// If no item was selected and the new focus
				// is a list item, select it automatically.
				if (e.NewFocus is ListBoxItem item)
				{
					item.IsSelected = true;
				}
			}

			base.OnGotKeyboardFocus(e);
		}

		public void ExecuteSelectionCommand(object content)
		{
			var command = SelectionCommand;
			if (command != null && command.CanExecute(content))
			{
				command.Execute(content);
			}
		}
	}
}
