using System;
using System.Runtime.InteropServices;

namespace EvmeDex.Platform.Views.Common
{
	/// <summary>
	/// Brings another window (often of another process) to the front.
	/// </summary>
	public static class WindowManager
	{
		private const int SW_RESTORE = 9;

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool IsIconic(IntPtr hWnd);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Restores the window if it is minimized and makes it the foreground window; false when there is no window or it could not be brought forward.
		/// </summary>
		public static bool BringWindowToForeGround(IntPtr windowHandle)
		{
			if (windowHandle == IntPtr.Zero)
				return false;
			if (IsIconic(windowHandle))
				ShowWindow(windowHandle, SW_RESTORE);
			return SetForegroundWindow(windowHandle);
		}
	}
}
