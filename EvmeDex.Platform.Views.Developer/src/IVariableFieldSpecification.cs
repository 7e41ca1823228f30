#region

using System.Collections.Generic;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interface containing properties that describe a variable's name, format (if any), and
	/// available field types which determine what can be inserted with that variable. 
	/// </summary>
	public interface IVariableFieldSpecification : IFieldSpecificationBase<ExpressionValueFieldType>, IDecisionNode
	{
		#region Properties

		/// <summary>
		/// The name of the variable in the template being edited which was selected by
		/// the user and passed to <see cref="IFieldSpecProvider.CreateFieldSpec"/>. 
		/// </summary>
		WritableTrimmedStringFieldProperty<IVariableField> VariableName { get; }

		/// <summary>
		/// Formatting that applies to the output values.
		/// </summary>
		WritableFieldProperty<TextualField, string?> VariableFormat { get; }

		/// <summary>
		/// The name of the variable that holds the text of a multiple choice option. If the
		/// selected template field is bound to a <see cref="MultipleChoiceVariable"/>. 
		/// </summary>
		WritableFieldProperty<MultipleChoiceField, string?> MergeTextComponentName { get; }

		/// <summary>
		/// The name of the column to use if the underlying selvar is either a single
		/// selected or multiple selected field. 
		/// </summary>
		WritableFieldProperty<SelectionField, string?> MergeSelectionColumnName { get; }

		/// <summary>
		/// How a multi selected value will be formatted when inserted into the template.
		/// </summary>
		WritableFieldProperty<MultiSelectField, string?> MergeSelectionListFormat { get; }

		/// <summary>
		/// The actual field field being edited. There is a 1-1 correspondence between
		/// the <see cref="FieldSpec"/> and the <see cref="Field"/> bound to it in the
		/// template. 
		/// </summary>
		IFieldSpecification FieldSpec { get; }

		/// <summary>
		/// The name of the bound option source.  Option source fields are always bound
		/// to a variable.  
		/// </summary>
		FieldProperty<string?> OptionSourceName { get; }

		/// <summary>
		/// The name of the linked dialog if one exists. Not all variables
		/// are linked to dialogs. Only show subsequent components if there is
		/// a linked dialog. 
		/// </summary>
		FieldProperty<string?> LinkedDialogName { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Asks the field/decision tree to update any variable value or content form based on what is in the
		/// user controls.
		/// </summary>
		CompType ApplyUpperPropertiesToDecisionTree(IVariableField field, IFieldEditorComponentContext? componentContext);

		/// <summary>
		/// The field types that can be inserted with the current variable. It is typed as IList, so
		/// nothing in the type stops callers from adding or removing entries. Changes made through
		/// it go straight to whatever list the implementation returns, so treat it as read-only
		/// unless you intend to change what the editor offers.
		/// </summary>
		IList<ExpressionValueFieldType> AvailableFieldTypes { get; }
		#endregion
	}
}
