/*
 * Column header that lets the user rename a column in place. While the header's view model is in
 * rename mode, the rename box takes focus as soon as it appears. On Enter or on losing focus, the
 * typed name is sanitized, and losing focus also ends rename mode.
 */
using System.Windows.Controls;
using System.Windows.Input;

using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
	/// <summary>
	/// Interaction logic for FixedTableDataGridHeader.xaml
	/// </summary>
	public partial class FixedTableDataGridHeader : Grid {

		public FixedTableDataGridHeader() {
			InitializeComponent();
		}

		/// <summary>
		/// Focus is only taken when the view model reports a rename in progress.
		/// </summary>
		private void TextBox_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
			var vm = this.DataContext as FixedTableDataGridHeaderVM;
			if (vm != null) {
				if (vm.InRename) {
					var tb = sender as TextBox;
					if (tb != null) {
						tb.Focus();
					}
				}
			}
		}

		private void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
			var vm = this.DataContext as FixedTableDataGridHeaderVM;
			if (vm != null) {
				TrimAndSanitizeName();
				vm.InRename = false;
			}
		}

		private void TrimAndSanitizeName() {
			RenamingTextBox.Text = CmpUtil.GetSanitizedComponentName(RenamingTextBox.Text, true);
		}

		private void RenamingTextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
			// exit the rename edit modality when the user presses Enter
			if (e.Key == Key.Return) {
				e.Handled = true;
				TrimAndSanitizeName();
				// The sanitized text is pushed to the binding source before focus is moved away.
				var be = RenamingTextBox.GetBindingExpression(TextBox.TextProperty);
				if (be != null) {
					be.UpdateSource();
				}
				RenamingTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
			}
		}

	}
}
