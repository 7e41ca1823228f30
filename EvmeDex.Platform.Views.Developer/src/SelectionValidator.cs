using System.Collections.Generic;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Encapsulates logic around checking whether the user's selection is valid for inserting fields.
	/// </summary>
	class SelectionValidator : ISelectionValidator
	{
		public bool HasInvalidTableSelection(IFieldEditorTemplateModel model)
		{
			return !AreTableSelectionsValid(model);
		}

		private bool AreTableSelectionsValid(IFieldEditorTemplateModel model)
		{
			// Check for whole single row selected or selection entirely within cells (doesn't matter whether range is exactly within cell boundaries):
			return model.IsSelectionInSingleCell() ||
				// Only need to check for whole row selected only when the selection isn't entirely within a cell (in particular
				// when the document is a single row outside a table, our else case here).
				model.IsWholeSingleRowSelected() ||
				// Selection is non-trivial--not entirely within a cell or a direct child of a row.
				// In this case we require the number of rows selected to be an integral number of tables, but the selection
				// does not have to be square. 
				model.SelectionHasIntegralTableCount();
		}

		public void GetFieldInsertionOptionsFromSelection(IFieldEditorTemplateModel model, FieldInsertionOptions options)
		{
			options.SelectionInNonUniformTable = model.SelectionInNonUniformTable();
			options.IsModelReadOnly = model.IsReadOnly;

			// Without a table, every kind is allowed (this version declares no table-only or
			// free-standing inline kinds).
			if (!model.SelectionHasTable())
			{
				options.HasInvalidTableSelection = false;
				options.AvailableTopFieldTypes = TopFieldType.All;
			}
			else if (model.IsSelectionInSingleCell())
			{
				options.HasInvalidTableSelection = false;
				// Inside one cell, block-level and table-level kinds are removed, leaving
				// cell-content kinds.
				options.AvailableTopFieldTypes = TopFieldType.All ^ TopFieldType.ConditionalRegion ^
					TopFieldType.Repeat ^ TopFieldType.OtherInstruction;
			}
			else if (model.IsWholeSingleRowSelected())
			{
				options.HasInvalidTableSelection = false;
				options.AvailableTopFieldTypes = TopFieldType.Merge | TopFieldType.ConditionalRegion;
			}
			else if (model.SelectionHasIntegralTableCount())
			{
				options.HasInvalidTableSelection = false;
				// An integral table selection allows only kinds that wrap whole tables.
				options.AvailableTopFieldTypes = TopFieldType.Repeat | TopFieldType.ConditionalRegion | TopFieldType.OtherInstruction;
			}
			else
			{
				options.HasInvalidTableSelection = true;
				options.AvailableTopFieldTypes = TopFieldType.None;
			}
		}

		/// <summary>
		/// Reports an end-repeat as missing when a repeat left open before the selection is not
		/// closed after it.
		/// </summary>
		public List<FieldType> GetMissingFields(IFieldEditorTemplateModel model)
		{
			var precedingRptDepth = GetPrecedingRepeatDepth(model);
			var followingRptDepth = GetFollowingRepeatDepth(model, precedingRptDepth);
			var missingFields = new List<FieldType>();

			if (followingRptDepth > 0)
			{
				missingFields.Add(FieldType.EndRepeat);
			}

			return missingFields;
		}

		/// <summary>
		/// Counts repeats still open before the selection. An end-repeat with no open repeat is
		/// ignored, so the depth never goes below zero. Example: Repeat, Repeat, EndRepeat gives 1.
		/// </summary>
		private int GetPrecedingRepeatDepth(IFieldEditorTemplateModel model)
		{
			var precedingFields = model.GetFieldsPrecedingSelection();
			var repeatDepth = 0;
			foreach (var f in precedingFields)
			{
				if (f is RepeatField) repeatDepth++;
				else if (f is EndRepeatField && repeatDepth > 0) repeatDepth--;
			}
			return repeatDepth;
		}

		private int GetFollowingRepeatDepth(IFieldEditorTemplateModel model, int precedingRptDepth)
		{
			var followingFields = model.GetFieldsFollowingSelection();
			int repeatDepth = precedingRptDepth;
			foreach (var f in followingFields)
			{
				// Stops once every open repeat is closed. Example: a starting depth of 1 followed
				// by EndRepeat gives 0, while no following end-repeat leaves 1.
				if (repeatDepth == 0) break;
				else if (f is RepeatField) repeatDepth++;
				else if (f is EndRepeatField) repeatDepth--;
			}
			return repeatDepth;
		}

	}
}
