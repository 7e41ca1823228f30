using System.Windows.Controls;
using System.Windows.Input;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interaction logic for FieldEditorView.xaml: the field editor pane (field type, the field's
	/// properties and the update/delete actions).
	/// </summary>
	public partial class FieldEditorView : UserControl
	{
		public FieldEditorView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gives the keyboard focus back to the editor, on its field type chooser.
		/// </summary>
		public void ResetFocus()
		{
			TopFieldTypeComboBox.Focus();
			Keyboard.Focus(TopFieldTypeComboBox);
		}
	}
}
