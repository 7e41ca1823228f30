/*
 * Helpers for WPF element trees and native windows: an ancestor type test, a lookup of the
 * top-level native window handle, and removal of a window's minimize and maximize buttons.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Linq;
using System;

namespace EvmeDex.Platform.Views.Common {
    public static class VisualTreeUtil {
        /// <summary>
        /// Tests the element itself and each ancestor for an exact type match, so subclasses do not
        /// count. Visuals climb the visual tree, content elements follow their logical Parent, and
        /// any other element ends the walk with false.
        /// </summary>
        public static bool IsElementChildOfParentType(DependencyObject element, params Type[] parentTypes) {
            while (element != null) {
                if (parentTypes.Any(t => element.GetType() == t)) return true;

                if (element is Visual || element is Visual3D) element = VisualTreeHelper.GetParent(element);
                else {
                    var contentParent = element as FrameworkContentElement;
                    if (contentParent != null) element = contentParent.Parent;
                    else element = null;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns IntPtr.Zero when the visual has no presentation source; otherwise follows
        /// NativeMethods.GetParent from the source's handle and keeps the last non-zero one.
        /// </summary>
        public static IntPtr GetTopLevelWindowHandle(this Visual visual) {
            var hwndSource = (HwndSource)PresentationSource.FromVisual(visual);
            IntPtr handle = IntPtr.Zero;

            if (hwndSource != null) {
                handle = hwndSource.Handle;

                for (IntPtr parent = NativeMethods.GetParent(handle);
                     parent != IntPtr.Zero;
                     parent = NativeMethods.GetParent(parent))
                    handle = parent;
            }

            return handle;
        }
    }

    public static class WindowExtensions {
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);
        private const int GWL_STYLE = -16, WS_MAXIMIZEBOX = 0x10000, WS_MINIMIZEBOX = 0x20000;
        /// <summary>
        /// Clears both button style bits and keeps all others; the window needs a native handle by
        /// then, since WindowInteropHelper gives zero before one exists.
        /// </summary>
        public static void HideMinimizeAndMaximizeButtons(this Window window) {
            var hwnd = new WindowInteropHelper(window).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);
            SetWindowLong(hwnd, GWL_STYLE, (currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
        }
    }
}
