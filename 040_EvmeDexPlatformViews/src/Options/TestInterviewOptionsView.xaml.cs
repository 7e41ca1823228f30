using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Options {

	/// <summary>
	/// Interaction logic for TestInterviewOptionsView.xaml
	/// </summary>
	public partial class TestInterviewOptionsView : UserControl {
		/// <summary>
		/// InitializeComponent loads the XAML, which holds only an empty Grid, so this page shows
		/// nothing yet.
		/// </summary>
		public TestInterviewOptionsView() {
			InitializeComponent();
		}
	}
}
