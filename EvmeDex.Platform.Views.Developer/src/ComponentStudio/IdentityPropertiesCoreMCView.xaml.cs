/*
 * Code-behind whose constructor only loads the control's XAML-defined content.
 */
namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	using System.Windows.Controls;

	public partial class IdentityPropertiesCoreMCView : UserControl
	{
		public IdentityPropertiesCoreMCView()
		{
			this.InitializeComponent();
		}
	}
}
