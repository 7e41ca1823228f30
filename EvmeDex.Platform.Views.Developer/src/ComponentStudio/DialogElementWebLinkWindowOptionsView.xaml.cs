using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The Window Options tab of a web link: the features of the window it opens.
	/// </summary>
	public partial class DialogElementWebLinkWindowOptionsView : UserControl
	{
		public DialogElementWebLinkWindowOptionsView()
		{
			InitializeComponent();
		}
	}
}
