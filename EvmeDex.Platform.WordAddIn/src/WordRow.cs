/*
 * Wraps one Word table row as IWordRow. The interop row is held by the WordEnumeratedItem base as
 * CoreItem, and Range wraps that row's range.
 */
using System;
using EvmeDex.Platform.WordInterface;
using Word = Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
    class WordRow : WordEnumeratedItem<Word.Row>, IWordRow
    {
        public WordRow(Word.Row coreRow) : base(coreRow)
        {
        }

        public WordRow() : base()
        {
        }

        public IWordRange Range
        {
            get
            {
                return new WordRange(this.CoreItem.Range);
            }
        }
    }
}
