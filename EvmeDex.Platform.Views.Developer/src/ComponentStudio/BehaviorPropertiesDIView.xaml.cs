using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The Behavior tab of a dialog.
	/// </summary>
	public partial class BehaviorPropertiesDIView : UserControl
	{
		public BehaviorPropertiesDIView()
		{
			InitializeComponent();
		}
	}
}
