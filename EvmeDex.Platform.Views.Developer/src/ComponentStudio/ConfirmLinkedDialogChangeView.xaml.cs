/*
 * A user control whose code-behind only loads its markup-defined content when it is constructed.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for ConfirmLinkedDialogChangeView.xaml
	/// </summary>
	public partial class ConfirmLinkedDialogChangeView : UserControl
	{
		public ConfirmLinkedDialogChangeView()
		{
			// Builds the elements declared in the XAML; without this call the control stays empty.
			InitializeComponent();
		}
	}
}
