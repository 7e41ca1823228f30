/*
 * Reports DPI through Win32. The first method reads the screen device context's logical pixels per
 * inch. The second asks shcore for the effective DPI of the monitor nearest a window, and falls
 * back to the screen value when that call fails. Both methods return their values through out
 * parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace EvmeDex.Platform.Views.Common
{
	/// <summary>
	/// The DPI of a monitor: one system-wide DPI up to Windows 7, the monitor's own DPI from Windows 8.1 on.
	/// </summary>
	internal static class Monitors
	{
		private const int LOGPIXELSX = 88;
		private const int LOGPIXELSY = 90;
		private const uint MONITOR_DEFAULTTONEAREST = 2;
		private const int MDT_EFFECTIVE_DPI = 0;

		[DllImport("user32.dll")]
		private static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("gdi32.dll")]
		private static extern int GetDeviceCaps(IntPtr hdc, int index);

		[DllImport("user32.dll")]
		private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);

		[DllImport("shcore.dll")]
		private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

		public static void GetDpiForWindows7AndBelowMonitor(out uint dpiX, out uint dpiY)
		{
			IntPtr hdc = GetDC(IntPtr.Zero);
			try
			{
				dpiX = (uint)GetDeviceCaps(hdc, LOGPIXELSX);
				dpiY = (uint)GetDeviceCaps(hdc, LOGPIXELSY);
			}
			finally
			{
				// Runs in finally so the screen device context is released even if GetDeviceCaps
				// throws.
				ReleaseDC(IntPtr.Zero, hdc);
			}
		}

		public static void GetDpiForWindows8AndAboveMonitor(IntPtr hwnd, out uint dpiX, out uint dpiY)
		{
			// With the nearest-monitor flag, a monitor handle comes back even for a window that
			// lies off every screen.
			IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
			// A nonzero HRESULT means failure, and the fallback then overwrites both outputs.
			if (GetDpiForMonitor(monitor, MDT_EFFECTIVE_DPI, out dpiX, out dpiY) != 0)
			{
				GetDpiForWindows7AndBelowMonitor(out dpiX, out dpiY);
			}
		}
	}
}
