/*
 * Span of document text used to read and write its text, move its bounds, reach the tables, rows,
 * cells, paragraphs, content controls and shapes inside it, change its color and proofing, and
 * export its content as Word Open XML.
 */
using System.Drawing;
using System.Windows;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordRange {
		void Select();
		string Text { get; set; }
		WordStoryType StoryType { get; }
		int StoryLength { get; }
		void WholeStory();
		IWordTables Tables { get; }
		IWordRows Rows { get; }
		IWordCells Cells { get; }
		IWordParagraphs Paragraphs { get; }
		/// <summary>
		/// Start and End are both writable, so a range can be moved or resized in place rather than
		/// rebuilt.
		/// </summary>
		int Start { get; set; }
		int End { get; set; }
		IWordContentControls ContentControls { get; }
		IWordContentControl ParentContentControl  { get; }
		void Collapse(WordCollapseDirection direction);
		void Delete();
		IWordRange Duplicate { get; }
		void SetColor(Color color);
		void TurnOffProofing();
		bool IsProofingOn();
		void InsertAfter(string stringToInsert);
		IWordColumns Columns { get; }
		IWordShapeRange ShapeRange { get; }
		IWordInlineShapes InlineShapes { get; }
		IWordFont Font { get; }
		string WordOpenXML { get; }
	}
}
