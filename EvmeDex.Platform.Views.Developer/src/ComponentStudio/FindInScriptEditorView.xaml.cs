using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for FindInScriptEditorView.xaml: the find and replace bar of a script or
	/// text editor.
	/// </summary>
	public partial class FindInScriptEditorView : UserControl
	{
		public FindInScriptEditorView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Puts the keyboard focus in the find text, with its text selected.
		/// </summary>
		public void SetFocus()
		{
			FindTextBox.Focus();
			FindTextBox.SelectAll();
		}
	}
}
