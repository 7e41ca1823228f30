// Stand-in for Microsoft.Office.Interop.Word's Range, Selection and Find: a range is a start and an end in one
// story's text; edits shift the other live ranges of the story the way Word does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
	/// <summary>One story's text (main text, a header, a footer...) and the ranges that point into it.</summary>
	internal sealed class Story
	{
		readonly List<WeakReference<Range>> _ranges = new List<WeakReference<Range>>();

		public Story(Document document, WdStoryType type, string text)
		{
			Document = document;
			Type = type;
			Text = new StringBuilder(text);
		}

		public Document Document { get; }
		public WdStoryType Type { get; }
		public StringBuilder Text { get; }

		public void Track(Range range) => _ranges.Add(new WeakReference<Range>(range));

		/// <summary>Replaces [start, end) with <paramref name="text"/> and moves the live ranges after it.</summary>
		public void Replace(int start, int end, string text, Range editor)
		{
			Text.Remove(start, end - start).Insert(start, text ?? string.Empty);
			Document.Saved = false;
			var delta = (text ?? string.Empty).Length - (end - start);
			_ranges.RemoveAll(w => !w.TryGetTarget(out _));
			foreach (var weak in _ranges)
			{
				if (!weak.TryGetTarget(out var r) || r == editor)
					continue;
				r.SetBounds(Shift(r.RawStart, start, end, delta, false), Shift(r.RawEnd, start, end, delta, true));
			}
		}

		static int Shift(int position, int start, int end, int delta, bool isEnd)
		{
			if (position >= end && (position > start || isEnd))
				return position + delta;
			if (position > start)
				return isEnd ? Math.Max(start, end + delta) : start;
			return position;
		}
	}

	public class Characters
	{
		readonly Range _range;

		internal Characters(Range range) { _range = range; }

		public int Count => _range.End - _range.Start;
		public Range First => new Range(_range.StoryOf, _range.Start, Math.Min(_range.Start + 1, _range.StoryOf.Text.Length));
		public Range Last => new Range(_range.StoryOf, Math.Max(_range.End - 1, 0), _range.End);
	}

	/// <summary>The range's Information[...] indexed property.</summary>
	public class RangeInformation
	{
		readonly Range _range;

		internal RangeInformation(Range range) { _range = range; }

		public object this[WdInformation type]
		{
			get
			{
				switch (type)
				{
					case WdInformation.wdWithInTable: return false; // the in-memory model holds no tables
					case WdInformation.wdInHeaderFooter: return _range.StoryType >= WdStoryType.wdEvenPagesHeaderStory && _range.StoryType <= WdStoryType.wdFirstPageFooterStory;
					// Word answers many other WdInformation types; this stub knows only the two
					// above and throws NotSupportedException for every other one.
					default: throw new NotSupportedException("The Word stand-in has no information of type " + type);
				}
			}
		}
	}

	public class Font
	{
		public WdColorIndex ColorIndex { get; set; }
		public WdColor Color { get; set; } = WdColor.wdColorAutomatic;
		public int Position { get; set; }
		public float Size { get; set; } = 11;
	}

	public class Range
	{
		int _start, _end;

		internal Range(Story story, int start, int end)
		{
			StoryOf = story;
			SetBounds(start, end);
			story.Track(this);
		}

		internal Story StoryOf { get; }
		internal int RawStart => _start;
		internal int RawEnd => _end;

		internal void SetBounds(int start, int end)
		{
			var length = StoryOf.Text.Length;
			_start = Math.Max(0, Math.Min(start, length));
			_end = Math.Max(_start, Math.Min(end, length));
		}

		public Application Application => StoryOf.Document.Application;
		public Document Document => StoryOf.Document;
		public int Start { get { return _start; } set { SetBounds(value, Math.Max(value, _end)); } }
		public int End { get { return _end; } set { SetBounds(Math.Min(_start, value), value); } }
		public WdStoryType StoryType => StoryOf.Type;
		public int StoryLength => StoryOf.Text.Length;

		public string Text
		{
			get { return StoryOf.Text.ToString(_start, _end - _start); }
			set
			{
				StoryOf.Replace(_start, _end, value, this);
				SetBounds(_start, _start + (value ?? string.Empty).Length);
			}
		}

		public Range FormattedText
		{
			get { return Duplicate; }
			// Only the plain text is copied, unlike Word, where setting FormattedText also carries
			// over the source range's character and paragraph formatting.
			set { Text = value.Text; }
		}

		public Range Duplicate => new Range(StoryOf, _start, _end);
		public Characters Characters => new Characters(this);
		public RangeInformation Information => new RangeInformation(this);
		/// <summary>
		/// Each Range object gets its own Font that is not tied to the text, so two ranges over the
		/// same characters do not share formatting, unlike Word, where Font reflects and changes
		/// the text's formatting.
		/// </summary>
		public Font Font { get; } = new Font();
		public int NoProofing { get; set; }
		Find _find;
		public Find Find => _find ?? (_find = new Find(this)); // one per range: its settings (Wrap) stay set, as Word's do

		public ContentControls ContentControls => new ContentControls(Document, this);
		public ContentControl ParentContentControl => Document.AllContentControls.Where(c => c.Live.StoryOf == StoryOf && c.Live.Start <= _start && c.Live.End >= _end && c.Live != this)
			.OrderBy(c => c.Live.End - c.Live.Start).FirstOrDefault();
		public Paragraphs Paragraphs => new Paragraphs(this);
		public Tables Tables => new Tables();
		public Rows Rows => new Rows();
		public Columns Columns => new Columns();
		public Cells Cells => new Cells();
		public InlineShapes InlineShapes => new InlineShapes(this);
		public ShapeRange ShapeRange => new ShapeRange();
		public Fields Fields => new Fields();

		/// <summary>The range's text as a minimal Word XML package.</summary>
		public string WordOpenXML
			=> "<?xml version=\"1.0\" standalone=\"yes\"?><pkg:package xmlns:pkg=\"http://schemas.microsoft.com/office/2006/xmlPackage\"><pkg:part pkg:name=\"/word/document.xml\"><pkg:xmlData>"
				+ "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>"
				+ string.Concat(Text.Split('\r').Select(p => "<w:p><w:r><w:t xml:space=\"preserve\">" + System.Security.SecurityElement.Escape(p) + "</w:t></w:r></w:p>"))
				+ "</w:body></w:document></pkg:xmlData></pkg:part></pkg:package>";

		public void Select() => Document.ActiveWindow.Selection.SetTo(StoryOf, _start, _end);

		public void WholeStory() => SetBounds(0, StoryOf.Text.Length);

		public void Collapse(ref object Direction) => Collapse(Direction);

		public void Collapse(object Direction = null)
		{
			if (Direction is WdCollapseDirection d && d == WdCollapseDirection.wdCollapseEnd)
				SetBounds(_end, _end);
			else
				SetBounds(_start, _start);
		}

		public int StartOf(object Unit = null, object Extend = null)
		{
			var old = _start;
			// Word moves to the start of the given unit and can extend the range; here only
			// wdStory moves anything, while any other unit and the Extend argument are ignored, so
			// the range just collapses at its start.
			if (Unit is WdUnits u && u == WdUnits.wdStory)
				SetBounds(0, 0);
			else
				SetBounds(_start, _start);
			return old - _start;
		}

		public int Delete() => Delete(null, null);

		public int Delete(ref object Unit, ref object Count) => Delete(Unit, Count);

		/// <summary>
		/// Unit and count are ignored: a collapsed range deletes the one character after it and any
		/// other range deletes its whole text, returning 1, whereas Word deletes Count units.
		/// </summary>
		int Delete(object unit, object count)
		{
			if (_start == _end)
			{
				if (_end >= StoryOf.Text.Length)
					return 0;
				_end++;
			}
			Text = string.Empty;
			return 1;
		}

		/// <summary>Collapses and moves by <paramref name="Count"/> characters; returns the units moved.</summary>
		public int Move(ref object Unit, ref object Count)
		{
			// Unit is ignored, so the move is always counted in characters, whereas Word moves by
			// words, paragraphs and so on as asked.
			var count = Count == null || Count == Type.Missing ? 1 : Convert.ToInt32(Count);
			var origin = count >= 0 ? _end : _start;
			var target = Math.Max(0, Math.Min(StoryOf.Text.Length, origin + count));
			SetBounds(target, target);
			return target - origin;
		}

		/// <summary>Collapses at the next character of <paramref name="Cset"/> after the range; 0 when there is none.</summary>
		public int MoveUntil(object Cset, object Count = null)
		{
			var set = Convert.ToString(Cset);
			for (var i = _end; i < StoryOf.Text.Length; i++)
				if (set.IndexOf(StoryOf.Text[i]) >= 0)
				{
					var moved = i - _end + 1;
					SetBounds(i, i);
					return moved;
				}
			return 0;
		}

		/// <summary>Moves the start over characters of <paramref name="Cset"/>, backwards when Count is negative; returns how many characters it moved.</summary>
		public int MoveStartWhile(object Cset, object Count = null)
		{
			var set = Convert.ToString(Cset);
			var backward = Count != null && Count != Type.Missing && Convert.ToInt64(Count) < 0;
			var start = _start;
			if (backward)
				while (start > 0 && set.IndexOf(StoryOf.Text[start - 1]) >= 0) start--;
			else
				while (start < _end && set.IndexOf(StoryOf.Text[start]) >= 0) start++;
			var moved = Math.Abs(start - _start);
			SetBounds(start, _end);
			return moved;
		}

		public void InsertAfter(string Text)
		{
			StoryOf.Replace(_end, _end, Text, this);
			SetBounds(_start, _end + (Text ?? string.Empty).Length);
		}

		public void InsertBefore(string Text)
		{
			StoryOf.Replace(_start, _start, Text, this);
			SetBounds(_start, _end + (Text ?? string.Empty).Length);
		}
	}

	public class Find
	{
		readonly Range _range;

		internal Find(Range range) { _range = range; }

		public WdFindWrap Wrap { get; set; } = WdFindWrap.wdFindStop;

		/// <summary>Finds the text after the range (wrapping to the start with wdFindContinue) and moves the range onto it.</summary>
		public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
			object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
			object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
			object MatchAlefHamza = null, object MatchControl = null)
		{
			// Only FindText and MatchCase are used. Wrap comes from the Wrap property rather than
			// the argument, and Forward, MatchWholeWord, MatchWildcards, ReplaceWith and Replace
			// are ignored, so no text is ever replaced, where Word honors all of these.
			var text = Convert.ToString(FindText);
			if (string.IsNullOrEmpty(text))
				return false;
			var comparison = MatchCase is bool b && b ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			var story = _range.StoryOf.Text.ToString();
			var index = story.IndexOf(text, _range.End, comparison);
			if (index < 0 && this.Wrap == WdFindWrap.wdFindContinue)
				index = story.IndexOf(text, 0, comparison);
			if (index < 0)
				return false;
			if (_range is Selection selection)
				selection.SetTo(_range.StoryOf, index, index + text.Length);
			else
				_range.SetBounds(index, index + text.Length);
			return true;
		}
	}

	/// <summary>The window's selection: a range that can move to another story.</summary>
	public class Selection : Range
	{
		internal Selection(Story story) : base(story, 0, 0) { }

		internal void SetTo(Story story, int start, int end)
		{
			if (story != StoryOf)
				throw new NotSupportedException("The Word stand-in keeps the selection in the main story.");
			var left = ParentContentControl;
			SetBounds(start, end);
			var entered = ParentContentControl;
			if (left != entered)
			{
				if (left != null) left.Document.RaiseContentControlOnExit(left);
				if (entered != null) entered.Document.RaiseContentControlOnEnter(entered);
			}
			Document.Application.RaiseSelectionChange(this);
		}

		public Range Range => new Range(StoryOf, Start, End);

		/// <summary>The in-memory model holds no tables, so there is none to split.</summary>
		public void SplitTable() => throw new InvalidOperationException("The selection is not in a table.");
	}
}
