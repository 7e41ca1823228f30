/*
 * Wraps a Word range so callers can list the template fields held in its content controls, test
 * whether the range opens with a field, and create sub-ranges that share the same field repository
 * and template model. Each control is resolved to a field by the template model against the
 * repository, which must be non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.WordInterface {
	internal class DocxRangeModel : RangeModelBase, ITextRange {
		private IDocxFieldRepository _templateFields;
		private IDocxTemplateModel _templateModel;

		internal DocxRangeModel(IWordRange range, IDocxFieldRepository templateFields, IDocxTemplateModel templateModel)
			: base(range) {
			_templateFields = templateFields ?? throw new ArgumentNullException("templateFields");
			_templateModel = templateModel;
		}

		public List<Field> Fields {
			get {
				var fields = new List<Field>();
				var contentControls = Range.ContentControls.Cast<IWordContentControl>().ToList();
				int i = contentControls.Count();
				int j = 0;
				foreach (var control in contentControls) {
					// Only the first and last controls are tested against the range bounds, and
					// every control between them is kept; with three controls, index 1 is always
					// included.
					if (j == 0 && RangeBoundsControl(control) || (0 < j && j < i - 1) || (j == i - 1 && RangeBoundsControl(control))) {
						var @field = _templateModel.GetAndUpdateField(control, _templateFields);
						if (@field != null) {
							fields.Add(@field);
						}
					}
					j += 1;
				}
				return fields;
			}
		}

		private bool RangeBoundsControl(IWordContentControl control) {
			// Strict comparisons exclude a control that starts exactly at Start or ends exactly at
			// End.
			return this.Start < control.Range.Start && control.Range.End < this.End;
		}


		/// <summary>
		/// Unlike Fields, no bounds test is applied to any control.
		/// </summary>
		public List<Field> AllFields {
			get {
				return Range.ContentControls.Cast<IWordContentControl>().Select(c =>
				{
					return _templateModel.GetAndUpdateField(c, _templateFields);
				}).Where(f => f != null).ToList();
			}
		}


		public bool StartsWithField() {
			if (Fields.Count > 0) {
				var firstField = Fields[0];
				if (_templateFields.TryGetContentControl(firstField.ID, out IWordContentControl control)) {
					var firstFieldRange = control.Range;
					if (firstFieldRange != null) {
						var fieldStart = firstFieldRange.Start;
						// Matches only when the first field's control starts exactly one position
						// after this range's start.
						if (Start == fieldStart - 1)
							return true;
					}
				}
			}
			return false;
		}

		public ITextRange CreateNewRange(int start, int end) {
			// Moves a duplicate, so this range's own bounds stay unchanged.
			var duplicateRange = Range.Duplicate;
			duplicateRange.Start = start;
			duplicateRange.End = end;
			return new DocxRangeModel(duplicateRange, _templateFields, _templateModel);
		}

		public ITextRange CreateNewEmptyRange(int start) {
			return CreateNewRange(start, start);
		}
	}
}
