using System.Windows;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    /// <summary>
    /// Interaction logic for SelectWorkspaceFolderView.xaml. The window makes its own
    /// SelectWorkspaceFolderViewModel (App reads it back from DataContext); OK closes it with
    /// DialogResult true, which App's Closing handler keeps.
    /// </summary>
    public partial class SelectWorkspaceFolderView : Window
    {
        public SelectWorkspaceFolderView()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
