/*
 * Adds pictures to a Word inline-shape collection and returns each new shape wrapped as
 * IWordInlineShape.
 */
using EvmeDex.Platform.WordInterface;

using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
	class WordInlineShapes : IWordInlineShapes
	{
		#region constructors

		public WordInlineShapes(InlineShapes inlineShapes)
		{
			CoreInlineShapes = inlineShapes;
		}

		#endregion

		#region properties

		InlineShapes CoreInlineShapes { get; }
		#endregion

		#region methods

		public IWordInlineShape AddPicture(string filePath)
		{
			// LinkToFile false with SaveWithDocument true embeds the image in the document, and
			// Type.Missing leaves the insertion range to Word's default.
			var richTextShape = CoreInlineShapes.AddPicture(filePath, false, true, System.Type.Missing);

			return new WordInlineShape(richTextShape);
		}

		#endregion
	}
}
