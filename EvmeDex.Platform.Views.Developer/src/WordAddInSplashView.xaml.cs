using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// View for the Splash Screen in the WordAddIn Editor.
    /// </summary>
    public partial class WordAddInSplashView : UserControl
    {
        public WordAddInSplashView(WordAddInSplashViewModel viewModel)
        {
            // The DataContext is set before InitializeComponent so bindings resolve against the
            // view model on first load.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
