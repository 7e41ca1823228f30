using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform
{
	/// <summary>
	/// WINDOWPLACEMENT stores the position, size, and state of a window
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPLACEMENT
	{
        /// <summary>
        /// Sequential layout mirrors the native WINDOWPLACEMENT. The native API expects _length to
        /// be set to the struct size.
        /// </summary>
        public int _length;
        public int _flags;
        public int _showCmd;
        public POINT _minPosition;
        public POINT _maxPosition;
        public RECT _normalPosition;
	}

	/// <summary>
	/// MONITORINFO contains information about a display monitor
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MONITORINFO
	{
        /// <summary>
        /// GetMonitorInfo requires _cbSize to hold this struct's size before the call.
        /// </summary>
        public int _cbSize;
        public RECT _rcMonitor;
        public RECT _rcWork;
        public uint _dwFlags;
	}

	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int X;
		public int Y;

		public POINT(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	/// <summary>
	/// Saves and restores a window's placement as text. The text is the native placement,
	/// "flags,showCmd,minX,minY,maxX,maxY,left,top,right,bottom", optionally followed by
	/// ";left,top,width,height", the window's bounds in device-independent units
	/// (WindowPlacementExtensions.SavePlacement appends it).
	/// </summary>
	public static class WindowPlacement
	{
		private const int SW_SHOWNORMAL = 1;
		private const int SW_SHOWMINIMIZED = 2;
		private const int MONITOR_DEFAULTTONEAREST = 2;

		[DllImport("user32.dll")]
		private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll")]
		private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll")]
		private static extern IntPtr MonitorFromRect([In] ref RECT lprc, int dwFlags);

		[DllImport("user32.dll")]
		private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

		/// <summary>Applies the saved placement to the window; a missing or unreadable text changes nothing.</summary>
		public static void SetPlacement(IntPtr windowHandle, string placementStr)
		{
			if (!AdjustedPlacementFromString(placementStr, out WINDOWPLACEMENT placement))
				return;
			SetWindowPlacement(windowHandle, ref placement);
		}

		public static string GetPlacement(IntPtr windowHandle)
		{
			GetWindowPlacement(windowHandle, out WINDOWPLACEMENT placement);
			return PlacementToString(placement);
		}

		public static string PlacementToString(WINDOWPLACEMENT placement)
		{
			return string.Join(",", new[] {
				placement._flags, placement._showCmd,
				placement._minPosition.X, placement._minPosition.Y, placement._maxPosition.X, placement._maxPosition.Y,
				placement._normalPosition.Left, placement._normalPosition.Top, placement._normalPosition.Right, placement._normalPosition.Bottom
			}.Select(n => n.ToString(CultureInfo.InvariantCulture)));
		}

		/// <summary>Reads the native placement part of the text; false when it is missing or not ten integers.</summary>
		public static bool PlacementFromString(string placementStr, out WINDOWPLACEMENT placement)
		{
			placement = new WINDOWPLACEMENT();
			int[] n = ParseIntegers(placementStr, 0, 10);
			if (n == null)
				return false;
			placement._length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
			placement._flags = n[0];
			placement._showCmd = n[1];
			placement._minPosition = new POINT(n[2], n[3]);
			placement._maxPosition = new POINT(n[4], n[5]);
			placement._normalPosition = new RECT(n[6], n[7], n[8], n[9]);
			return true;
		}

		/// <summary>
		/// Like PlacementFromString, but a minimized window is restored as a normal one and the
		/// window is moved (keeping its size where it fits) onto the work area of the nearest monitor.
		/// </summary>
		public static bool AdjustedPlacementFromString(string placementStr, out WINDOWPLACEMENT placement)
		{
			if (!PlacementFromString(placementStr, out placement))
				return false;
			placement._flags = 0;
			if (placement._showCmd == SW_SHOWMINIMIZED)
				placement._showCmd = SW_SHOWNORMAL;
			RECT normal = placement._normalPosition;
			try
			{
				var info = new MONITORINFO { _cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
				if (GetMonitorInfo(MonitorFromRect(ref normal, MONITOR_DEFAULTTONEAREST), ref info))
					placement._normalPosition = FitInto(normal, info._rcWork);
			}
			catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
			{
				// No monitor information here: the placement is used as saved.
			}
			return true;
		}

		/// <summary>Reads the ";left,top,width,height" part (device-independent units); false when it is missing or invalid.</summary>
		public static bool DIPRectFromString(string placementStr, out Rect rect)
		{
			rect = Rect.Empty;
			int[] n = ParseIntegers(placementStr, 1, 4);
			if (n == null || n[2] < 0 || n[3] < 0)
				return false;
			rect = new Rect(n[0], n[1], n[2], n[3]);
			return true;
		}

		private static int[] ParseIntegers(string placementStr, int part, int count)
		{
			if (string.IsNullOrWhiteSpace(placementStr))
				return null;
			string[] parts = placementStr.Split(';');
			if (parts.Length <= part)
				return null;
			string[] items = parts[part].Split(',');
			if (items.Length != count)
				return null;
			var numbers = new int[count];
			for (int i = 0; i < count; i++)
			{
				if (!int.TryParse(items[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out numbers[i]))
					return null;
			}
			return numbers;
		}

		private static RECT FitInto(RECT r, RECT area)
		{
			int width = Math.Min(r.Right - r.Left, area.Right - area.Left);
			int height = Math.Min(r.Bottom - r.Top, area.Bottom - area.Top);
			int left = Math.Max(area.Left, Math.Min(r.Left, area.Right - width));
			int top = Math.Max(area.Top, Math.Min(r.Top, area.Bottom - height));
			return new RECT(left, top, left + width, top + height);
		}
	}
}
