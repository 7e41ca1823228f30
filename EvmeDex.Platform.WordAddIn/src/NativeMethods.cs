using System;
using System.Runtime.InteropServices;

namespace EvmeDex.Platform.WordAddIn
{
	internal static class NativeMethods
	{
		/// <summary>Enables or disables mouse and keyboard input to a window (user32).</summary>
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool EnableWindow(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool bEnable);
	}
}
