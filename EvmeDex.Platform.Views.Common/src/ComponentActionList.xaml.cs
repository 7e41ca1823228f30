using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Common
{
	/// <summary>
	/// Shows the pending actions of a component name selector (its ComponentActions): each action's text and the
	/// button that runs it.
	/// </summary>
	public partial class ComponentActionList : ItemsControl
	{
		public ComponentActionList()
		{
			InitializeComponent();
		}
	}
}
