#region

using EvmeDex.Platform.Parser.Fields;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interface for providing field suggestions based on user selections of
	/// fields and variables.
	/// </summary>
	public interface IFieldSuggester
	{
		/// <summary>
		/// If there is a selected variable, creates a suggested decision tree
		/// for an <see cref="IfField"/> that compares the selected variable
		/// to value or variable in another field.
		/// </summary>
		bool UpdateDecisionTreeFromSelection(IFieldSpecification decisionTree, out string error);

		/// <summary>
		/// If there is a caret positioned within a selection of variables
		/// or a single variable field, builds a suggested decision tree
		/// for an <see cref="IfField"/>.
		/// </summary>
		void UpdateConditionalRegionDecisionTree(IIfFieldSpecification ifSpec, Field curField);

		/// <summary>
		/// Given an <c>EndIfField</c>, looks back in the current decision tree
		/// to see if there exists an <c>ElseField</c> between the EndIf and
		/// the <c>IfField</c> it belongs to.
		/// </summary>
		bool EndIfHasElse(EndIfField endIfField);

		/// <summary>
		/// Resets the control so that all <see cref="IfFieldTypes"/> are returned by
		/// <see cref="IFieldSuggester"/>.
		/// </summary>
		void ResetAvailableFieldTypes(IFieldSpecification fieldSpec);
	}
}
