#region

using EvmeDex.Platform.Content;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	public interface IVariableFieldRepositoryHelper :
		IFieldEditorRepositoryHelper, ILinkableDialogsRepositoryHelper, IScriptEditContextFactory
	{
		IComponentRepositoryContext ComponentRepoContext { get; }

		/// <summary>
		/// Checks the named component against the expected component type.
		/// </summary>
		bool ValidateCorrectVariableType(string name, CompType expectedType);

		/// <summary>
		/// Create a user variable and persist to repository
		/// </summary>
		void CreateVariable(string varName, CompType varType, string notes = "");

		void CreateComputation(string name, ValType valType);
		void CreateOptionSource(string name, CompType type);
		void CreateMultipleChoiceVariable(string name, OptionList optionList);
		/// <summary>
		/// Unlike the Create methods, this returns a bool, so callers learn whether the named
		/// variable's options were actually updated.
		/// </summary>
		bool UpdateMultipleChoiceOptionsOnVariable(string varName, OptionList optionList);
		
		/// <summary>
		/// Tries to retrieve a component from the template's component repository by name, if it's a
		/// multiple choice variable, returns it as such, otherwise returns null (doesn't exist, or wrong type)
		/// </summary>
		MultipleChoiceVariable? GetMultipleChoiceVariable(string name);
	}
}
