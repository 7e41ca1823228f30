/*
 * Paragraph with its text range and a format that can be read or replaced.
 */
using System;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordParagraph {
		IWordRange Range { get; }
		IWordParagraphFormat Format { get; set; }
	}
}
