/*
 * Code-behind for a WPF user control whose constructor only loads the control's XAML-defined
 * content.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public partial class IdentityPropertiesCoreSVView : UserControl
	{
		public IdentityPropertiesCoreSVView()
		{
			InitializeComponent();
		}
	}
}
