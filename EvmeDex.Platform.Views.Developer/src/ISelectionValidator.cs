#region

using System.Collections.Generic;

using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Checks the current selection before fields are inserted. The model is passed on each call,
	/// so one validator can serve any template.
	/// </summary>
	public interface ISelectionValidator
	{
		#region Selection Verification

		/// <summary>
		/// Returns true when the selection's table layout is judged invalid for insertion.
		/// </summary>
		bool HasInvalidTableSelection(IFieldEditorTemplateModel model);

		/// <summary>
		/// Shortcut to determine if the current selection has fields which don't have the appearance consistent
		/// with our preferences.
		/// </summary>
		void GetFieldInsertionOptionsFromSelection(IFieldEditorTemplateModel model, FieldInsertionOptions options);

		/// <summary>
		/// Returns a list of field types that are missing from the current selection of the caret.
		/// </summary>
		/// <param name="model">The template model holding the current selection.</param>
		List<FieldType> GetMissingFields(IFieldEditorTemplateModel model);

		#endregion
	}
}
