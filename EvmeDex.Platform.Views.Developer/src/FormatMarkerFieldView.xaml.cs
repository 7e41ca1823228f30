/*
 * Code-behind for a XAML view whose constructor just loads the markup through InitializeComponent.
 */
namespace EvmeDex.Platform.Views.Developer {
    public partial class FormatMarkerFieldView {
        public FormatMarkerFieldView() {
            InitializeComponent();
        }
    }
}
