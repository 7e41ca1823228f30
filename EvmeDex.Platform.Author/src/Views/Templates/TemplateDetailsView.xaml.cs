/*
 * WPF user control whose constructor only builds its XAML-declared visual tree.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Author.Views.Templates {
	public partial class TemplateDetailsView : UserControl {
		public TemplateDetailsView() {
			this.InitializeComponent();
		}
	}
}
