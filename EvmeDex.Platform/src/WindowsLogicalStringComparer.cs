using System.Collections.Generic;
using System.Security;

namespace EvmeDex.Platform
{
	/// <summary>
	/// Provides natural sort comparisons based on the behavior of Windows Explorer.
	/// </summary>
	public sealed class WindowsLogicalStringComparer : IComparer<string>
	{
		/// <summary>
		/// These will be compared using the natural sort defined by the system.
		/// </summary>
		/// <param name="x">The first string to compare.</param>
		/// <param name="y">The second string to compare.</param>
		/// <returns>0 if the strings are equal, -1 if x &lt; y, and 1 if x &gt; y.</returns>
		public int Compare(string x, string y) 
			=> SafeNativeCompareMethod.StrCmpLogicalW(x, y);

		/// <summary>
		/// A static instance of the default comparer.
		/// </summary>
		public static WindowsLogicalStringComparer DefaultComparer { get; } = new WindowsLogicalStringComparer();
	}

	/// <summary>
	/// This class, while not required to define, helps move the DllImport away from WindowsLogicalStringComparer.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	static class SafeNativeCompareMethod
	{
		// Taken from http://msdn.microsoft.com/en-us/library/bb759947.aspx
		[System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int StrCmpLogicalW(string psz1, string psz2);
	}
}
