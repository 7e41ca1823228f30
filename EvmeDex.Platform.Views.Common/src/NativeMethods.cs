using System;
using System.Runtime.InteropServices;

namespace EvmeDex.Platform.Views.Common
{
	/// <summary>
	/// Win32 functions used by the visual tree helpers.
	/// </summary>
	internal static class NativeMethods
	{
		[DllImport("user32.dll", SetLastError = true)]
		internal static extern IntPtr GetParent(IntPtr hWnd);
	}
}
