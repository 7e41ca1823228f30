/*
 * Undo record contract with a named start call and a matching end call.
 */
namespace EvmeDex.Platform.WordInterface {
	public interface IWordUndoRecord {
		void StartCustomRecord(string name);
		void EndCustomRecord();
	}
}
