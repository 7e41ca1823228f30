/*
 * Adds multiple-choice upkeep to the variable selector: refreshing options from the component,
 * resetting options and merge text, and saving merge text to the field.
 */
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IMultipleChoiceComponentNameSelector : IVariableComponentNameSelector
	{
		void UpdateMultipleChoiceOptionsFromComponent();
		void ResetMergeText();
		void SaveMergeTextToFieldProperty();
		void ResetOptions();
	}
}
