using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Options {

	/// <summary>
	/// Interaction logic for TestInterviewOptionsView.xaml
	/// </summary>
	public partial class TestInterviewOptionsView : UserControl {
		public TestInterviewOptionsView() {
			InitializeComponent();
		}
	}
}
