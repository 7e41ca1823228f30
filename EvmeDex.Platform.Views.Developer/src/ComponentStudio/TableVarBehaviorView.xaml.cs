using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The Behavior tab of a table variable.
	/// </summary>
	public partial class TableVarBehaviorView : UserControl
	{
		public TableVarBehaviorView()
		{
			InitializeComponent();
		}
	}
}
