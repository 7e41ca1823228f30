/*
 * Exposes the add-in's field commands through a dual COM interface, so both early- and late-bound
 * COM clients can call them.
 */
namespace EvmeDex.Platform.WordAddIn {
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IAddInComAPI {
		void ShowMergeFieldAssistant(string initialSearchText);
		void ShowDirectFieldEditor();
		void DeleteCurrentField();
		void GoToFieldEditor();
	}
}
