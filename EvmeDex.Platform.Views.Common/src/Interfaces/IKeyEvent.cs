/*
 * Abstracts a WPF key event: key, modifiers and a settable Handled flag.
 */
namespace EvmeDex.Platform.Views.Common.Interfaces
{
    using System.Windows.Input;

    public interface IKeyEvent
    {
        Key Key { get; }
        ModifierKeys Modifiers { get; }
        bool Handled { get; set; }
    }
}
