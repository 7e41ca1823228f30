/*
 * Wraps a field placeholder inside a WPF flow document: an italic Consolas begin marker, a bold
 * run holding the field's text, and an italic Consolas end marker, with each marker hosted in an
 * InlineUIContainer. The static factories either build these three inlines or adopt existing ones,
 * and keep references to them. Every later query therefore reads live TextPointers from the
 * elements rather than stored offsets, so results follow edits. The position queries return false
 * when pointers belong to different documents or a pointer call throws; IsOrphaned returns true in
 * those cases instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace EvmeDex.Platform.Controls {
	public class FieldTextContent {
		/// <summary>
		/// Assigned as the Name of the begin and end marker TextBlocks, so every factory tags the
		/// markers the same way.
		/// </summary>
		public const string BeginFieldElementName	= "HDBeginFieldElement";
		public const string EndFieldElementName		= "HDEndFieldElement";

		/// <summary>
		/// Span(start, end) wraps the existing content between the two pointers in a new span. The
		/// markers and bold run are then appended to that span's Inlines, so they follow whatever
		/// content was wrapped.
		/// </summary>
		public static FieldTextContent CreateFieldTextContent(string fieldText, string beginField, string endField, TextPointer start, TextPointer end) {
			var paragraph = new Span(start, end);
			var fieldTextRun = new Run(fieldText);
			var beginFieldInlineUIContainer = new InlineUIContainer(new TextBlock(new Italic(new Run(beginField))) { Name = BeginFieldElementName, FontFamily = new System.Windows.Media.FontFamily("Consolas") });
			paragraph.Inlines.Add(beginFieldInlineUIContainer);
			Inline fieldInline = new Bold(fieldTextRun);
			paragraph.Inlines.Add(fieldInline);
			var endFieldInlineUIContainer = new InlineUIContainer(new TextBlock(new Italic(new Run(endField))) { Name = EndFieldElementName, FontFamily = new System.Windows.Media.FontFamily("Consolas") });
			paragraph.Inlines.Add(endFieldInlineUIContainer);
			// The cast holds because fieldInline was created as a Bold three lines earlier.
			return new FieldTextContent((Bold)fieldInline, fieldTextRun, beginFieldInlineUIContainer, endFieldInlineUIContainer);
		}

		/// <summary>
		/// Builds the same structure in a detached Span and appends it to the end of inlines. The
		/// field's pointers only have a document once that collection belongs to one.
		/// </summary>
		public static FieldTextContent CreateAppendFieldTextContent(string fieldText, string beginField, string endField, InlineCollection inlines) {
			var paragraph = new Span();
			var fieldTextRun = new Run(fieldText);
			var beginFieldInlineUIContainer = new InlineUIContainer(new TextBlock(new Italic(new Run(beginField))) { Name = BeginFieldElementName, FontFamily = new System.Windows.Media.FontFamily("Consolas") });
			paragraph.Inlines.Add(beginFieldInlineUIContainer);
			Inline fieldInline = new Bold(fieldTextRun);
			paragraph.Inlines.Add(fieldInline);
			var endFieldInlineUIContainer = new InlineUIContainer(new TextBlock(new Italic(new Run(endField))) { Name = EndFieldElementName, FontFamily = new System.Windows.Media.FontFamily("Consolas") });
			paragraph.Inlines.Add(endFieldInlineUIContainer);
			inlines.Add(paragraph);
			return new FieldTextContent((Bold)fieldInline, fieldTextRun, beginFieldInlineUIContainer, endFieldInlineUIContainer);
		}

		/// <summary>
		/// Adopts a field already present in a document. A Bold holding exactly one Run keeps that
		/// run. Any other content is flattened into a single new Run of its plain text: a Bold
		/// holding "ab" plus an Italic "c" becomes one Run "abc", and the nested formatting is
		/// lost.
		/// </summary>
		public static FieldTextContent CreateFromExistingElements(Bold fieldInline, InlineUIContainer fieldBeginTag, InlineUIContainer fieldEndTag) {
			Run fieldRun;

			if (fieldInline.Inlines.Count == 1 && fieldInline.Inlines.FirstInline is Run run) {
				fieldRun = run;
			} else {
				var range = new TextRange(fieldInline.ContentStart, fieldInline.ContentEnd);
				fieldRun = new Run(range.Text);
				fieldInline.Inlines.Clear();
				fieldInline.Inlines.Add(fieldRun);
			}

			return new FieldTextContent(fieldInline, fieldRun, fieldBeginTag, fieldEndTag);
		}

		/// <summary>
		/// Private, so instances come only from the factories. The parameters are typed as Inline,
		/// so nothing here checks which element kinds are passed.
		/// </summary>
		private FieldTextContent(Inline fieldInline, Run fieldTextRun, Inline fieldBeginTag, Inline fieldEndTag) {
			_fieldInline = fieldInline;
			_fieldBeginTag = fieldBeginTag;
			_fieldEndTag = fieldEndTag;
			_fieldTextRun = fieldTextRun;
		}

		public event System.EventHandler FieldContentChanged;

		/// <summary>
		/// Each read builds a new TextRange from the elements' current positions. Range runs from
		/// outside the begin marker to outside the end marker. InnerRange covers the bold element
		/// including its own edges. ContentRange covers only the run's characters.
		/// </summary>
		public TextRange Range => new TextRange(_fieldBeginTag.ElementStart, _fieldEndTag.ElementEnd);
		public TextRange InnerRange => new TextRange(_fieldInline.ElementStart, _fieldInline.ElementEnd);
		public TextRange ContentRange => new TextRange(_fieldTextRun.ContentStart, _fieldTextRun.ContentEnd);

		public string FieldText {
			get { return _fieldTextRun.Text; }
			set {
				// The comparison stops the event for a no-op assignment: setting "Name" when the
				// run already reads "Name" raises nothing.
				if (_fieldTextRun.Text != value) {
					_fieldTextRun.Text = value;
					RaiseFieldTextChanged();
				}
			}
		}

		/// <summary>
		/// True when range encloses the whole field, with both edges inclusive. Only range.Start is
		/// checked for document membership; a throw from the End comparison is swallowed and yields
		/// false.
		/// </summary>
		public bool IsContainedWithinRange(TextRange range) {
			try {
				if (range.Start.IsInSameDocument(_fieldBeginTag.ElementStart)) {
					int startCompare = range.Start.CompareTo(_fieldBeginTag.ElementStart);
					int endCompare = range.End.CompareTo(_fieldEndTag.ElementEnd);
					return startCompare <= 0 && endCompare >= 0;
				}
			} catch { }

			return false;
		}

		/// <summary>
		/// Returns false only when the begin marker, the bold and the end marker all share start's
		/// document. Any other outcome, including an exception, reports the field as orphaned.
		/// </summary>
		public bool IsOrphaned(TextPointer start) {
			try {
				if (_fieldBeginTag.ElementStart.IsInSameDocument(start) && _fieldInline.ElementStart.IsInSameDocument(start) && _fieldEndTag.ElementStart.IsInSameDocument(start)) {
					return false;
				}
			} catch { }
			return true;
		}

		/// <summary>
		/// The reverse of IsContainedWithinRange: the field encloses range, with inclusive edges.
		/// </summary>
		public bool ContainsRange(TextRange range) {
			try {
				if (!range.Start.IsInSameDocument(_fieldBeginTag.ElementStart) || !range.End.IsInSameDocument(_fieldEndTag.ElementEnd)) {
					return false;
				}
				return _fieldBeginTag.ElementStart.CompareTo(range.Start) <= 0 && 0 <= _fieldEndTag.ElementEnd.CompareTo(range.End);
			} catch { }
			return false;
		}

		/// <summary>
		/// Strict form of ContainsRange: a range starting exactly at the begin marker's start is
		/// contained but not fully contained.
		/// </summary>
		public bool FullyContainsRange(TextRange range) {
			try {
				if (!range.Start.IsInSameDocument(_fieldBeginTag.ElementStart) || !range.End.IsInSameDocument(_fieldEndTag.ElementEnd)) {
					return false;
				}
				return _fieldBeginTag.ElementStart.CompareTo(range.Start) < 0 && 0 < _fieldEndTag.ElementEnd.CompareTo(range.End);
			} catch { }
			return false;
		}
		/// <summary>
		/// Both edges are exclusive, so a pointer exactly at the begin marker's start or the end
		/// marker's end counts as outside.
		/// </summary>
		public bool ContainsTextPosition(TextPointer pointer) {
			try {
				if (!pointer.IsInSameDocument(_fieldBeginTag.ElementStart) || !pointer.IsInSameDocument(_fieldEndTag.ElementEnd)) {
					return false;
				}
				if (_fieldBeginTag.ElementStart.CompareTo(pointer) < 0 && pointer.CompareTo(_fieldEndTag.ElementEnd) < 0) {
					return true;
				}
			} catch { }
			return false;
		}

		/// <summary>
		/// True when the whole field lies strictly before p. AtOrBeforeTextPosition also accepts p
		/// sitting exactly at the end marker's end.
		/// </summary>
		public bool PrecedesTextPosition(TextPointer p) {
			try {
				if (!p.IsInSameDocument(_fieldEndTag.ElementEnd)) {
					return false;
				}
				if (_fieldEndTag.ElementEnd.CompareTo(p) < 0) {
					return true;
				}
			} catch { }
			return false;
		}

		public bool AtOrBeforeTextPosition(TextPointer p) {
			try {
				if (!p.IsInSameDocument(_fieldEndTag.ElementEnd)) {
					return false;
				}
				if (_fieldEndTag.ElementEnd.CompareTo(p) <= 0) {
					return true;
				}
			} catch { }
			return false;
		}

		/// <summary>
		/// True when the whole field lies strictly after p, judged by the begin marker's start.
		/// AtOrAfterTextPosition also accepts equality.
		/// </summary>
		public bool PostcedesTextPosition(TextPointer p) {
			try {
				if (!p.IsInSameDocument(_fieldEndTag.ElementStart)) {
					return false;
				}
				if (_fieldBeginTag.ElementStart.CompareTo(p) > 0) {
					return true;
				}
			} catch { }
			return false;
		}

		public bool AtOrAfterTextPosition(TextPointer p) {
			try {
				if (!p.IsInSameDocument(_fieldEndTag.ElementStart)) {
					return false;
				}
				if (_fieldBeginTag.ElementStart.CompareTo(p) >= 0) {
					return true;
				}
			} catch { }
			return false;
		}

		/// <summary>
		/// Inclusive span between the inner edges of the markers: from just after the begin marker
		/// to just before the end marker, which takes in the bold element's outer edges.
		/// </summary>
		public bool IsWithinBoundaries(TextPointer pointer) {
			try {
				if (!pointer.IsInSameDocument(_fieldBeginTag.ElementEnd) || !pointer.IsInSameDocument(_fieldEndTag.ElementStart)) {
					return false;
				}
				if (_fieldBeginTag.ElementEnd.CompareTo(pointer) <= 0 && pointer.CompareTo(_fieldEndTag.ElementStart) <= 0) {
					return true;
				}
			} catch { }
			return false;
		}

		/// <summary>
		/// True when pointer is at the begin marker's start, or before it with no caret stop in
		/// between. WPF's CompareTo returns -1, 0 or 1, so -1 means pointer lies past the marker's
		/// start. p0 is the nearest insertion position backward from the marker. A pointer that is
		/// itself an insertion position adjoins if it lies at or after p0. Otherwise it is moved
		/// forward to its next insertion position, which must land exactly on p0.
		/// </summary>
		public bool IsAdjoiningForward(TextPointer pointer) {
			try {
				if (!pointer.IsInSameDocument(_fieldBeginTag.ElementStart)) {
					return false;
				}
				var compareResult = _fieldBeginTag.ElementStart.CompareTo(pointer);
				if (compareResult == 0) {
					return true;
				}
				if (compareResult == -1) {
					return false;
				}
				var p0 = _fieldBeginTag.ElementStart.GetInsertionPosition(LogicalDirection.Backward);
				if (pointer.IsAtInsertionPosition) {
					return p0.CompareTo(pointer) <= 0;
				}
				var p1 = pointer.GetInsertionPosition(LogicalDirection.Forward);
				return p0.CompareTo(p1) == 0;
			} catch { }
			return false;
		}

		/// <summary>
		/// Mirror of IsAdjoiningForward at the end marker. Here a pointer that is an insertion
		/// position must equal p0 exactly, whereas the forward check accepts anything from p0 up to
		/// the marker.
		/// </summary>
		public bool IsAdjoiningBackward(TextPointer pointer) {
			try {
				if (!pointer.IsInSameDocument(_fieldEndTag.ElementEnd)) {
					return false;
				}
				var compareResult = _fieldEndTag.ElementEnd.CompareTo(pointer);
				if (compareResult == 0) {
					return true;
				}
				if (compareResult == 1) {
					return false;
				}
				var p0 = _fieldEndTag.ElementEnd.GetInsertionPosition(LogicalDirection.Forward);
				if (pointer.IsAtInsertionPosition) {
					return p0.CompareTo(pointer) == 0;
				}
				var p1 = pointer.GetInsertionPosition(LogicalDirection.Backward);
				return p0.CompareTo(p1) == 0;
			} catch { }
			return false;
		}

		/// <summary>
		/// Internal, so other code in the assembly can raise the event after changing the run
		/// without going through FieldText.
		/// </summary>
		internal void RaiseFieldTextChanged() {
			FieldContentChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Orders fields by the end of their end markers. A pair in different documents compares as
		/// -1 whatever the argument order.
		/// </summary>
		public static IComparer<FieldTextContent> TextRangeEndComparer { get; } = new FieldTextContentComparer((a,b) => a._fieldEndTag.ElementEnd.IsInSameDocument(b._fieldEndTag.ElementEnd) ? a._fieldEndTag.ElementEnd.CompareTo(b._fieldEndTag.ElementEnd) : -1);

		private Inline _fieldInline;
		private Inline _fieldBeginTag;
		private Inline _fieldEndTag;
		private Run _fieldTextRun;

		/// <summary>
		/// Adapts a comparison delegate to IComparer. A null delegate is rejected at construction.
		/// </summary>
		private class FieldTextContentComparer : IComparer<FieldTextContent> {
			public FieldTextContentComparer(Func<FieldTextContent, FieldTextContent, int> comparison) {
				_comparison = comparison ?? throw new ArgumentNullException(nameof(comparison));
			}
			public int Compare(FieldTextContent x, FieldTextContent y) => _comparison(x, y);
			private Func<FieldTextContent, FieldTextContent, int> _comparison;
		}
	}
}
