using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer {
	/// <summary>
	/// Interaction logic for EndRepeatFieldView.xaml
	/// </summary>
	public partial class EndRepeatFieldView : UserControl {
		/// <summary>
		/// InitializeComponent loads the XAML layout and sets the EndRepeatFieldViewElement name;
		/// it must run before anything touches the view.
		/// </summary>
		public EndRepeatFieldView() {
			InitializeComponent();
		}
	}
}
