/*
 * Wraps a Word interop Range behind IWordRange and is the route by which the other wrappers reach
 * document content. Each collection property (tables, rows, cells, paragraphs, content controls,
 * columns, shapes, inline shapes, font) builds a fresh wrapper around the matching interop object
 * on every read. Text, Start and End read and write straight through to the range. Static helpers
 * translate between Word's WdStoryType and the add-in's WordStoryType, and WordSelection uses them
 * too. Collapse, SetColor and the proofing members convert add-in values into the forms the
 * interop API expects.
 */
using System;
using System.Drawing;
using System.Linq;
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	internal class WordRange : IWordRange
	{
		/// <summary>
		/// Maps each listed WdStoryType to its WordStoryType counterpart. Any value without a case
		/// yields Unknown instead of failing.
		/// </summary>
		internal static WordStoryType GetStoryType(Microsoft.Office.Interop.Word.WdStoryType storyType)
		{
			switch (storyType)
			{
				case Microsoft.Office.Interop.Word.WdStoryType.wdMainTextStory: return WordStoryType.MainText;
				case Microsoft.Office.Interop.Word.WdStoryType.wdFootnotesStory: return WordStoryType.Footnotes;
				case Microsoft.Office.Interop.Word.WdStoryType.wdEndnotesStory: return WordStoryType.Endnotes;
				case Microsoft.Office.Interop.Word.WdStoryType.wdCommentsStory: return WordStoryType.Comments;
				case Microsoft.Office.Interop.Word.WdStoryType.wdTextFrameStory: return WordStoryType.TextFrame;
				case Microsoft.Office.Interop.Word.WdStoryType.wdEvenPagesHeaderStory: return WordStoryType.EvenPagesHeader;
				case Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryHeaderStory: return WordStoryType.PrimaryHeader;
				case Microsoft.Office.Interop.Word.WdStoryType.wdEvenPagesFooterStory: return WordStoryType.EvenPagesFooter;
				case Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryFooterStory: return WordStoryType.PrimaryFooter;
				case Microsoft.Office.Interop.Word.WdStoryType.wdFirstPageHeaderStory: return WordStoryType.FirstPageHeader;
				case Microsoft.Office.Interop.Word.WdStoryType.wdFirstPageFooterStory: return WordStoryType.FirstPageFooter;
				case Microsoft.Office.Interop.Word.WdStoryType.wdFootnoteSeparatorStory: return WordStoryType.FootnoteSeparator;
				case Microsoft.Office.Interop.Word.WdStoryType.wdFootnoteContinuationSeparatorStory: return WordStoryType.FootnoteContinuationSeparator;
				case Microsoft.Office.Interop.Word.WdStoryType.wdFootnoteContinuationNoticeStory: return WordStoryType.FootnoteContinuationNotice;
				case Microsoft.Office.Interop.Word.WdStoryType.wdEndnoteSeparatorStory: return WordStoryType.EndnoteSeparator;
				case Microsoft.Office.Interop.Word.WdStoryType.wdEndnoteContinuationSeparatorStory: return WordStoryType.EndnoteContinuationSeparator;
				case Microsoft.Office.Interop.Word.WdStoryType.wdEndnoteContinuationNoticeStory: return WordStoryType.EndnoteContinuationNotice;
				default: return WordStoryType.Unknown;
			}
		}

		/// <summary>
		/// Inverse of GetStoryType. Unknown, or any value without a case, has no Word equivalent
		/// and throws NotImplementedException. So a story type that came back as Unknown cannot be
		/// converted back.
		/// </summary>
		internal static Microsoft.Office.Interop.Word.WdStoryType GetWdStoryType(WordStoryType storyType)
		{
			switch (storyType)
			{
				case WordStoryType.MainText: return Microsoft.Office.Interop.Word.WdStoryType.wdMainTextStory;
				case WordStoryType.Footnotes: return Microsoft.Office.Interop.Word.WdStoryType.wdFootnotesStory;
				case WordStoryType.Endnotes: return Microsoft.Office.Interop.Word.WdStoryType.wdEndnotesStory;
				case WordStoryType.Comments: return Microsoft.Office.Interop.Word.WdStoryType.wdCommentsStory;
				case WordStoryType.TextFrame: return Microsoft.Office.Interop.Word.WdStoryType.wdTextFrameStory;
				case WordStoryType.EvenPagesHeader: return Microsoft.Office.Interop.Word.WdStoryType.wdEvenPagesHeaderStory;
				case WordStoryType.PrimaryHeader: return Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryHeaderStory;
				case WordStoryType.EvenPagesFooter: return Microsoft.Office.Interop.Word.WdStoryType.wdEvenPagesFooterStory;
				case WordStoryType.PrimaryFooter: return Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryFooterStory;
				case WordStoryType.FirstPageHeader: return Microsoft.Office.Interop.Word.WdStoryType.wdFirstPageHeaderStory;
				case WordStoryType.FirstPageFooter: return Microsoft.Office.Interop.Word.WdStoryType.wdFirstPageFooterStory;
				case WordStoryType.FootnoteSeparator: return Microsoft.Office.Interop.Word.WdStoryType.wdFootnoteSeparatorStory;
				case WordStoryType.FootnoteContinuationSeparator: return Microsoft.Office.Interop.Word.WdStoryType.wdFootnoteContinuationSeparatorStory;
				case WordStoryType.FootnoteContinuationNotice: return Microsoft.Office.Interop.Word.WdStoryType.wdFootnoteContinuationNoticeStory;
				case WordStoryType.EndnoteSeparator: return Microsoft.Office.Interop.Word.WdStoryType.wdEndnoteSeparatorStory;
				case WordStoryType.EndnoteContinuationSeparator: return Microsoft.Office.Interop.Word.WdStoryType.wdEndnoteContinuationSeparatorStory;
				case WordStoryType.EndnoteContinuationNotice: return Microsoft.Office.Interop.Word.WdStoryType.wdEndnoteContinuationNoticeStory;
				default: throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Expands the range to cover the entire story it lies in, such as the whole main text or a
		/// whole header.
		/// </summary>
		public void WholeStory()
		{
			this.CoreRange.WholeStory();
		}

		public WordRange(Microsoft.Office.Interop.Word.Range range)
		{
			this.CoreRange = range;
		}

		/// <summary>
		/// The wrapped interop range. Every member acts on it directly, so changes made through
		/// this wrapper alter the document.
		/// </summary>
		public Microsoft.Office.Interop.Word.Range CoreRange { get; }

		public void Select()
		{
			this.CoreRange.Select();   
		}

		public string Text
		{
			get
			{
				return this.CoreRange.Text;   
			}
			set
			{
				this.CoreRange.Text = value;   
			}
		}

		/// <summary>
		/// Converted on each read via GetStoryType, so story types outside the mapping report
		/// Unknown.
		/// </summary>
		public WordStoryType StoryType
		{
			get
			{
				return WordRange.GetStoryType(this.CoreRange.StoryType);
			}
		}

		public int StoryLength
		{
			get
			{
				return this.CoreRange.StoryLength;   
			}
		}

		public IWordTables Tables
		{
			get
			{
				return new WordTables(this.CoreRange.Tables);   
			}
		}

		public IWordRows Rows
		{
			get
			{
				return new WordRows(this.CoreRange.Rows);
			}
		}

		public IWordCells Cells
		{
			get
			{
				return new WordCells(this.CoreRange.Cells);
			}
		}

		public IWordParagraphs Paragraphs
		{
			get
			{
				return new WordParagraphs(this.CoreRange.Paragraphs);   
			}
		}

		public IWordContentControls ContentControls
		{
			get
			{
				return new WordContentControls(this.CoreRange.ContentControls);   
			}
		}

		public IWordContentControl ParentContentControl
		{
			get
			{
				// Word returns null when the range is not inside a content control. That null is
				// passed on as is, not wrapped.
				Microsoft.Office.Interop.Word.ContentControl cc = this.CoreRange.ParentContentControl;

				if (cc == null)
					return null;

				return new WordContentControl(cc);   
			}
		}

		/// <summary>
		/// Character positions within the story. Setting Start or End moves the range boundary, not
		/// the text.
		/// </summary>
		public int Start
		{
			get
			{
				return this.CoreRange.Start;   
			}
			set
			{
				this.CoreRange.Start = value;   
			}
		}

		public int End
		{
			get
			{
				return this.CoreRange.End;   
			}
			set
			{
				this.CoreRange.End = value;
			}
		}

		/// <summary>
		/// Shrinks the range to an insertion point at its start or its end.
		/// </summary>
		public void Collapse(WordCollapseDirection direction)
		{
			// Interop Collapse takes the direction as a by-ref object, so the mapped enum is boxed
			// first.
			object objDirection = GetCoreDirection(direction);
			this.CoreRange.Collapse(ref objDirection);   
		}

		private Microsoft.Office.Interop.Word.WdCollapseDirection GetCoreDirection(WordCollapseDirection direction)
		{
			switch (direction)
			{
				case WordCollapseDirection.Start : return Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseStart;
				case WordCollapseDirection.End   : return Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseEnd;
				// Only Start and End are mapped; any other value throws.
				default : throw new Exception("Unexpected collapse direction.");
			}
		}

		public void Delete()
		{
			// Type.Missing lets Word apply its defaults for both optional arguments of Delete.
			object unit = Type.Missing;
			object count = Type.Missing;
			this.CoreRange.Delete(ref unit, ref count);   
		}

		/// <summary>
		/// Word's Duplicate gives a separate range, so moving its Start or End does not move this
		/// one.
		/// </summary>
		public IWordRange Duplicate
		{
			get
			{
				return new WordRange(this.CoreRange.Duplicate);   
			}
		}

		public IWordColumns Columns
		{
			get
			{
				return new WordColumns(this.CoreRange.Columns);   
			}
		}

		public IWordShapeRange ShapeRange
		{
			get
			{
				return new WordShapeRange(this.CoreRange.ShapeRange);   
			}
		}

		public void SetColor(Color color)
		{
			this.CoreRange.Font.Color = WordColorFromColor(color);		
		}

		/// <summary>
		/// Word packs RGB as R + G*256 + B*65536. For example, R=255, G=128, B=0 gives 255 + 32768
		/// + 0 = 33023. The alpha channel is ignored.
		/// </summary>
		static private Microsoft.Office.Interop.Word.WdColor WordColorFromColor(Color color)
		{
			return (Microsoft.Office.Interop.Word.WdColor)(color.R + color.G * 256 + color.B * 65536);
		}

		public void TurnOffProofing()
		{
			// NoProofing is an Office integer flag where -1 means true. This excludes the range
			// from spelling and grammar checks.
			this.CoreRange.NoProofing = -1;
		}

		public bool IsProofingOn()
		{
			// Only -1 counts as off. A value of 0, or any other value Word reports, returns true.
			return (this.CoreRange.NoProofing != -1);   
		}

		public void InsertAfter(string stringToInsert)
		{
			// Appends the text at the end of the range, and Word extends the range to include it.
			this.CoreRange.InsertAfter(stringToInsert);   
		}

		public IWordInlineShapes InlineShapes
		{
			get
			{
				return new WordInlineShapes(this.CoreRange.InlineShapes);   
			}
		}

		public IWordFont Font
		{
			get
			{
				return new WordFont(this.CoreRange.Font);   
			}
		}

		/// <summary>
		/// The range's content as a WordprocessingML XML string, read fresh from Word each time.
		/// </summary>
		public string WordOpenXML
		{
			get
			{
				return this.CoreRange.WordOpenXML;   
			}
		}
	}
}
