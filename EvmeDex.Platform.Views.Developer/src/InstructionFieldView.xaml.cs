using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer {
	/// <summary>
	/// Interaction logic for InstructionFieldView.xaml
	/// </summary>
	public partial class InstructionFieldView : UserControl {
		/// <summary>
		/// InitializeComponent loads the XAML layout and sets the InstructionFieldViewElement name;
		/// it must run before anything touches the view.
		/// </summary>
		public InstructionFieldView() {
			InitializeComponent();
		}
	}
}
