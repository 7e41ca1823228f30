using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer {
    using EvmeDex.Platform;

    public partial class PopOutExpressionEditorView : UserControl {
		public PopOutExpressionEditorView() {
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			this.HandleDialogWindowPlacement("Expression");

			var view = sender as PopOutExpressionEditorView;
			// The content check makes the editor get created only on the first load, so a later
			// Loaded event reuses the existing editor and its state instead of replacing it.
			if (view.ExpEditorContainer.Content == null) {
				var editor = new ExpressionEditor();
				view.ExpEditorContainer.Content = editor;

				((Window)view.Parent).HideMinimizeAndMaximizeButtons();

				// Forces layout of the new editor before the view model pushes values into it.
				view.ExpEditorContainer.UpdateLayout();
			}

			// Views resolved without this view model skip the refresh and the editor hookup,
			// leaving the editor unbound.
			var viewModel = view.DataContext as PopOutExpressionEditorViewModel;
			if (viewModel != null) {
				viewModel.RaiseAllPropertyChanged();

				// This needs to be here to connect this view model with the ExpressionEditor
				// Otherwise data doesn't flow from View Model to View
				var exprEditor = view.ExpEditorContainer.Content as ExpressionEditor;
				if (exprEditor != null) {
					exprEditor.DataContext = viewModel;
				}
			}
		}
	}
}
