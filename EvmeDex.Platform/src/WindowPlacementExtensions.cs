/*
 * WPF Window helpers that keep a window's placement as text, read with Util.GetHDRegString and
 * written with Util.WriteHDRegString under "Window" and keyed by the window's Name. SavePlacement
 * stores the native placement followed by the window's bounds in device-independent units.
 * RestorePlacement applies the stored text through WindowPlacement.SetPlacement, and RestoreSizing
 * only enlarges the window from the stored bounds. HandleDialogWindowPlacement names a dialog's
 * host window, restores its placement and saves it again on Closing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform
{
    public static class WindowPlacementExtensions
    {
        public static void RestorePlacement(this Window window)
        {
            string placementStr = Util.GetHDRegString("Window", window.Name);
            // EnsureHandle creates the native handle if needed, so the placement can be applied
            // before the window is shown.
            WindowPlacement.SetPlacement(new WindowInteropHelper(window).EnsureHandle(), placementStr);
        }

        public static void RestorePlacement(this Window window, string placementStr)
        {
            WindowPlacement.SetPlacement(new WindowInteropHelper(window).EnsureHandle(), placementStr);
        }

        public static void RestoreSizing(this Window window)
        {
            WINDOWPLACEMENT oldPlacement = new WINDOWPLACEMENT();
            string placementStr = Util.GetHDRegString("Window", window.Name);

            Rect oldPlacementRect;
            // Both the native part and the ";left,top,width,height" part must parse. The window
            // then only grows: saved 800x600 on a 640x480 window gives 800x600, while saved 500
            // wide on a 640-wide window keeps 640.
            if (WindowPlacement.PlacementFromString(placementStr, out oldPlacement) &&
                WindowPlacement.DIPRectFromString(placementStr, out oldPlacementRect))
            {
                if (oldPlacementRect.Height > window.Height)
                    window.Height = oldPlacementRect.Height;

                if (oldPlacementRect.Width > window.Width)
                    window.Width = oldPlacementRect.Width;
            }
        }

        public static void SavePlacement(this Window window)
        {
            string placement = WindowPlacement.GetPlacement(new WindowInteropHelper(window).EnsureHandle());
            // Bounds are cast to int, truncating (a Left of 12.7 becomes 12), which produces the
            // part that DIPRectFromString reads back.
            placement += string.Format(";{0},{1},{2},{3}",(int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height);
            Util.WriteHDRegString("Window", window.Name, placement);
        }

        public static void HandleDialogWindowPlacement(this UserControl control, string name)
        {
            // Does nothing unless the control's direct Parent is a Window.
            if (control.Parent is Window window)
            {
                // The name must be set before RestorePlacement because it is the storage key, and
                // the Closing handler saves under the same name.
                window.Name = name;
                window.RestorePlacement();
                window.Closing += (o, ev) =>
                {
                    Window w = o as Window;
                    if (w == null) return;
                    w.SavePlacement();
                };
            }
        }
    }
}
