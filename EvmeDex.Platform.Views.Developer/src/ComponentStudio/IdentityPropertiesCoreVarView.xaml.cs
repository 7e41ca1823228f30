/*
 * WPF user control code-behind; its constructor just builds the element tree declared in XAML.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public partial class IdentityPropertiesCoreVarView : UserControl
	{
		public IdentityPropertiesCoreVarView()
		{
			InitializeComponent();
		}
	}
}
