using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Options {
	/// <summary>
	/// Interaction logic for WorkspaceOptionsView.xaml
	/// </summary>
	public partial class WorkspaceOptionsView : UserControl {
		public WorkspaceOptionsView() {
			// Loads the compiled XAML layout; named elements are null before this call.
			InitializeComponent();
		}
	}
}
