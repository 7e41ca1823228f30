using System.Windows.Controls;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// The script editor's reference list: script items that can be dragged into the editor.
	/// Its DataContext is a <see cref="DraggableScriptItemListViewControlViewModel"/>.
	/// </summary>
	public partial class DraggableScriptItemListViewControl : UserControl
	{
		public DraggableScriptItemListViewControl()
		{
			InitializeComponent();
		}
	}
}
