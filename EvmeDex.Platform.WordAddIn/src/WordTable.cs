using EvmeDex.Platform.WordInterface;
using Word = Microsoft.Office.Interop.Word;
using System;

namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// Table adapter; the parameterless constructor exists for the enumeration base class.
	/// </summary>
	internal class WordTable : WordEnumeratedItem<Word.Table>, IWordTable
    {
        public WordTable(Word.Table coreTable) : base(coreTable) { }

        public WordTable() : base()
        {
        }

        public IWordRange Range
        {
            get
            {
                return new WordRange(this.CoreItem.Range);
            }
        }

        public bool Uniform
        {
            get
            {
                return (this.CoreItem.Uniform);
            }
        }

        /// <summary>
        /// Word raises an error when rows are requested from a table whose columns hold different
        /// numbers of rows; any exception here is read as vertical merging.
        /// </summary>
        public bool HasVerticallyMergedCells {
            get {
				try {
                    // Check that we can get the rows of the range
                    // If we can't get the rows, then there are different number of rows for each column
                    this.CoreItem.Range.Rows.GetEnumerator();
                    return false;                
				} catch (Exception) {
                    return true;
				}
			}
		}

        /// <summary>
        /// The same test for columns: an error means rows hold different numbers of columns. Any
        /// other failure also returns true.
        /// </summary>
        public bool HasHorizontallyMergedCells
        {
            get {
				try {
                    // Check that we can get the columns of the range
                    // If we can't get the columns, then there are different number of columns for each row
                    this.CoreItem.Range.Columns.GetEnumerator();
                    return false;                
				} catch (Exception) {
                    return true;
				}
			}
		}

    }
}
