// WordTemplateView's VSTO document and task panes, set once by its constructor (the tutorials pane only in a
// tutorial workspace).
using Microsoft.Office.Tools;

namespace EvmeDex.Platform.WordAddIn
{
	internal partial class WordTemplateView
	{
		internal Microsoft.Office.Tools.Word.Document Document { get; }

		internal CustomTaskPane OutlineTaskPane { get; }

		internal CustomTaskPane FieldsTaskPane { get; }

		internal CustomTaskPane TutorialsTaskPane { get; }
	}
}
