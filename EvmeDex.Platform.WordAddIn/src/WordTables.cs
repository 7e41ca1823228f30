/*
 * Exposes a Word Tables collection as IWordTables. Enumeration yields WordTable wrappers through
 * the WordEnumerable base, and Count reads straight from the interop collection kept in
 * CoreTables.
 */
using EvmeDex.Platform.WordInterface;
using Word = Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
	internal class WordTables : WordEnumerable<IWordTable, WordTable, Word.Table>, IWordTables
    {
        public WordTables(Word.Tables coreTables) : base(coreTables)
        {
            this.CoreTables = coreTables;
        }

        public Word.Tables CoreTables { get; }

        public int Count
        {
            get
            {
                return CoreTables.Count;
            }
        }
    }
}
