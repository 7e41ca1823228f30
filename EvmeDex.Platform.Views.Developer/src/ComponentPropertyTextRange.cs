/*
 * Wraps a WPF TextRange from a template's document and presents it as offsets, text and fields.
 * Start, End and document length are all measured from the document start with
 * GetOffsetToPosition, which counts symbols, so formatting element boundaries count as well as
 * characters. New ranges are built on the same template, and field lookups are passed back to that
 * template.
 */
using System;
using EvmeDex.Platform.Controls;
using System.Linq;
using System.Windows.Documents;
using EvmeDex.Platform.Parser.Fields;
using System.Collections.Generic;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer {

	/// <summary>
	/// A range of a template document, specified by start and end positions.
	/// </summary>
	public class ComponentPropertyTextRange : ITextRange {

		private ComponentPropertyTemplateModel _template;
		private TextRange _range;
		private PlainTextDocument _document;

		public ComponentPropertyTextRange(TextRange range, ComponentPropertyTemplateModel template) {

			if (template == null) {
				throw new ArgumentNullException("template");
			}

			if (range == null) {
				throw new ArgumentNullException("range");
			}

			_range = range;
			_template = template;
			_document = _template.Document;

		}

		public TextRange Range {
			get { return _range; }
		}

		public int Start {
			get {
				return _range.Start.DocumentStart.GetOffsetToPosition(_range.Start);
			}
		}

		public int End {
			get {
				return _range.Start.DocumentStart.GetOffsetToPosition(_range.End);
			}
		}

		public string Text {
			get {
				return _range.Text;
			}
		}

		public bool StartsWithField() {
			// True when any field of the template's document reports that it adjoins this range's
			// start going forward.
			return _template.Document.Fields.FirstOrDefault(f => f.IsAdjoiningForward(_range.Start)) != null;
		}

		public void Select() {
			_template.Document.Select(_range);
		}

		public void Delete() {
			// Setting Text to empty removes the range's content from the underlying document.
			_range.Text = String.Empty;
		}

		public ITextRange CreateNewRange(int start, int end) {

			// Offsets are clamped to the document, e.g. start -3 and end 500 in a 120-symbol
			// document become 0 and 120.
			if (start < 0) {
				start = 0;
			}

			int docLength = _range.Start.DocumentStart.GetOffsetToPosition(_range.End.DocumentEnd);

			if (end > docLength) {
				end = docLength;
			}

			return new ComponentPropertyTextRange(new TextRange(_range.Start.DocumentStart.GetPositionAtOffset(start),
																_range.Start.DocumentStart.GetPositionAtOffset(end)), _template);
		}

		public ITextRange CreateNewEmptyRange(int start) {
			return this.CreateNewRange(start, start);
		}

		public List<Field> Fields {
			get {
				return _template.GetFieldsInRange(this);
			}
		}

		/// <summary>
		/// Checks whether this range comes from the specified template
		/// </summary>
		public bool IsInTemplate(ComponentPropertyTemplateModel template) {
			// Compares by reference, so an equal but separate template instance gives false.
			return _template == template;
		}

	}

}
