using System;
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
}
