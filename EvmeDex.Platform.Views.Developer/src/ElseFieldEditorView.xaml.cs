/*
 * Code-behind for a user control whose constructor just loads its XAML-declared layout.
 */
namespace EvmeDex.Platform.Views.Developer
{
	using System.Windows.Controls;

	public partial class ElseFieldEditorView : UserControl
	{
		public ElseFieldEditorView()
		{
			this.InitializeComponent();
		}
	}
}
