/*
 * Current selection with its range and story type, table splitting and a text search that reports
 * success.
 */
using System;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordSelection {
		IWordRange Range { get; }

		void SplitTable();
		WordStoryType StoryType { get; }
		bool Find(string text, bool stopAtEnd);
	}
}
