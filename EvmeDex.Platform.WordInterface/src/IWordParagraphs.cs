/*
 * Enumerable paragraphs with access to the last one and a way to add a paragraph at a range.
 */
using System.Collections;
using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordParagraphs : IEnumerable<IWordParagraph> {
		IWordParagraph Last { get; }
		void Add(IWordRange range);
	}
}
