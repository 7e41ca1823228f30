/*
 * Exposes a Word document section through IWordSection by reading headers, footers and the range
 * from the interop Section held in CoreItem.
 */
using EvmeDex.Platform.WordInterface;
using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn {
	internal class WordSection : WordEnumeratedItem<Section>, IWordSection {
		public WordSection() {
		}

		#region IWordSection implementation
		public IWordHeadersFooters Headers { get { return GetHeaders(); } }
		private WordHeadersFooters _headers;
		/// <summary>
		/// Creates the headers wrapper on first read and then reuses it, so repeated reads of
		/// Headers return the same object; GetFooters does the same for footers.
		/// </summary>
		private WordHeadersFooters GetHeaders() {
			if (_headers == null) {
				_headers = new WordHeadersFooters(this.CoreItem.Headers);
			}
			return _headers;
		}

		public IWordHeadersFooters Footers { get { return GetFooters(); } }
		private WordHeadersFooters _footers;
		private WordHeadersFooters GetFooters() {
			if (_footers == null) {
				_footers = new WordHeadersFooters(this.CoreItem.Footers);
			}
			return _footers;
		}

		/// <summary>
		/// Unlike Headers and Footers, each read creates a new range wrapper.
		/// </summary>
		public IWordRange Range { get { return new WordRange(this.CoreItem.Range); } }
		#endregion
	}
}
