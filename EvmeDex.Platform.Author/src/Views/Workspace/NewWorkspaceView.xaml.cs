using System.Windows.Controls;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    /// <summary>
    /// Interaction logic for NewWorkspaceView.xaml
    /// </summary>
    public partial class NewWorkspaceView : UserControl
    {
        public NewWorkspaceView()
        {
            InitializeComponent();
        }
    }
}
