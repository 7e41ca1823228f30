/*
 * Lets callers ask whether a window is open for a component file.
 */
namespace EvmeDex.Platform.Author.ViewMonitors
{
    public interface IComponentStudioViewMonitor
    {
        bool IsComponentStudioWindowOpen(string componentFilePath);
    }
}
