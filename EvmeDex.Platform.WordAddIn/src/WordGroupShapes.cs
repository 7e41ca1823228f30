/*
 * Exposes the shapes inside a Word shape group as IWordGroupShapes, each enumerated as a
 * WordShape.
 */
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	class WordGroupShapes : WordEnumerable<IWordShape, WordShape, Microsoft.Office.Interop.Word.Shape>, IWordGroupShapes
	{
		#region constructor

		public WordGroupShapes(Microsoft.Office.Interop.Word.GroupShapes groupShapes) : base(groupShapes) { }
		#endregion
	}
}
