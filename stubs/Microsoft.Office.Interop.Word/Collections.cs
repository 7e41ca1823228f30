// Stand-in for Microsoft.Office.Interop.Word's collections and their items (paragraphs, content controls,
// tables, notes, sections, shapes...). The in-memory model keeps paragraphs, content controls, bookmarks and inline
// pictures; it has no tables, notes, comments or floating shapes, so those collections are empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
	public abstract class WordCollection<T> : IEnumerable
	{
		internal abstract IList<T> List { get; }

		public int Count => List.Count;

		/// <summary>1-based, as in Word.</summary>
		public T this[int index] => List[index - 1];

		public T First => List.First();
		public T Last => List.Last();

		public IEnumerator GetEnumerator() => List.GetEnumerator();
	}

	public class BuildingBlock
	{
		public string Value { get; set; }
	}

	public class ContentControl
	{
		internal ContentControl(Document document, WdContentControlType type, Range range)
		{
			Document = document;
			Type = type;
			Live = range;
			// IDs here count up from a per-document counter; Word gives each content control a
			// unique number that does not follow a sequence.
			ID = (++document.LastContentControlId).ToString();
		}

		internal Document Document { get; }
		public WdContentControlType Type { get; set; }
		internal Range Live { get; } // the control's own bounds, moved by edits
		public Range Range => Live.Duplicate; // a new range on each access, as in Word: collapsing it leaves the control as it is
		public string Title { get; set; }
		public string Tag { get; set; }
		public string ID { get; }
		public bool LockContents { get; set; }
		public bool LockContentControl { get; set; }
		public BuildingBlock PlaceholderText { get; private set; }
		/// <summary>
		/// PlaceholderText stays null until SetPlaceholderText is called, so an empty control with
		/// none set gives false here; Word gives new controls a default placeholder.
		/// </summary>
		public bool ShowingPlaceholderText => Range.Start == Range.End && PlaceholderText != null;
		public ContentControl ParentContentControl => Live.ParentContentControl;

		public void SetPlaceholderText(BuildingBlock BuildingBlock = null, Range Range = null, object Text = null)
			=> PlaceholderText = BuildingBlock ?? new BuildingBlock { Value = Range?.Text ?? Convert.ToString(Text) };

		public void Delete(bool DeleteContents = false)
		{
			if (LockContentControl)
				throw new InvalidOperationException("The content control is locked.");
			if (DeleteContents)
				Range.Text = string.Empty;
			Document.RaiseContentControlBeforeDelete(this);
			Document.AllContentControls.Remove(this);
		}
	}

	public class ContentControls : WordCollection<ContentControl>
	{
		readonly Document _document;
		readonly Range _within;

		internal ContentControls(Document document, Range within)
		{
			_document = document;
			_within = within;
		}

		internal override IList<ContentControl> List => _document.AllContentControls
			.Where(c => _within == null || (c.Live.StoryOf == _within.StoryOf && c.Live.Start >= _within.Start && c.Live.End <= _within.End))
			.OrderBy(c => c.Live.Start).ToList();

		public ContentControl Add(WdContentControlType Type, ref object Range) => Add(Type, Range);

		public ContentControl Add(WdContentControlType Type = WdContentControlType.wdContentControlRichText, object Range = null)
		{
			var range = (Range as Range)?.Duplicate ?? _document.ActiveWindow.Selection.Range;
			var control = new ContentControl(_document, Type, range);
			_document.AllContentControls.Add(control);
			_document.RaiseContentControlAfterAdd(control);
			return control;
		}
	}

	public class Bookmark
	{
		internal Bookmark(Document document, string name, Range range)
		{
			Document = document;
			Name = name;
			Range = range;
		}

		internal Document Document { get; }
		public string Name { get; }
		public Range Range { get; }

		public void Delete() => Document.Bookmarks.Items.Remove(this);
	}

	public class Bookmarks : WordCollection<Bookmark>
	{
		internal readonly List<Bookmark> Items = new List<Bookmark>();
		readonly Document _document;

		internal Bookmarks(Document document) { _document = document; }

		internal override IList<Bookmark> List => Items;

		public bool Exists(string Name) => Items.Any(b => b.Name == Name);

		public Bookmark Add(string Name, object Range = null)
		{
			Items.RemoveAll(b => b.Name == Name);
			var bookmark = new Bookmark(_document, Name, ((Range as Range) ?? _document.ActiveWindow.Selection.Range).Duplicate);
			Items.Add(bookmark);
			return bookmark;
		}
	}

	public class ParagraphFormat
	{
		public ParagraphFormat Duplicate => (ParagraphFormat)MemberwiseClone();
		public float SpaceAfter { get; set; }
		public float SpaceBefore { get; set; }
		object _style = "Normal";

		/// <summary>The Style property's COM accessors.</summary>
		public object get_Style() => _style;
		public void set_Style(ref object prop) => _style = prop;

		public void Reset()
		{
			SpaceAfter = 0;
			SpaceBefore = 0;
			// Reset here sets both spacings to 0 and the style back to Normal; Word's Reset only
			// removes manual formatting, leaving the paragraph's style and the spacing that style
			// gives.
			_style = "Normal";
		}
	}

	public class Paragraph
	{
		internal Paragraph(Range range) { Range = range; }

		public Range Range { get; }
		/// <summary>
		/// Paragraphs builds new Paragraph objects, each with a new format, on every access, so a
		/// format set here is not seen again through the collection; in Word it belongs to the
		/// paragraph in the document.
		/// </summary>
		public ParagraphFormat Format { get; set; } = new ParagraphFormat();
	}

	/// <summary>The paragraphs of a range: runs of text each ended by a paragraph mark ('\r').</summary>
	public class Paragraphs : WordCollection<Paragraph>
	{
		readonly Range _range;

		internal Paragraphs(Range range) { _range = range; }

		internal override IList<Paragraph> List
		{
			get
			{
				var text = _range.StoryOf.Text.ToString();
				var result = new List<Paragraph>();
				var start = 0;
				while (start < text.Length || start == 0)
				{
					var mark = text.IndexOf('\r', start);
					var end = mark < 0 ? text.Length : mark + 1;
					if (end > _range.Start && start <= _range.End)
						result.Add(new Paragraph(new Range(_range.StoryOf, start, end)));
					if (mark < 0 || end >= text.Length)
						break;
					start = end;
				}
				return result;
			}
		}

		/// <summary>Adds a paragraph mark at the end of <paramref name="Range"/> (or of this range).</summary>
		public Paragraph Add(ref object Range)
		{
			var at = (Range as Range) ?? _range;
			var end = at.End;
			// The mark goes after the range's end; Word's Paragraphs.Add puts the new paragraph
			// before the given range.
			at.InsertAfter("\r");
			return new Paragraph(new Range(at.StoryOf, end + 1, end + 1));
		}
	}

	public class Cell { public Range Range { get; internal set; } }
	public class Cells : WordCollection<Cell> { internal override IList<Cell> List { get; } = new List<Cell>(); }
	public class Row { public Range Range { get; internal set; } public Cells Cells { get; } = new Cells(); }
	public class Rows : WordCollection<Row> { internal override IList<Row> List { get; } = new List<Row>(); }
	/// <summary>
	/// Delete does nothing here, while Word removes the column from its table.
	/// </summary>
	public class Column { public Cells Cells { get; } = new Cells(); public void Delete() { } }

	public class Columns : WordCollection<Column>
	{
		internal override IList<Column> List { get; } = new List<Column>();

		public void Delete() => throw new InvalidOperationException("The in-memory model holds no table columns.");
	}

	public class Table
	{
		public Range Range { get; internal set; }
		/// <summary>
		/// Always true here; Word gives false for a table whose rows have differing numbers of
		/// columns.
		/// </summary>
		public bool Uniform => true;
		public Rows Rows { get; } = new Rows();
		public Columns Columns { get; } = new Columns();
	}

	public class Tables : WordCollection<Table> { internal override IList<Table> List { get; } = new List<Table>(); }

	public class Field { public Range Code { get; internal set; } public Range Result { get; internal set; } }
	public class Fields : WordCollection<Field> { internal override IList<Field> List { get; } = new List<Field>(); }

	public class Comment { public Range Range { get; internal set; } public Range Reference { get; internal set; } }
	public class Comments : WordCollection<Comment> { internal override IList<Comment> List { get; } = new List<Comment>(); }
	public class Footnote { public Range Range { get; internal set; } public Range Reference { get; internal set; } }
	public class Footnotes : WordCollection<Footnote> { internal override IList<Footnote> List { get; } = new List<Footnote>(); }
	public class Endnote { public Range Range { get; internal set; } public Range Reference { get; internal set; } }
	public class Endnotes : WordCollection<Endnote> { internal override IList<Endnote> List { get; } = new List<Endnote>(); }

	public class TextFrame
	{
		public Range TextRange { get; internal set; }
		public int HasText => TextRange != null && TextRange.Text.Length > 0 ? -1 : 0;
	}

	public class Shape
	{
		public Microsoft.Office.Core.MsoShapeType Type { get; internal set; }
		public Range Anchor { get; internal set; }
		public GroupShapes GroupItems { get; } = new GroupShapes();
		public TextFrame TextFrame { get; } = new TextFrame();
	}

	public class GroupShapes : WordCollection<Shape> { internal override IList<Shape> List { get; } = new List<Shape>(); }
	public class ShapeRange : WordCollection<Shape> { internal override IList<Shape> List { get; } = new List<Shape>(); }

	public class InlineShape
	{
		internal InlineShape(string fileName, Range range)
		{
			FileName = fileName;
			Range = range;
		}

		public string FileName { get; }
		public Range Range { get; }
		public float ScaleHeight { get; set; } = 100;
		public float ScaleWidth { get; set; } = 100;
	}

	/// <summary>The pictures in a range; each holds one character of its story.</summary>
	public class InlineShapes : WordCollection<InlineShape>
	{
		readonly Range _range;

		internal InlineShapes(Range range) { _range = range; }

		internal override IList<InlineShape> List => _range.Document.AllInlineShapes
			.Where(s => s.Range.StoryOf == _range.StoryOf && s.Range.Start >= _range.Start && s.Range.End <= _range.End).ToList();

		/// <summary>
		/// LinkToFile and SaveWithDocument are ignored here; Word uses them to decide whether the
		/// picture is linked to its file or stored in the document.
		/// </summary>
		public InlineShape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null, object Range = null)
		{
			if (!System.IO.File.Exists(FileName))
				throw new System.IO.FileNotFoundException("The picture file was not found.", FileName);
			var at = ((Range as Range) ?? _range).Duplicate;
			at.Text = "/";
			var shape = new InlineShape(FileName, at);
			_range.Document.AllInlineShapes.Add(shape);
			return shape;
		}
	}

	public class HeaderFooter
	{
		internal HeaderFooter(Story story) { Range = new Range(story, 0, story.Text.Length); }

		public Range Range { get; }
		public bool Exists { get; set; } = true;
		public bool LinkToPrevious { get; set; }
	}

	public class HeadersFooters : WordCollection<HeaderFooter>
	{
		internal HeadersFooters(Document document, WdStoryType primary, WdStoryType firstPage, WdStoryType evenPages)
		{
			List = new List<HeaderFooter> { new HeaderFooter(new Story(document, primary, "")), new HeaderFooter(new Story(document, firstPage, "")), new HeaderFooter(new Story(document, evenPages, "")) };
		}

		internal override IList<HeaderFooter> List { get; }

		public HeaderFooter this[WdHeaderFooterIndex index] => List[(int)index - 1];
	}

	public class Section
	{
		internal Section(Document document)
		{
			Range = document.Content;
			Headers = new HeadersFooters(document, WdStoryType.wdPrimaryHeaderStory, WdStoryType.wdFirstPageHeaderStory, WdStoryType.wdEvenPagesHeaderStory);
			Footers = new HeadersFooters(document, WdStoryType.wdPrimaryFooterStory, WdStoryType.wdFirstPageFooterStory, WdStoryType.wdEvenPagesFooterStory);
		}

		public Range Range { get; }
		public HeadersFooters Headers { get; }
		public HeadersFooters Footers { get; }
	}

	public class Sections : WordCollection<Section>
	{
		/// <summary>
		/// Always exactly one section, covering the whole content; a Word document may hold
		/// several.
		/// </summary>
		internal Sections(Section section) { List = new List<Section> { section }; }

		internal override IList<Section> List { get; }
	}

	public class UndoRecord
	{
		public bool IsRecordingCustomRecord { get; private set; }
		public string CustomRecordName { get; private set; }

		public void StartCustomRecord(string Name = null)
		{
			if (IsRecordingCustomRecord)
				return; // Word nests custom records into the outer one.
			IsRecordingCustomRecord = true;
			CustomRecordName = Name;
		}

		public void EndCustomRecord()
		{
			IsRecordingCustomRecord = false;
			CustomRecordName = null;
		}
	}
}

namespace Microsoft.Office.Interop.Word
{
	public class Variable
	{
		public string Name { get; internal set; }
		public string Value { get; set; }
	}

	/// <summary>Document variables: name/value pairs kept with the document.</summary>
	public class Variables : IEnumerable
	{
		readonly List<Variable> _items = new List<Variable>();

		public int Count => _items.Count;

		public Variable this[object index] => index is int i ? _items[i - 1]
			: _items.FirstOrDefault(v => string.Equals(v.Name, Convert.ToString(index), StringComparison.OrdinalIgnoreCase))
				?? throw new ArgumentException("The requested member of the collection does not exist.");

		public Variable Add(string Name, object Value = null)
		{
			var variable = new Variable { Name = Name, Value = Convert.ToString(Value) };
			_items.Add(variable);
			return variable;
		}

		public IEnumerator GetEnumerator() => _items.GetEnumerator();
	}
}
