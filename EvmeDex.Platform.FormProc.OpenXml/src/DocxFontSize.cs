/*
 * A mutable font size with a flag recording whether it was set; Duplicate copies both values into
 * a new instance.
 */
using System;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public class DocxFontSize
	{
		public DocxFontSize Duplicate()
		{
			DocxFontSize font = new DocxFontSize();
			font.IsSet = this.IsSet;
			font.Size = this.Size;
			return font;
		}

		/// <summary>
		/// True if size has been set.
		/// </summary>
		public bool IsSet { get; set; }

		public int Size { get; set; }

		public void IncreasePercent( int percent )
		{
			// Integer arithmetic truncates: a size of 24 raised by 10 percent gives 24*110/100 =
			// 26.
			Size = Size * ( 100 + percent ) / 100;
		}

		public static int CompareTo( DocxFontSize left, DocxFontSize right )
		{
			// Only Size decides the order and IsSet is ignored, so sizes 20 and 24 give -1.
			if ( left.Equals( right ) ) return 0;
			if ( left.Size == right.Size ) return 0;
			if ( left.Size >= right.Size ) return 1;
			return -1;
		}
	}
}
