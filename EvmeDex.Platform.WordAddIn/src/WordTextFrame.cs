/*
 * Wraps a Word TextFrame, returning its text as a new WordRange on each read.
 */
using EvmeDex.Platform.WordInterface;
using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
	internal class WordTextFrame : IWordTextFrame
	{
        private readonly TextFrame _textFrame;

		public WordTextFrame(TextFrame textFrame)
		{
            _textFrame = textFrame;
		}

        public IWordRange TextRange
        {
            get { return new WordRange(_textFrame.TextRange); }
        }

        public bool HasText
        {
            // Word reports HasText as an integer flag; any nonzero value, such as -1 for true,
            // counts as text.
            get { return _textFrame.HasText != 0; }
        }
	}
}
