using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The Behavior tab of a computation: its result type, parameters and merge defaults.
	/// </summary>
	public partial class BehaviorPropertiesCOView : UserControl
	{
		public BehaviorPropertiesCOView()
		{
			InitializeComponent();
		}
	}
}
