/*
 * Wraps a Word inline shape for scaling. Each method sets Word's ScaleHeight or ScaleWidth, which
 * Word reads as a percentage of the original size, so 50 halves that dimension.
 */
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	class WordInlineShape : IWordInlineShape
	{
		#region constructors

		public WordInlineShape(Microsoft.Office.Interop.Word.InlineShape inlineShape)
		{
			_coreInlineShape = inlineShape;
		}

		#endregion

		#region properties

		private Microsoft.Office.Interop.Word.InlineShape _coreInlineShape;
		#endregion

		#region methods

		public void ScaleHeight(float factor)
		{
			_coreInlineShape.ScaleHeight = factor;
		}

		public void ScaleWidth(float factor)
		{
			_coreInlineShape.ScaleWidth = factor;
		}

		#endregion
	}
}
