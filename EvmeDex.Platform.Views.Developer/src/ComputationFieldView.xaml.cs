namespace EvmeDex.Platform.Views.Developer {
	/// <summary>
	/// Interaction logic for ComputationFieldView.xaml
	/// </summary>
	public partial class ComputationFieldView : System.Windows.Controls.UserControl {
		public ComputationFieldView() {
			// Loads the markup layout; its named elements are null until this runs.
			InitializeComponent();
		}
	}
}
