/*
 * Asynchronously opens a file described by parsed command-line switches, optionally in a new
 * window, and yields that window.
 */
namespace EvmeDex.Platform.Views.Common.Interfaces
{
    using System.Threading.Tasks;

    using EvmeDex.Platform.Utility;

    public interface IOpenFileService
    {
        Task<ITopLevelWindow> OpenFileAsync(CommandSwitchParser commandLine, bool openInNewWindow);
    }
}
