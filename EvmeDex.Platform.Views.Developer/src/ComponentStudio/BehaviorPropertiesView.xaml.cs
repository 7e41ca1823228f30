using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The Behavior tab of a variable.
	/// </summary>
	public partial class BehaviorPropertiesView : UserControl
	{
		public BehaviorPropertiesView()
		{
			InitializeComponent();
		}
	}
}
