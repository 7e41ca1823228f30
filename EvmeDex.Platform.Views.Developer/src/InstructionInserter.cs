using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer
{
	public class InstructionInserter : BindableBase, IInstructionInserter
	{
		public InstructionInserter(ITextTemplateModel model)
		{
			_model = model;
		}

		#region IInstructionInserter
		public void InsertField(Field field)
		{
			ITextRange range = _model.Selection;

			// A non-empty selection is replaced by the field.
			if (range.Start != range.End)
				_model.Delete(range);

			_model.InsertField(field, range);
			SelectFieldContent(field);
			_model.SetFocusToDoc();
		}

		public void InsertMergeTemplateField(Field field)
		{
			ITextRange range = _model.Selection;
			// Must be evaluated before the delete, since deleting collapses the range and changes
			// paragraph contents.
			bool wasOnBoundaries = RangeOnBoundaries(range);

			if (range.Start != range.End)
				_model.Delete(range);
			// A selection spanning whole paragraphs, or a caret in an empty one, gets its own
			// paragraph so the field does not merge into neighbouring text.
			if (wasOnBoundaries)
				_model.AddEmptyParagraph(range);

			_model.InsertField(field, range);
			SelectFieldContent(field);
			_model.SetFocusToDoc();
		}

		private bool RangeOnBoundaries(ITextRange range)
		{
			if (range.Start == range.End)
				return IsRangeInEmptyParagraph(range);  // a collapsed range must be in an empty paragraph in order to be on boundaries
			return NonEmptyRangeOnBoundaries(range);
		}

		private bool IsRangeInEmptyParagraph(ITextRange range)
		{
			ITextRange paraRange = _model.GetParagraphRange(range);
			// An empty paragraph contains only its paragraph mark, "\r".
			return paraRange != null && paraRange.Text == "\r";	// return carriage is the paragraph mark character
		}

		private bool NonEmptyRangeOnBoundaries(ITextRange range)
		{
			// create ranges at the start and end of range
			int startPos = range.Start;
			ITextRange startRange = range.CreateNewEmptyRange(startPos);
			int endPos = range.End;
			ITextRange endRange = range.CreateNewEmptyRange(endPos);

			// get paragraph ranges at both ends of the range
			ITextRange paraRangeAtStart = _model.GetParagraphRange(startRange);
			ITextRange paraRangeAtEnd = _model.GetParagraphRange(endRange);

			// determine whether or not the range boundaries are on paragraph boundaries
			bool rangeStartsOnStartOfParagraph = paraRangeAtStart != null &&
				(paraRangeAtStart.Start == range.Start || RangeStartsOnTableBoundary(startRange));
			bool rangeEndsOnEndOfParagraph = paraRangeAtEnd != null &&
				(paraRangeAtEnd.Start == range.End || paraRangeAtEnd.End == range.End || RangeEndsOnTableBoundary(endRange));

			return rangeStartsOnStartOfParagraph && rangeEndsOnEndOfParagraph;
		}

		private bool RangeStartsOnTableBoundary(ITextRange range)
		{
			ITextRange tableRange = _model.GetTableRange(range);
			if (tableRange == null)
				return false;  // not in a table

			return (range.Start == tableRange.Start);
		}

		private bool RangeEndsOnTableBoundary(ITextRange range)
		{
			// if this is the end of the document, return false
			int endPos = range.End - 1;
			if (endPos < 0)
				return false;

			// gets the last position in the range and checks for table boundaries
			var endRange = range.CreateNewEmptyRange(endPos);
			ITextRange tableRange = _model.GetTableRange(endRange);
			if (tableRange == null)
				return false;  // not in a table

			// determines whether the end of the range is the end of the table
			return (range.End == tableRange.End);
		}

		private void SelectFieldContent(Field field)
		{
			ITextRange fieldContentRange = _model.GetFieldContentRange(field);
			fieldContentRange.Select();
		}

		public void InsertPairedFields(Field startingField, Field endingField)
		{
			_model.InsertPairedFields(startingField, endingField, _model.Selection);
		}
		public void InsertPairedMarkerFields(Field startingField, Field endingField)
		{
			_model.BeginProgSelChange();

			try
			{
				_model.InsertPairedMarkerFields(startingField, endingField, _model.Selection);
				_model.SetFocusToDoc();				
			}
			finally
			{
				_model.EndProgSelChange();
			}
		}

		public void InsertUnpairedMarkerField(Field field)
		{
			var range = _model.Selection;

			// in the case of a marker field start a range must be collapsed.
			if (range.Start != range.End)
				range = _model.Selection.CreateNewEmptyRange(range.Start);

			_model.InsertField(field, range);
			_model.SetFocusToDoc();
		}

		public void ModifyPairedFields(Field endField, Field elseField)
		{
			ITextRange range = _model.Selection;
			_model.ReplaceField(endField, elseField);
			if (NonEmptyRangeOnBoundaries(range))
				AddEmptyParagraph(range.CreateNewEmptyRange(range.End));
			_model.InsertField(endField, range.CreateNewEmptyRange(range.End));
		}

		private void AddEmptyParagraph(ITextRange locationRange)
		{
			int insertPos = locationRange.Start;

			ITextRange paraRange = _model.GetParagraphRange(locationRange);

			// Caret not just before the paragraph mark: split here and give the new paragraph the
			// caret's paragraph style.
			if (paraRange != null && insertPos != paraRange.End - 1)
			{
				// add empty paragraph after locationRange
				_model.AddEmptyParagraph(locationRange);

				//find new empty paragraph
				ITextRange newParaRange = locationRange.CreateNewRange(insertPos + 1, insertPos + 1);
				_model.CopyParagraphStyle(locationRange, newParaRange);
				return;
			}
			if (paraRange == null)
			{
				// With no paragraph at the position, the step back by one assumes the previous
				// position lies in a paragraph.
				ITextRange usableRange = locationRange.CreateNewRange(insertPos - 1, insertPos - 1);
				_model.AddEmptyParagraph(usableRange);
				_model.CopyParagraphStyle(locationRange, usableRange);
				return;
			}
			// we're at the end of the paragraph in which the locationRange is found.  Add an empty paragraph
			_model.AddEmptyParagraph(locationRange);
			// At a paragraph end, the style is copied from the new paragraph back onto the
			// original range, the reverse of the branch above.
			ITextRange usableEmptyParaRange = locationRange.CreateNewRange(insertPos + 1, insertPos + 1);
			_model.CopyParagraphStyle(usableEmptyParaRange, locationRange);
		}

		#endregion

		#region PrivateFields

		private ITextTemplateModel _model;

		#endregion
	}
}
