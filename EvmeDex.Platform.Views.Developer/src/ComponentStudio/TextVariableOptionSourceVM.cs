/*
 * Adapts the shared option-source view model to a text variable, whose option source is its answer
 * suggestion source name. Reads and writes go to that property, and a write is skipped when
 * IsNewOptionSource finds the value unchanged. Option sources of any key type are accepted.
 */
using System;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Events;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class TextVariableOptionSourceVM : VariableOptionSourceVM, ITextVariableOptionSourceVM
	{
		public TextVariableOptionSourceVM(TextVariable textVariable, IDialogService dialogService, IEventAggregator eventAggregator, IComponentRepositoryContext context, bool isNewComponent) :
			base(textVariable, dialogService, eventAggregator, context, isNewComponent)
		{ }

		protected override string GetOptionSourceFromVariable(Variable variable)
		{
			return (variable as TextVariable)?.AnswerSuggestionSourceName;
		}

		protected override void SetVariableOptionSource(Variable variable, string optionSource)
		{
			if (IsNewOptionSource(variable, optionSource))
			{
				((TextVariable)variable).AnswerSuggestionSourceName = optionSource;
			}
		}

		protected override bool IsNewOptionSource(Variable variable, string newOptionSource)
		{
			// Null and empty count as the same absent value, so clearing a source that is already
			// empty is not a change; otherwise CmpUtil decides equivalence.
			if (String.IsNullOrEmpty(((TextVariable)variable).AnswerSuggestionSourceName) && String.IsNullOrEmpty(newOptionSource))
			{
				return false;
			}
			if (CmpUtil.AreComponentStringsEquivalent(((TextVariable)variable).AnswerSuggestionSourceName, newOptionSource))
			{
				return false;
			}

			return true;
		}

		protected override string GetOptionSourcePropertyName()
		{
			return nameof(TextVariable.AnswerSuggestionSourceName);
		}

		protected override bool ValidateOptionSourceKeyType(IOptionSourceComponent optionSource)
		{
			return true;
		}

		public new TextVariable Variable
		{
			// Hides the base Variable with a typed cast; the base holds the variable through
			// GetVariable and SetVariable.
			get => (TextVariable)GetVariable();
			set => SetVariable(value);
		}
	}
}
