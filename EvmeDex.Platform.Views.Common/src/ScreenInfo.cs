/*
 * Converts screen geometry between device pixels and 96-DPI units. GetScaledScreenWorkingArea
 * takes the working area of the monitor holding a window and divides it by that monitor's DPI. The
 * two public helpers serve callers that have only a Visual or a window handle. On Windows 7 and
 * below the DPI query takes no window, so one DPI applies everywhere. On later systems it is
 * looked up per monitor from the handle.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using EvmeDex.Platform.Utility;
using Util = EvmeDex.Platform.Utility.Util;

namespace EvmeDex.Platform.Views.Common
{
	public class ScreenInfo
	{
		public static Rectangle GetScaledScreenWorkingArea(Window window)
		{
			var rect = GetScreenWorkingRect(window);
			return DpiScaleScreenRect(rect, window);
		}

		//need this method because the IPositionableControl doesn't have access to the heirarchy 
		public static System.Windows.Point GetScaledPoint(System.Windows.Point screenPoint, Visual visual)
		{
			if (visual == null)
				throw new ArgumentNullException("visual");
			
			var source = PresentationSource.FromVisual(visual);
			// Requires the visual to be connected to a PresentationSource; TransformFromDevice
			// maps device pixels to device-independent units.
			return source.CompositionTarget.TransformFromDevice.Transform(screenPoint); 
		}

		//need this method because the control doesn't have access to the heirarchy 
		public static Rect GetScaledRect(IntPtr handle, Rect rect)
		{
			// The fractional parts of rect are truncated by the int casts before scaling.
			uint dpix, dpiy;
			
			GetDpiForMonitor(handle, out dpix, out dpiy);

			return new Rect
			{
				X = StandardToScaledDpi((int)rect.X, (int)dpix),
				Y = StandardToScaledDpi((int)rect.Y, (int)dpiy),
				Height = StandardToScaledDpi((int)rect.Height, (int)dpiy),
				Width = StandardToScaledDpi((int)rect.Width, (int)dpix)
			};
		}

		private static Rectangle GetScreenWorkingRect(Window window)
		{
			// Screen.FromHandle picks the monitor holding most of the window. WorkingArea excludes
			// the taskbar and docked bars.
			var screen = Screen.FromHandle(new WindowInteropHelper(window).Handle);
			return new Rectangle(screen.WorkingArea.Location, screen.WorkingArea.Size);
		}

		/// <summary>
		/// Rectangle is a struct, so this scales a copy and returns it.
		/// </summary>
		private static Rectangle DpiScaleScreenRect(Rectangle rect, Window window)
		{
			uint dpix, dpiy;
			GetDpiForMonitor(window, out dpix, out dpiy);

			rect.X = StandardToScaledDpi(rect.X, (int)dpix);
			rect.Y = StandardToScaledDpi(rect.Y, (int)dpiy);
			rect.Width = StandardToScaledDpi(rect.Width, (int)dpix);
			rect.Height = StandardToScaledDpi(rect.Height, (int)dpiy);
			
			return rect;
		}
			
		/// <summary>
		/// Computes val * 96 / dpi using long, so large values cannot overflow the multiply.
		/// Integer division truncates. Example: 1920 at 144 DPI gives 184320 / 144 = 1280.
		/// </summary>
		private static int StandardToScaledDpi(int val, int scaledDpi)
		{
			return (int) ((val*96L)/scaledDpi);
		}

		private static void GetDpiForMonitor(Window window, out uint dpiX, out uint dpiY)
		{
			if (Util.IsWindows7AndBelow())
			{
				Monitors.GetDpiForWindows7AndBelowMonitor(out dpiX, out dpiY);
			}
			else
			{
				Monitors.GetDpiForWindows8AndAboveMonitor(new WindowInteropHelper(window).Handle, out dpiX, out dpiY);
			}
		}

		private static void GetDpiForMonitor(IntPtr handle, out uint dpiX, out uint dpiY)
		{
			if (Util.IsWindows7AndBelow())
			{
				Monitors.GetDpiForWindows7AndBelowMonitor(out dpiX, out dpiY);
			}
			else
			{
				Monitors.GetDpiForWindows8AndAboveMonitor(handle, out dpiX, out dpiY);
			}
		}
	}
}
