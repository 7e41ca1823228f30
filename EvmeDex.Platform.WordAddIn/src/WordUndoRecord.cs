/*
 * Wraps Word's UndoRecord so that a group of edits becomes one named undo entry. Call
 * StartCustomRecord with a name before the edits and EndCustomRecord after them.
 */
using EvmeDex.Platform.WordInterface;
using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
	internal class WordUndoRecord : IWordUndoRecord
	{
		public WordUndoRecord(UndoRecord coreUndoRecord)
		{
			this.CoreUndoRecord = coreUndoRecord;
		}

		public UndoRecord CoreUndoRecord { get; }

		public void StartCustomRecord(string name)
		{
			this.CoreUndoRecord.StartCustomRecord(name);   
		}

		public void EndCustomRecord()
		{
			this.CoreUndoRecord.EndCustomRecord();
		}
	}
}
