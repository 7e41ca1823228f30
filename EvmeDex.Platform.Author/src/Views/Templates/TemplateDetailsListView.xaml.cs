/*
 * WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Author.Views.Templates {
	public partial class TemplateDetailsListView : UserControl {
		public TemplateDetailsListView() {
			this.InitializeComponent();
		}
	}
}
