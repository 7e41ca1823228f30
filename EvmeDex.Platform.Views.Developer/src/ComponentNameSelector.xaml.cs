using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interaction logic for ComponentNameSelector.xaml: the name box of a component name selector
	/// view model, with its error and the actions it offers.
	/// </summary>
	public partial class ComponentNameSelector : UserControl
	{
		public ComponentNameSelector()
		{
			InitializeComponent();
		}
	}
}
