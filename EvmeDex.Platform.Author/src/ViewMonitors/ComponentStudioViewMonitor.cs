/*
 * Reports whether any open application window is a Component Studio view editing a given component
 * file, by scanning Application.Current.Windows.
 */
using System.Windows;

using EvmeDex.Platform.Author.Views.Workspace;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.ComponentStudio;

namespace EvmeDex.Platform.Author.ViewMonitors
{
    internal class ComponentStudioViewMonitor : IComponentStudioViewMonitor
    {
        public bool IsComponentStudioWindowOpen(string componentFilePath)
        {
            foreach (var window in Application.Current.Windows)
            {
                // Windows of other types, or with a different DataContext, yield null and are
                // skipped. Paths are matched with Util.EqualFilePath rather than plain string
                // equality.
                string openFilePath = ((window as ComponentStudioView)?.DataContext as WorkspaceComponentStudioViewModel)?.ComponentFilePath;
                if (!string.IsNullOrEmpty(openFilePath) && Util.EqualFilePath(openFilePath, componentFilePath))
                    return true;
            }
            return false;
        }
    }
}
