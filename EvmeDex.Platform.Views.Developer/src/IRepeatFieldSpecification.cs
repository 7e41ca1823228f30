using System.Collections.ObjectModel;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interface containing properties that describe a repeat field.
	/// </summary>
	public interface IRepeatFieldSpecification : IFieldSpecificationBase<CompType>, IDecisionNode
	{
		/// <summary>
		/// Move any properties from tree editor UI array to tree (if needed) and repeatField.
		/// </summary>
		/// <param name="field">See <see cref="Field"/></param>
		void ApplyUpperPropertiesToDecisionTree(Field field);

		
		/// <summary>
		/// This is the field spec for the repeat field.  We need to break the spec, whose setters
		/// set the value of the backing repeat field as well as the duplicate in the UI, into two.
		/// </summary>
		IFieldSpecification FieldSpec { get; }

		/// <summary>
		/// This is a plain FieldProperty, unlike the WritableFieldProperty members typed against
		/// RepeatField, such as RepeatFormat or the sort properties. Its type therefore carries no
		/// RepeatField binding. Anything it should change on the repeat field has to be moved there
		/// by other code, for example ApplyUpperPropertiesToDecisionTree, and not by the property
		/// setter itself.
		/// </summary>
		FieldProperty<TextRepeatType> TextRepeatType { get; }

		/// <summary>
		/// The name of the component that is the result of a repeat (dialog, datasource or subdocument), and the base of the name of 
		/// the variables that are copied from the repeated dialog's metadata (cmpnt\_1 = cmpnt reset)
		/// </summary>
		WritableFieldProperty<RepeatField, string?> RepeatComponentName { get; }

		/// <summary>
		/// The component type of the repeat component for save inference
		/// </summary>
		FieldProperty<CompType> RepeatComponentType { get; }

		/// <summary>
		/// The collection of RepeatedVariableTrees - this is what is bound to the datagrid UI control.  All data there is preserved, and moved
		/// over to newly added repeat components as needed.
		/// </summary>
		ObservableCollection<RepeatedVariableItem> RepeatedVariables { get; set; }

		/// <summary>
		/// The format applied to the repeated text.
		/// </summary>
		WritableFieldProperty<RepeatField, string?> RepeatFormat { get; }

		/// <summary>
		/// The name of the first variable in the dialog/data source/sub document to publish a sort by for the select
		/// from dialog (one of the general nav buttons)
		/// </summary>
		WritableFieldProperty<RepeatField, string> SortByComponentName1 { get; }

		/// <summary>
		/// Whether or not repeat is sorted ascending on the value of the first variable in the dialog/data source/sub document 
		/// to publish a sort by for the select from dialog (one of the general nav buttons)
		/// </summary>
		WritableFieldProperty<RepeatField, bool> Ascending1 { get; }

		/// <summary>
		/// The name of the second variable in the dialog/data source/sub document to publish a sort by for the select
		/// from dialog (one of the general nav buttons)
		/// </summary>
		WritableFieldProperty<RepeatField, string> SortByComponentName2 { get; }

		/// <summary>
		/// Whether or not repeat is sorted ascending on the value of the second variable in the dialog/data source/sub document 
		/// to publish a sort by for the select from dialog (one of the general nav buttons)
		/// </summary>
		WritableFieldProperty<RepeatField, bool> Ascending2 { get; }

		/// <summary>
		/// The name of the component that contains the accumulated flag for this repeat if we're filtering with accumulate on
		/// </summary>
		WritableFieldProperty<RepeatField, string> FilterByComponentName { get; }

		/// <summary>
		/// Mainly for subdoc repeats, this requests that the sorting and filtering happen immediately at repeat, instead of at the end of the
		/// first component.
		/// </summary>
		WritableFieldProperty<RepeatField, bool> SortFirst { get; }

		/// <summary>
		/// Pass through to RepeatedVariables.Add - this allows both the variable field editor VM to have knowledge of the repeated
		/// variables separate from the actual content, so all the logic of double-named column detection, etc. and the ability for dragging
		/// work has somewhere to run out.
		/// </summary>
		/// <param name="variable">The thing to add in</param>
		void AddRepeatedVariable(RepeatedVariableItem variable);

		/// <summary>
		/// Pass through to RepeatedVariables.Remove
		/// </summary>
		/// <param name="variable">The repeated variable item to remove</param>
		void RemoveRepeatedVariable(RepeatedVariableItem variable);

		/// <summary>
		/// Pass through to RepeatedVariables.Clear
		/// </summary>
		void ClearRepeatedVariables();
	}
}
