using System;
using System.Collections.Generic;
using System.Drawing.Text;

namespace EvmeDex.Platform.Views.Common
{
	/// <summary>
	/// Lists the names of the fonts installed on the machine, for font pickers.
	/// </summary>
	public static class FontListHelper
	{
		/// <summary>
		/// The names of the installed font families, unsorted; <paramref name="windowHandle"/> is the window the list is shown for.
		/// </summary>
		public static List<string> GetAllFonts(IntPtr windowHandle)
		{
			var names = new List<string>();
			using (var fonts = new InstalledFontCollection())
			{
				foreach (var family in fonts.Families)
					names.Add(family.Name);
			}
			return names;
		}
	}
}
