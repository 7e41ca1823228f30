/*
 * Wraps a Word font. Position is readable and writable in points relative to the baseline, and
 * Size is read-only.
 */
using EvmeDex.Platform.WordInterface;

using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
	class WordFont : IWordFont
	{
		Font _coreFont;

		public WordFont(Font font)
		{
			_coreFont = font;
		}

		public int Position
		{
			get { return _coreFont.Position; }
			set { _coreFont.Position = value; }
		}

		public float Size
		{
			get { return _coreFont.Size; }
		}
	}
}
