/*
 * Wraps Word's Sections collection as enumerable IWordSection items through the generic base,
 * which receives the same collection that is also stored in _coreSections.
 */
using EvmeDex.Platform.WordInterface;
using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn {
	internal class WordSections : WordEnumerable<IWordSection, WordSection, Section>, IWordSections {
		#region local variables
		private Sections _coreSections;
		#endregion

		#region constructor
		public WordSections(Sections coreSections)
			: base(coreSections) {
			_coreSections = coreSections;
		}
		#endregion
	}
}
