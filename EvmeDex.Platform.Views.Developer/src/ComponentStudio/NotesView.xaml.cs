using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The Notes tab of a component: its annotation.
	/// </summary>
	public partial class NotesView : UserControl
	{
		public NotesView()
		{
			InitializeComponent();
		}
	}
}
