/*
 * Decides whether a repeat block may wrap the current selection, suggests variables for it, and
 * inserts the paired repeat and end-repeat fields. Every step goes through the single
 * ITextTemplateModel given to the constructor. It reads the model's Selection and asks for table,
 * row and cell ranges around zero-length ranges built at the selection edges. Suggestions combine
 * the fields in the selection (or in the row at the selection start, for table repeats) with the
 * items of dialogs named by repeat fields that enclose or sit inside the selection. Insertion runs
 * inside an undo group and a programmatic selection change, both closed in a finally block.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Language;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Holds no state besides the model, so each query reflects the model's selection at the moment
    /// of the call.
    /// </summary>
    public class RepeatFieldModelHelper : IRepeatFieldModelHelper
    {
        private ITextTemplateModel _model;

        public RepeatFieldModelHelper(ITextTemplateModel model)
        {
            _model = model;
        }

        /// <summary>
        /// Returns the variable names of non-computation textual variable fields in the selection,
        /// leaving out any name already listed as an item of a dialog linked to an enclosing or
        /// contained repeat. Example: the selection holds variables A and B and a repeat R whose
        /// dialog lists B, so the result is [A].
        /// </summary>
        public List<string> GetSuggestedVarList(IEnumerable<IComponentDescriptor> dialogDescriptors, TextRepeatType textRepeatType)
        {
            //Get a suggested list of variables that should belong in a repeat.

            var fieldsInSelection = GetSelectionFields(textRepeatType);
            // A null field collection yields an empty list, not null, so callers can always
            // enumerate the result.
            if (fieldsInSelection == null)
            {
                return new List<string>();
            }
            // Repeats opened before the selection start and not yet closed there; their dialog
            // items count as already repeated.
            List<RepeatField> boundingRepeatFields = GetBoundingRepeatFields();

            //------------------- Compile a list of standalone non-computation variables.
            //Collect the repeat fields that are within the selection.
            List<RepeatField> fieldsWithinSelection = new List<RepeatField>();
            foreach (Field field in fieldsInSelection)
            {
                if (field is RepeatField)
                {
                    fieldsWithinSelection.Add((RepeatField)field);
                }
            }

            //Build a list of variables that are both standalone and non-computation.
            HashSet<string> listOfQuestionVariablesBelongingInSuggestedRepeat = new HashSet<string>();
            //Iterate through all bounding and within repeats to determine linking dialogs.

            foreach (var field in boundingRepeatFields)
            {
                // The first descriptor whose Name matches the field's ComponentName is used; a
                // repeat with no matching descriptor, or whose component is not a Dialog, adds
                // nothing.
                var repeatDialog1 = dialogDescriptors.FirstOrDefault(x => x.Name == field.ComponentName);
                if (repeatDialog1 != null)
                {
                    var dialogComponent1 = repeatDialog1.GetComponent(true) as Dialog; // cache = true
                    if (dialogComponent1 != null)
                    {
                        foreach (var item in dialogComponent1.Items)
                        {
                            listOfQuestionVariablesBelongingInSuggestedRepeat.Add(item.Name);
                        }
                    }
                }
            }

            //Fields within selection
            foreach (var field in fieldsWithinSelection)
            {
                var repeatDialog2 = dialogDescriptors.FirstOrDefault(x => x.Name == field.ComponentName);
                if (repeatDialog2 != null)
                {
                    var dialogComponent2 = repeatDialog2.GetComponent(true) as Dialog; // cache = true
                    if (dialogComponent2 != null)
                    {
                        foreach (var item in dialogComponent2.Items)
                        {
                            listOfQuestionVariablesBelongingInSuggestedRepeat.Add(item.Name);
                        }
                    }
                }
            }

            // Except is a set difference, so a variable that appears several times in the
            // selection is returned only once.
            return fieldsInSelection
                .OfType<TextualVariableField>()
                .Where(field => !(field is ComputationField))
                .Select(field => field.VariableName)
                .Except(listOfQuestionVariablesBelongingInSuggestedRepeat)
                .ToList();
        }

        /// <summary>
        /// A new calculator is built on each call, so it snapshots the table and cell ranges of the
        /// current selection.
        /// </summary>
        public bool CalculateIsRegularRepeatAllowed()
        {
            RepeatFieldModelHelper.AllowableRepeatCalculator calculator = new AllowableRepeatCalculator(_model);
            return calculator.IsRegularRepeatAllowed();
        }

        /// <summary>
        /// Returns true only when the selection lies within one table, does not cover the whole
        /// table, starts at a row start, and ends at a row end, one before it, or at the start of a
        /// later row.
        /// </summary>
        public bool CalculateIsNewRowRepeatAllowed()
        {
            ITextRange selection = _model.Selection;
            if (selection == null)
            {
                return false;
            }

            int tableTestStart = selection.Start;
            ITextRange selectionStream = selection.CreateNewRange(tableTestStart, tableTestStart);
            ITextRange firstTableVisit = _model.GetTableRange(selectionStream);
            ITextRange secondTableVisit = null;

            // With End at 0 the probe would be at -1, so it is skipped; secondTableVisit then
            // stays null and the whole-table test below cannot match.
            if (selection.End > 0)
            {
                // Probes the last character inside the selection rather than the position just
                // after it, which may already lie outside the table.
                int tableTestEnd = selection.End - 1;
                ITextRange selectionEnd = selection.CreateNewRange(tableTestEnd, tableTestEnd);
                secondTableVisit = _model.GetTableRange(selectionEnd);
            }

            // Determine if the selection encompasses the complete table
            if (firstTableVisit != null && secondTableVisit != null &&
                selection.Start == firstTableVisit.Start &&
                selection.End == secondTableVisit.End)
            {
                return false;
            }

            // Determine that the repeat term will be wrapped in a row context
            if (firstTableVisit == null)
            {
                return false;
            }
            // The selection runs past the end of the table it starts in.
            if (firstTableVisit.End < selection.End)
            {
                return false;
            }

            int tableTestEndEnd = selection.End;
            ITextRange tableMetaRange = selection.CreateNewRange(tableTestEndEnd, tableTestEndEnd);
            ITextRange tableRangeResults = _model.GetTableRange(tableMetaRange);
            // A null result is allowed, since the end position may sit just after the table; only
            // an end inside a different table is rejected.
            if (tableRangeResults != null)
            {
                if (firstTableVisit.End != tableRangeResults.End || firstTableVisit.Start != tableRangeResults.Start)
                {
                    return false;
                }
            }

            ITextRange rowMetaRange = _model.GetRowRange(selectionStream);
            if (rowMetaRange == null)
            {
                return false;
            }

            //If the selection was empty within a table row.
            if (selection.Start == selection.End && rowMetaRange.Start == selection.Start)
            {
                return true;
            }

            if (rowMetaRange.Start == selection.Start)
            {
                // Example: for a row spanning 10 to 20, selections 10..20 and 10..19 both qualify,
                // the second excluding the row's terminating position.
                if (selection.End == rowMetaRange.End || selection.End == rowMetaRange.End - 1)
                {
                    return true;
                }
            }

            //patch for any ILT issues. Title text is width of the table.
            ITextRange tableMetaRange2 = _model.GetRowRange(tableMetaRange);
            if (tableMetaRange2 != null && rowMetaRange.Start == selection.Start)
            {
                if (selection.End == tableMetaRange2.Start || selection.End == tableMetaRange2.End - 1)
                {
                    return true;
                }
            }

            if (firstTableVisit != null && firstTableVisit.End == selection.End)
            { //if the selections ends in a table visit, we are being complete.
                if (rowMetaRange.Start == selection.Start)
                { //and if the selection starts in a table visit, we are being complete, inner edges at a row.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For a table repeat inside a table, collapses the insert point to the start of the row
        /// that holds the selection start; for any other case it returns the given range unchanged.
        /// A missing row yields null.
        /// </summary>
        private ITextRange GetBeginRepeatFieldRange(TextRepeatType textRepeatType, ITextRange start)
        {
            ITextRange tableRange = _model.GetTableRange(start);
            if (textRepeatType != TextRepeatType.Table || tableRange == null)
            {
                return start;
            }

            ITextRange rowRange = _model.GetRowRange(start);
            if (rowRange == null)
            {
                return null;
            }

            return _model.Selection.CreateNewRange(rowRange.Start, rowRange.Start);
        }

        /// <summary>
        /// Mirrors the begin placement for the end field: inside a table the insert point moves to
        /// the end of the row holding the selection end, otherwise the given range is returned as
        /// is.
        /// </summary>
        private ITextRange GetEndRepeatFieldRange(TextRepeatType textRepeatType, ITextRange end)
        {
            ITextRange tableRange = _model.GetTableRange(end);
            if (textRepeatType != TextRepeatType.Table || tableRange == null)
            {
                return end;
            }

            // Placing the range at the end of the row makes the new EndRepeat field be outside of the cell
            if (_model.InTable(end))
            {
                ITextRange rowRange = _model.GetRowRange(end);
                if (rowRange == null)
                {
                    return null;
                }
                else
                {
                    return _model.Selection.CreateNewRange(rowRange.End, rowRange.End);
                }
            }
            else
            { // the end of the table does not contain a return or any other terminating character, so we need to use a non-destructive add        
                // Example: a table ending at 50 gives an insert point at 51, just after the table.
                return _model.Selection.CreateNewRange((tableRange.End + 1), (tableRange.End + 1));
            }
        }

        /// <summary>
        /// Walks the fields from the document start up to the selection start in reverse, tracking
        /// nesting depth: an end-repeat lowers it and a repeat raises it. A repeat is kept only
        /// when the depth passes its previous maximum, meaning it is still open at the selection
        /// start. Example: R1, R2, End, then the selection gives End -1, R2 0 (not kept), R1 1
        /// (kept). Results come innermost first.
        /// </summary>
        internal List<RepeatField> GetBoundingRepeatFields()
        {
            //Skipping (self) RepeatFields, find the dominant RepeatField on the beginning of the selection.
            int startIndex = _model.Selection.Start;
            List<RepeatField> repeatFields = new List<RepeatField>();
            // A null field collection from the range leaves the list empty.
            var fields = _model.Selection.CreateNewRange(0, startIndex)?.Fields;
            if (fields != null)
            {
                int repeatFieldsFound = 0;
                int matchingRepeatFieldsFound = 0;
                for (int index = fields.Count - 1; index >= 0; index--)
                {
                    var fieldAtIndex = fields[index];
                    if (fieldAtIndex is EndRepeatField)
                        repeatFieldsFound -= 1;
                    else if (fieldAtIndex is RepeatField)
                    {
                        repeatFieldsFound += 1;
                        if (repeatFieldsFound > matchingRepeatFieldsFound)
                        {
                            matchingRepeatFieldsFound = repeatFieldsFound;
                            repeatFields.Add((RepeatField)fieldAtIndex);
                        }
                    }
                }
            }
            return repeatFields;
        }

        /// <summary>
        /// For table repeats, the fields come from the whole row at the selection start rather than
        /// the selection itself, matching where GetBeginRepeatFieldRange places the repeat. The
        /// result may be null, which GetSuggestedVarList handles.
        /// </summary>
        internal List<Field> GetSelectionFields(TextRepeatType repeatType)
        {
            var selection = _model.Selection;
            int selectionStart = selection.Start;
            List<Field> fields;
            if (TextRepeatType.Table == repeatType)
            {
                ITextRange selectionStartRange = selection.CreateNewRange(selectionStart, selectionStart);
                ITextRange rowRange = _model.GetRowRange(selectionStartRange);
                fields = rowRange.Fields;
            }
            else
            {
                fields = _model.Selection.Fields;
            }

            return fields;

        }

        public ITextRange GetSelection()
        {
            return _model.Selection;
        }

        public string GetNewFieldId()
        {
            return _model.NewFieldId();
        }

        public void BeginUndoGroup(string undoRecordName)
        {
            _model.BeginUndoGroup(undoRecordName);
        }
        public void EndUndoGroup()
        {
            _model.EndUndoGroup();
        }
        public void UpdateFieldText(Field field)
        {
            _model.UpdateFieldText(field);
        }
        /// <summary>
        /// A new InstructionInserter is created per call, working on the same model.
        /// </summary>
        internal void InsertPairedFields(Field startField, Field endField)
        {
            InstructionInserter inserter = new InstructionInserter(_model);
            inserter.InsertPairedFields(startField, endField);
        }

        /// <summary>
        /// Both insert points are computed from the selection before the undo group opens and
        /// before any text changes.
        /// </summary>
        public void InsertRepeatField(Field repeatField, Common.TextRepeatType repeatType)
        {
            try
            {
                _model.BeginProgSelChange();
                Field endField = new EndRepeatField(GetNewFieldId());
                ITextRange selection = GetSelection();
                int selectionStart = selection.Start;
                int selectionEnd = selection.End;
                ITextRange selectionStartRange = selection.CreateNewRange(selectionStart, selectionStart);
                ITextRange selectionEndRange = selection.CreateNewRange(selectionEnd, selectionEnd);
                ITextRange beginInsertRange = GetBeginRepeatFieldRange(repeatType, selectionStartRange);
                ITextRange endInsertRange = GetEndRepeatFieldRange(repeatType, selectionEndRange);

                //Begin
                BeginUndoGroup("Insert REPEAT block.");
                // The end field goes in first: it lies later in the text, so inserting the begin
                // field afterwards cannot shift the already computed end position.
                if (repeatType == TextRepeatType.Table)
                {
                    _model.InsertField(endField, endInsertRange);
                    _model.InsertField(repeatField, beginInsertRange);
                }
                else
                {
                    InsertPairedFields(repeatField, endField);
                }
                _model.SetFocusToDoc();
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                // The undo group and the programmatic selection change are closed here whether
                // insertion succeeds or throws.
                EndUndoGroup();
                _model.EndProgSelChange();
            }
        }

        public Field SelectedField
        {
            get { return _model.SelectedField; }
        }

        /// <summary>
        /// Captures the table and cell ranges at both selection edges once, in the constructor, and
        /// answers the regular-repeat question from those cached ranges.
        /// </summary>
        private class AllowableRepeatCalculator
        {
            private ITextTemplateModel _model;
            private ITextRange _selection;
            private ITextRange _selectionStartRange;
            private ITextRange _beginTableRange;
            private ITextRange _endTableRange;
            private ITextRange _beginCellRange;
            private ITextRange _endCellRange;

            public AllowableRepeatCalculator(ITextTemplateModel model)
            {
                _model = model;
                _selection = _model.Selection;

                // With no selection every range stays null, and IsRegularRepeatAllowed returns
                // false without reading them.
                if (_selection == null)
                {
                    return;
                }
                _selectionStartRange = _selection.CreateNewRange(_selection.Start, _selection.Start);
                _beginTableRange = _model.GetTableRange(_selectionStartRange);
                _beginCellRange = _model.GetCellRange(_selectionStartRange);

                ITextRange selectionEndRange = _selection.CreateNewRange(_selection.End, _selection.End);
                _endTableRange = _model.GetTableRange(selectionEndRange);
                _endCellRange = _model.GetCellRange(selectionEndRange);
            }


            /// <summary>
            /// Allows a regular repeat when the selection touches no table, lies in a single cell,
            /// ends where a table starts, starts at a table start and ends outside any table, or
            /// spans from a table's start to its end. Example: a selection that begins in plain
            /// text and ends halfway into a cell matches none of these and is refused.
            /// </summary>
            public bool IsRegularRepeatAllowed()
            {
                if (_selection != null)
                {
                    // Covers text ending right before a table without entering it.
                    if (!SelectionStartsAtTableBeginning() && SelectionEndsAtTableBeginning()) { return true; }
                    if (SelectionStartsAtTableBeginning() && !SelectionEndsInTable()) { return true; }
                    if (SelectionStartsAtTableBeginning() && SelectionEndsAtTableEnding()) { return true; }
                    if (SelectionIsWithinSingleCell()) { return true; }
                    if (!SelectionBeginsOrEndsInTable()) { return true; }
                }
                return false;
            }
            private bool SelectionStartsAtTableBeginning()
            {
                if (_beginTableRange != null && _selection.Start == _beginTableRange.Start)
                {
                    return true;
                }
                return false;
            }
            private bool SelectionEndsAtTableBeginning()
            {
                return (_endTableRange != null && _selection.End == _endTableRange.Start);
            }
            /// <summary>
            /// Compares with the table found one position before the selection end, since the end
            /// position itself may already lie past the table.
            /// </summary>
            private bool SelectionEndsAtTableEnding()
            {
                ITextRange endCellParentRange = GetEndTableRange();
                if (endCellParentRange != null && _selection.End == endCellParentRange.End)
                {
                    return true;
                }
                return false;
            }
            private ITextRange GetEndTableRange()
            {
                ITextRange endCellParentRange = null;
                // An End of 0 cannot probe End - 1, so null is returned and the ending test fails.
                if (_selection.End > 0)
                {
                    int endCellTestStart = _selection.End - 1;
                    ITextRange endCellTest = _selection.CreateNewRange(endCellTestStart, endCellTestStart);
                    endCellParentRange = _model.GetTableRange(endCellTest);
                }
                return endCellParentRange;
            }
            /// <summary>
            /// Only the cell at the selection start is consulted; the selection must fit within its
            /// bounds, ends included.
            /// </summary>
            private bool SelectionIsWithinSingleCell()
            {
                if (_beginCellRange != null && _beginCellRange.Start <= _selection.Start && _selection.End <= _beginCellRange.End)
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// True when either edge falls inside a table, so it is false only for selections
            /// wholly outside tables.
            /// </summary>
            private bool SelectionBeginsOrEndsInTable()
            {
                return (_beginTableRange != null || _endTableRange != null);
            }
            private bool SelectionEndsInTable()
            {
                return _endTableRange != null;
            }
        }
    } //end RepeatFieldModelHelper
} //end EvmeDex.Platform.Views.Developer namespace
