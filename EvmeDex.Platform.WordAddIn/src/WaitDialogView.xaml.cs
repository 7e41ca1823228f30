using System.Windows.Controls;

namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>The wait dialog shown while field appearance is updated: the message of its WaitDialogViewModel; Cancel closes it, which cancels the update.</summary>
	public partial class WaitDialogView : UserControl
	{
		public WaitDialogView()
		{
			InitializeComponent();
		}
	}
}
