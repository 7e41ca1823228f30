/*
 * Event data carrying the updated workspace folder path, which is not checked for null.
 */
namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class WorkspaceUpdatedEventArgs : System.EventArgs
    {
        public WorkspaceUpdatedEventArgs(string workspaceFolderPath)
        {
            WorkspaceFolderPath = workspaceFolderPath;
        }

        public string WorkspaceFolderPath { get; }
    }
}
