using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Interaction logic for LanguageFieldView.xaml
    /// </summary>
    public partial class LanguageFieldView : UserControl
    {
        public LanguageFieldView()
        {
            // Loads the XAML, which also registers the root name LanguageFieldViewElement for
            // lookup.
            InitializeComponent();
        }
    }
}
