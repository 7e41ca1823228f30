/*
 * COM-visible entry point whose four methods each forward unchanged to the ThisAddIn given at
 * construction. With no class interface, COM clients reach it only through IAddInComAPI, and calls
 * are marshaled by the standard OLE marshaler.
 */
using System.Runtime.InteropServices;

namespace EvmeDex.Platform.WordAddIn
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public partial class AddInComAPI : StandardOleMarshalObject, IAddInComAPI
	{
		private readonly ThisAddIn _addIn;

		public AddInComAPI(ThisAddIn addIn) => _addIn = addIn;

		public void ShowMergeFieldAssistant(string initialSearchText) => _addIn.ShowMergeFieldAssistant(initialSearchText);

		public void ShowDirectFieldEditor() => _addIn.ShowDirectFieldEditor();

		public void DeleteCurrentField() => _addIn.DeleteCurrentField();

		public void GoToFieldEditor() => _addIn.GoToFieldEditor();
	}
}
