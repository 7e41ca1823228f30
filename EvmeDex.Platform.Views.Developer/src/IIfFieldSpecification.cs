using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interface that provides properties that describe an If field. 
	/// </summary>
	public interface IIfFieldSpecification : IFieldSpecificationBase<ExpressionValueFieldType>, IDecisionNode
	{
		/// <summary>
		/// Move any properties from tree editor UI array to tree (if needed) and update IfField.
		/// </summary>
		/// <param name="field">See <see cref="Field"/></param>
		void ApplyUpperPropertiesToDecisionTree(Field field);

		/// <summary>
		/// See <see cref="IfFieldTypes"/> - the type of condition in the 
		/// If Condition combobox
		/// </summary>
		IfFieldTypes AvailableIfFieldTypes { get; set; }

		/// <summary>
		/// Fires when available if field types changes.
		/// </summary>
		event EventHandler AvailableIfFieldTypesChanged;

		/// <summary>
		/// Operators that match the current data type criteria, used for
		/// If/ElseIf, Condition combobox
		/// </summary>
		ObservableCollection<ComparisonOperatorEx> AvailableOperators
		{
			// The getter returns the live collection, so adding or removing items through it
			// changes what the Condition combobox offers without replacing the instance.
			get;
			// The setter swaps in a new collection instance. Anything still holding the previous
			// one, such as a CollectionChanged handler, keeps watching the old list.
			set;
		}

		/// <summary>
		/// Used for the ExpressionValueFieldType.FieldReference case: the specific value field to
		/// compare to, as opposed to a literal choice or value
		/// </summary>
		FieldProperty<string> CompareToValue { get; }

		/// <summary>
		/// Expression part of the If we are going to be creating (If/ElseIf, Condition)
		/// </summary>
		WritableFieldProperty<BranchExpressionField, string> Expression { get; }

		/// <summary>
		/// This applies to the If and the ElseIf, and is true
		/// when that field type is nested in a set with enough left to make a complete If, or is the first one
		/// </summary>
		bool HasCompleteCondition { get; }

		/// <summary>
		/// See <see cref="HasCompleteCondition"/> - fires when this changes.
		/// </summary>
		event EventHandler HasCompleteConditionChanged;

		/// <summary>
		/// This applies to the EndIf and the HasElse/NoElse, and is true
		/// when the EndIf follows a nested set containing If and optional ElseIfs (not Else)
		/// </summary>
		bool HasPrecedingExtendibleEndIf { get; set; }

		/// <summary>
		/// Expression value type to search for (all, by value,
		/// specific value, by name, specific name)
		/// </summary>
		FieldProperty<ExpressionValueFieldType> IfConditionType { get; }

		/// <summary>
		/// See <see cref="IfFieldTypes"/>
		/// </summary>
		ObservedFieldProperty<IfFieldTypes> IfFieldType { get; }

		/// <summary>
		/// List of multiple choices key values used for If and ElseIf conditions
		/// </summary>
		ObservableCollection<string> MultChoiceOptions
		{
			// These are option keys, not prompts, so values compared in an If or ElseIf condition
			// are keys.
			get;
			// Replacing the collection drops the earlier instance, the same as with
			// AvailableOperators. Holders of the old reference see no later changes.
			set;
		}

		/// <summary>
		/// List of parameters used for If and ElseIf conditions
		/// </summary>
		ObservableCollection<string> Parameters { get; }

		/// <summary>
		/// Used for the case when IfConditionType = ValueSelection; this
		/// the variable name that is used for split column selection in this condition
		/// </summary>
		FieldProperty<string> SelVarColumn { get; }

		/// <summary>
		/// What type of condition comparison is being done, used for If/ElseIf conditions
		/// </summary>
		FieldProperty<ComparisonOperator> Operator { get; }

		/// <summary>
		/// Initialize IfFieldType and AvailableOperators based on a combination of the available
		/// IfFieldTypes passed in and whether the template has a previous If to enable ElseIf and EndIf.
		/// </summary>
		/// <param name="newAvailableTypes">Available IfFieldTypes that we want to subset based on whether the template
		/// is missing a parent If or already has a non-Extendible EndIf: this is passed in by the FieldSpecProvider
		/// based on the currently selected variable</param>
		/// <param name="makeParentChoices">If true, applies a template-wide 'active-if-choosen' decision 
		/// to this field's new questions.</param>
		void SetAvailableIfFieldTypes(IfFieldTypes newAvailableTypes, bool makeParentChoices);

		/// <summary>
		/// Variable to be used with If/ElseIf
		/// </summary>
		FieldProperty<string> VariableName { get; }

		/// <summary>
		/// Variable type (CompType) to be used with If/ElseIf
		/// </summary>
		FieldProperty<CompType> VariableType { get; }

		/// <summary>
		/// Signals that the parameters have been loaded into the Parameters property.
		/// LoadParametersAsync is called on a background thread so that the UI is not blocked
		/// so we need some way to update the UI when the parameters are ready.
		/// </summary>
		event EventHandler ParametersLoaded;

		/// <summary>
		/// Takes no arguments, so the wizard state it reads is held by the implementation itself.
		/// It does not report whether anything changed, so callers cannot tell a no-op from an
		/// update.
		/// </summary>
		void UpdatePropertiesFromWizard();

		/// <summary>
		/// Sets the underlying list of parameters from the provided
		/// collection of <see cref="ComputationParmValue"/> objects.
		/// </summary>
		/// <param name="parameters">The source collection.</param>
		void UpdateParameters(List<ComputationParmValue> parameters);

		/// <summary>
		/// Check that the expression we're trying to build is CE-compilable and in the case of value/list
		/// comparisons, is a valid choice in the list.
		/// </summary>
		bool IsExpressionInsertable(out string errMsg);
	}
}
