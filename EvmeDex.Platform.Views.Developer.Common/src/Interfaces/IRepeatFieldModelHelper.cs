/*
 * Supplies a repeat-field editor with what it needs from the document. That means whether new-row
 * or regular repeats are allowed, suggested variables for a repeat type, the selection and fresh
 * field IDs, plus inserting and updating repeat fields and grouping undo.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IRepeatFieldModelHelper
	{
		bool CalculateIsNewRowRepeatAllowed();
		bool CalculateIsRegularRepeatAllowed();
		List<string> GetSuggestedVarList(IEnumerable<IComponentDescriptor> dialogDescriptors, TextRepeatType textRepeatType);
		ITextRange GetSelection();
		string GetNewFieldId();
		void InsertRepeatField(Field field, TextRepeatType repeatType);
		void BeginUndoGroup(string undoGroupName);
		void EndUndoGroup();
		void UpdateFieldText(Field field);
		Field SelectedField { get; }
	}
}
