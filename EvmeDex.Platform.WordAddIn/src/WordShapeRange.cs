/*
 * Presents a Word ShapeRange as an enumerable of IWordShape items and leaves the enumeration to
 * the generic base.
 */
using EvmeDex.Platform.WordInterface;

using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn {
	class WordShapeRange : WordEnumerable<IWordShape, WordShape, Shape>, IWordShapeRange {
		#region constructor
		public WordShapeRange(ShapeRange shapeRange)
			: base(shapeRange) {
		}
		#endregion
    }
}
