/*
 * Abstracts a WPF mouse button event: the button that changed, the left and right button states,
 * and the click count.
 */
namespace EvmeDex.Platform.Views.Common.Interfaces
{
    using System.Windows.Input;

    public interface IMouseButtonEvent
    {
        MouseButton ChangedButton { get; }
        MouseButtonState LeftButton { get; }
        MouseButtonState RightButton { get; }
        int ClickCount { get; }
    }
}
