namespace EvmeDex.Platform.Views.Developer
{
	using System.Windows;
	using System.Windows.Controls;

	public partial class CompositeExpressionEditorView : UserControl
	{
		public CompositeExpressionEditorView()
		{
			this.InitializeComponent();
		}

		void Expression_StackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The script editor is created once the panel becomes visible, unless the view is neither loaded nor bound to data.
			if ((this.IsLoaded == false && this.DataContext == null) || (bool)e.NewValue == false) return;

			// The null check makes creation happen once, so later visibility changes keep the same
			// editor instance.
			if (this.ExpressionEditor.Content == null)
			{
				this.ExpressionEditor.Content = new InlineScriptEditor();
				// Forces layout now so the new editor is measured while visible.
				this.ExpressionEditor.UpdateLayout();
			}
		}

		void Operator_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Rebuilding the operator list clears the box's selection while the chosen operator stays
			// as it was: the box reads it back, and selects it once the list holds it again.
			var box = (ComboBox)sender;
			if (box.SelectedItem == null)
				box.GetBindingExpression(ComboBox.SelectedValueProperty)?.UpdateTarget();
		}
	}
}
