using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The advanced display properties of a multi-select variable: style and none of the above.
	/// </summary>
	public partial class MultiSelectAdvancedDisplayProperties : UserControl
	{
		public MultiSelectAdvancedDisplayProperties()
		{
			InitializeComponent();
		}
	}
}
