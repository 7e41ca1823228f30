/*
 * View model contract for a window: a close notification and a size key.
 */
namespace EvmeDex.Platform.Views.Common.Interfaces
{
    public interface IInteractionWindowViewModel
    {
        void WindowClosed();
        string WindowSizeKey { get; }
    }
}
