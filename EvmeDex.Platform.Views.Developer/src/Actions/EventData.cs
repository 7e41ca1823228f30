/*
 * Argument object that pairs a docking window with its data context for commands.
 */
using ActiproSoftware.Windows.Controls.Docking;

namespace EvmeDex.Platform.Views.Developer.Actions
{
	public sealed class EventData
	{
		public object DataContext { get; set; }
		public DockingWindow Window { get; set; }
	}
}
