using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The Display tab of a variable: field widths and merge text.
	/// </summary>
	public partial class ComponentDisplayPropertiesView : UserControl
	{
		public ComponentDisplayPropertiesView()
		{
			InitializeComponent();
		}
	}
}
