using EvmeDex.Platform.WordInterface;
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.WordAddIn
{
    class WordApplication : IWordApplication
    {
        /// <summary>
        /// For best performance with .NET, store the most recently used wrapper object.
        /// </summary>
        private WordUndoRecord _undoRecord;

        public WordApplication(Microsoft.Office.Interop.Word.Application coreApplication)
        {
            this.CoreApplication = coreApplication;
        }

        /// <summary>
        /// Provides access to the underlying COM object in the Microsoft Word interop library.
        /// </summary>
        public Microsoft.Office.Interop.Word.Application CoreApplication { get; private set;  }

        /// <summary>
        /// The wrapper is reused while Word returns the same UndoRecord object; a new wrapper is
        /// created only when that reference changes.
        /// </summary>
        public IWordUndoRecord UndoRecord
        {
            get
            {
                Microsoft.Office.Interop.Word.UndoRecord coreUndoRecord = this.CoreApplication.UndoRecord;
                if (_undoRecord == null || _undoRecord.CoreUndoRecord != coreUndoRecord)
                {
                    _undoRecord = new WordUndoRecord(coreUndoRecord);
                }
                return _undoRecord;
            }
        }

        public IWordSelection Selection
        {
            // A new wrapper is created on every read, so two reads never return the same object.
            get { return new WordSelection(this.CoreApplication.Selection); }
        }

        public bool ScreenUpdating
        {
            get { return CoreApplication.ScreenUpdating; }
            set { CoreApplication.ScreenUpdating = value; }
        }
    }
}
