using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EvmeDex.Platform.FormProc;

namespace EvmeDex.Platform.Controls {
	/// <summary>
	/// Converts between a FlowDocument and flat template text in which fields sit between a begin
	/// and an end marker character. A begin marker that is literal text is written doubled and read
	/// back as one.
	/// </summary>
	public class PlainTextDocumentFormatter : ITextTemplateFormatter {

		/// <summary>
		/// Stays null with the parameterless constructor; SetContent and InsertTextFragment then
		/// create a default factory the first time they run.
		/// </summary>
		private IFormProcFactory _formProcFactory;

		#region Constructors
		public PlainTextDocumentFormatter() {
		}

		public PlainTextDocumentFormatter(IFormProcFactory factory) {
			_formProcFactory = factory;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Literal occurrences of this character are escaped by doubling. For example, text holding
		/// one such character is emitted as two and collapsed back to one on input.
		/// </summary>
		static protected readonly string _BeginField = '\xAB'.ToString();
		static protected readonly string _EndField = '\xBB'.ToString();

		public string BeginField {
			get { return _BeginField; }
		}

		public string EndField {
			get { return _EndField; }
		}

		#endregion

		#region GetText
		public string GetText(FlowDocument document) {
			if (document == null) {
				throw new ArgumentNullException("document");
			}
			return ConstructText(document);
		}

		/// <summary>
		/// Walks the range one position at a time. Plain text between fields is copied through
		/// TextRange.Text with begin markers doubled, while each recognised field is rebuilt from
		/// its Bold content between the markers.
		/// </summary>
		public string GetTextFragment(TextRange range) {
			if (range == null) {
				throw new ArgumentNullException("range");
			}

			if (range.IsEmpty) {
				return string.Empty;
			}

			var start = range.Start;
			var end = range.End;
			var sb = new StringBuilder();
			var currentPosition = start;
			while (currentPosition.GetOffsetToPosition(end) > 0) {
				var elementUI = currentPosition.GetAdjacentElement(System.Windows.Documents.LogicalDirection.Forward)
					as InlineUIContainer;
				if (elementUI != null) {
					// Flushes the plain text gathered since the last field before the field itself
					// is appended, which keeps the output in document order.
					if (currentPosition.CompareTo(start) > 0) {
						var currentFragment = new TextRange(start, currentPosition);
						sb.Append(currentFragment.Text.Replace(_BeginField, _BeginField + _BeginField));
					}
					// Moves start past the whole field so its visual elements are not copied again
					// as plain text with the next fragment.
					start = currentPosition = ProcessInlineUIContainer(elementUI,
						(fieldBold, fieldStartElement, fieldEndElement) => {
							sb.Append(_BeginField);
							BuildInlineCollection(sb, fieldBold.Inlines);
							sb.Append(_EndField);
						});
				}
				currentPosition = currentPosition.GetPositionAtOffset(1, System.Windows.Documents.LogicalDirection.Forward);
			}
			// Copies whatever plain text follows the last field up to the end of the range.
			if (currentPosition.CompareTo(start) > 0) {
				var currentFragment = new TextRange(start, currentPosition);
				sb.Append(currentFragment.Text.Replace(_BeginField, _BeginField + _BeginField));
			}
			return sb.ToString();
		}
		#endregion

		#region SetContent
		/// <summary>
		/// Replaces the whole document and the fields collection with content parsed from
		/// documentText. Text between fields becomes paragraphs split on newlines, and each field
		/// is appended to the current paragraph.
		/// </summary>
		public void SetContent(FlowDocument document, ICollection<FieldTextContent> fields,
			string documentText) {

			if (document == null) {
				throw new ArgumentNullException("document");
			}

			if (fields == null) {
				throw new ArgumentNullException("fields");
			}

			if (documentText == null) {
				throw new ArgumentNullException("documentText");
			}

			if (_formProcFactory == null) {
				_formProcFactory = CFormProcFactory.CreateFormProcFactory();
			}
			using (var fp = _formProcFactory.CreateFormProcFromString(documentText, false)) {
				if (fp == null) {
					throw new InvalidOperationException();
				}

				// Clears existing text through a TextRange before the blocks are removed; the
				// assignment is skipped when the document is already empty.
				var range = new TextRange(document.ContentStart, document.ContentEnd);
				if (range.Text != string.Empty) {
					range.Text = string.Empty;
				}

				document.Blocks.Clear();
				var p = new Paragraph();
				document.Blocks.Add(p);

				fields.Clear();
				IFormMarker pos = null;
				try {
					// The marker records where the current plain-text segment began. It is
					// released in the finally block even when parsing throws.
					pos = fp.AllocMarker();
					fp.GetPos(pos);
					while (fp.GetNextField()) {
						string text;
						fp.ReadTextFromPosToCurPos(out text, pos);

						// Passed by ref because a newline in the text starts a new paragraph, and
						// the next field must go into that last paragraph.
						InsertPlainTextContent(text, document.Blocks,  ref p);
						string fieldText;
						if (fp.GetFieldText(out fieldText)) {
							var fieldTextContent = FieldTextContent.CreateAppendFieldTextContent(
								fieldText, BeginField, EndField, p.Inlines);
							fields.Add(fieldTextContent);
							fp.MoveToFieldEnd();
						}
						// Resets the segment start to the current position, so the next read
						// returns only the text after this field.
						fp.GetPos(pos);
					}
					string remainingText;
					fp.ReadTextFromPosToCurPos(out remainingText, pos);
					InsertPlainTextContent(remainingText, document.Blocks, ref p);
				} finally {
					if (pos != null) {
						fp.FreeMarker(pos);
					}
				}
			}
		}

		#endregion 

		#region InsertTextFragment
		/// <summary>
		/// Replaces the range's text with parsed template text and returns the pointer just after
		/// the last inserted content. Fields are built at the moving insertion point and handed to
		/// addAction, which receives the field and that point.
		/// </summary>
		public TextPointer InsertTextFragment(TextRange range, Action<FieldTextContent, TextPointer> addAction, string text) {
			if (_formProcFactory == null) {
				_formProcFactory = CFormProcFactory.CreateFormProcFactory();
			}
			using (var fp = _formProcFactory.CreateFormProcFromString(text, false)) {
				if (fp == null) {
					throw new InvalidOperationException();
				}

				if (!range.IsEmpty) {
					range.Text = string.Empty;
				}
				var lastPoint = range.Start;

				IFormMarker pos = null;
				try {
					pos = fp.AllocMarker();
					fp.GetPos(pos);
					while (fp.GetNextField()) {
						string richText;
						fp.ReadTextFromPosToCurPos(out richText, pos);
						if (!string.IsNullOrEmpty(richText)) {
							lastPoint = InsertNonFieldText(lastPoint, richText);
						}
						string fieldText;
						if (fp.GetFieldText(out fieldText)) {
							var fieldTextContent = FieldTextContent.CreateFieldTextContent(
								fieldText, BeginField, EndField, lastPoint, lastPoint);
							addAction(fieldTextContent, lastPoint);
							// Continues insertion after the field, so later text and fields follow
							// it rather than landing before it.
							lastPoint = fieldTextContent.Range.End;
						}
						fp.MoveToFieldEnd();
						fp.GetPos(pos);
					}
					fp.ReadTextFromPosToCurPos(out text, pos);
					if (!string.IsNullOrEmpty(text)) {
						lastPoint = InsertNonFieldText(lastPoint, text);
					}
				} finally {
					if (pos != null) {
						fp.FreeMarker(pos);
					}
				}
				return lastPoint;
			}
		}

		private TextPointer InsertNonFieldText(TextPointer position, string text) {
			// Collapses escaped begin markers. The run is wrapped in a Span created at the
			// position, and the Span's end is returned as the next insertion point.
			var run = new Run(text.Replace(_BeginField + _BeginField, _BeginField));
			var span = new Span(position, position) { Inlines = { run } };
			return span.ElementEnd;
		}

		#endregion


		#region InsertPlainTextContent
		/// <summary>
		/// An empty segment still adds an empty Span, so the paragraph always receives an inline
		/// for it.
		/// </summary>
		private void InsertPlainTextContent(string text, BlockCollection blocks, ref Paragraph paragraph) {
			if (string.IsNullOrEmpty(text)) {
				paragraph.Inlines.Add(new Span());
				return;
			}
			text = text.Replace(_BeginField + _BeginField, _BeginField);
			var i = 0;
			// Each newline closes the current paragraph and opens a new one. For example, with a
			// two-character newline, "a⏎b" gives j=1, so "a" goes into the current paragraph; i
			// becomes 3 and no further newline is found, so "b" goes into the new paragraph. Text
			// ending in a newline leaves the new paragraph empty.
			for (var j = text.IndexOf(Environment.NewLine); j >= 0 && i < text.Length; i = j + Environment.NewLine.Length, j = text.IndexOf(Environment.NewLine, i)) {
				var str = text.Substring(i, j - i);
				paragraph.Inlines.Add(new Span(new Run(str)));
				paragraph = new Paragraph();
				blocks.Add(paragraph);
			}
			if (i < text.Length) {
				var str = text.Substring(i);
				paragraph.Inlines.Add(new Span(new Run(str)));
			}
		}
		#endregion

		#region ScanForNewFields
		/// <summary>
		/// Reports each complete field element triple between start and end. Only triples accepted
		/// by shouldCreate become FieldTextContent objects passed to addAction.
		/// </summary>
		public void ScanForNewFields(TextPointer start, TextPointer end, Func<TextRange, bool> shouldCreate,
			Action<FieldTextContent, TextRange> addAction) {

			TextPointer currentPosition = start;
			while (currentPosition.GetOffsetToPosition(end) > 0) {
				var elementUI =
					currentPosition.GetAdjacentElement(System.Windows.Documents.LogicalDirection.Forward)
						as InlineUIContainer;
				if (elementUI != null) {
					currentPosition = ProcessInlineUIContainer(elementUI,
						(fieldBold, fieldStartElement, fieldEndElement) => {
							var range = new TextRange(fieldStartElement.ElementStart, fieldEndElement.ElementEnd);
							if (shouldCreate(range)) {
								var fieldTextContent = FieldTextContent.CreateFromExistingElements(fieldBold,
									fieldStartElement, fieldEndElement);
								addAction(fieldTextContent, range);
							}
						});
				}
				currentPosition = currentPosition.GetPositionAtOffset(1, System.Windows.Documents.LogicalDirection.Forward);
			}
		}

		/// <summary>
		/// Recognises a field as a begin container, then a Bold, then an end container, identified
		/// by TextBlock names. The callback runs only when all three match. The return value is the
		/// end of the furthest element checked, so the caller can skip over it.
		/// </summary>
		private TextPointer ProcessInlineUIContainer(InlineUIContainer element, Action<Bold, InlineUIContainer, InlineUIContainer> processElement) {
			var elementEnd = element.ElementEnd;
			var textBlock = element.Child as TextBlock;
			if (textBlock == null || textBlock.Name != "HDBeginFieldElement") return elementEnd;
			var startInline = element;
			var bold = element.NextInline as Bold;
			if (bold == null) return elementEnd;
			elementEnd = bold.ElementEnd;
			var endInline = bold.NextInline as InlineUIContainer;
			if (endInline == null) return elementEnd;
			elementEnd = endInline.ElementEnd;
			textBlock = endInline.Child as TextBlock;
			if (textBlock == null || textBlock.Name != "HDEndFieldElement") return elementEnd;
			processElement(bold, startInline, endInline);
			return elementEnd;
		}
		#endregion

		#region CreateFieldTextContent
		public FieldTextContent CreateFieldTextContent(string fieldText, TextRange range) {
			return FieldTextContent.CreateFieldTextContent(
				fieldText, BeginField, EndField, range.Start, range.End);
		}
		#endregion

		#region Private methods
		private static string ConstructText(FlowDocument document) {
			var sb = new StringBuilder();
			BuildBlockCollection(sb, document.Blocks, true);
			return sb.ToString();
		}

		/// <summary>
		/// isFirst suppresses the line break before the first paragraph. A nested section receives
		/// it by value, so afterwards it is cleared only if that section actually contained a
		/// paragraph. For example, an empty section followed by a paragraph adds no leading
		/// newline.
		/// </summary>
		private static void BuildBlockCollection(StringBuilder sb, BlockCollection blocks, bool isFirst) {
			foreach (var block in blocks) {
				if (block is Paragraph) {
					if (!isFirst) {
						sb.AppendLine();
					}
					else {
						isFirst = false;
					}
					BuildInlineCollection(sb, (block as Paragraph).Inlines);
				}
				else if (block is Section) {
					BuildBlockCollection(sb, (block as Section).Blocks, isFirst);
					isFirst = isFirst && !HasParagraph((block as Section).Blocks);
				}
			}
		}

		private static bool HasParagraph(BlockCollection blocks) {
			foreach (var block in blocks) {
				if (block is Paragraph) {
					return true;
				}
				if (block is Section && HasParagraph((block as Section).Blocks)) {
					return true;
				}
			}
			return false;
		}

		private static void BuildInlineCollection(StringBuilder sb, InlineCollection inlines) {
			foreach (var inline in inlines) {
				if (inline is Run) {
					// Doubles begin markers in literal text so they cannot be mistaken for field
					// starts when the text is parsed again.
					var text = (inline as Run).Text.Replace(_BeginField, _BeginField + _BeginField);
					sb.Append(text);
				}
				else if (inline is InlineUIContainer) {
					BuildInlineUIContainer(sb, inline as InlineUIContainer);
				}
				else if (inline is Span) {
					BuildInlineCollection(sb, (inline as Span).Inlines);
				}
				else if (inline is LineBreak) {
					sb.AppendLine();
				}
			}
		}

		/// <summary>
		/// Only the field marker containers produce output. Any other inline UI container
		/// contributes nothing to the text.
		/// </summary>
		private static void BuildInlineUIContainer(StringBuilder sb, InlineUIContainer container) {
			var tb = container.Child as TextBlock;
			if (tb == null) {
				return;
			}
			if (tb.Name == "HDBeginFieldElement") {
				sb.Append(_BeginField);
			}
			else if (tb.Name == "HDEndFieldElement") {
				sb.Append(_EndField);
			}
		}

		#endregion
	}
}
