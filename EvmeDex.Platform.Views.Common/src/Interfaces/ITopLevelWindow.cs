/*
 * Top-level WPF window abstraction covering activation, showing, its file path, and a settable
 * window state and screen position.
 */
namespace EvmeDex.Platform.Views.Common.Interfaces
{
    using System.Windows;

    public interface ITopLevelWindow
    {
        bool IsActive { get; }
        bool Activate();
        void Show();

        string FilePath { get; }

        WindowState WindowState { get; set; }
        double Top { get; set; }
        double Left { get; set; }
    }
}
