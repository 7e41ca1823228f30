/*
 * Constructing this WPF user control loads its markup-defined content through InitializeComponent.
 */
namespace EvmeDex.Platform.Views.Developer {
	using System.Windows.Controls;

	public partial class EndIfFieldEditorView : UserControl {
		public EndIfFieldEditorView() {
			InitializeComponent();
		}
	}
}
