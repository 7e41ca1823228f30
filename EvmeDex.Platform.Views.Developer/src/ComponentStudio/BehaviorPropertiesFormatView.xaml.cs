using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The Behavior tab of a format: its format text.
	/// </summary>
	public partial class BehaviorPropertiesFormatView : UserControl
	{
		public BehaviorPropertiesFormatView()
		{
			InitializeComponent();
		}
	}
}
