/*
 * Exposes a Word Rows collection as IWordRows, enumerating WordRow wrappers through the
 * WordEnumerable base. The interop collection is also kept in _coreRows.
 */
using EvmeDex.Platform.WordInterface;
using Word = Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
    class WordRows : WordEnumerable<IWordRow, WordRow, Word.Row>, IWordRows
    {
        private Word.Rows _coreRows;
        
        public WordRows(Word.Rows coreRows) : base(coreRows)
        {
            _coreRows = coreRows;
        }
    }
}
