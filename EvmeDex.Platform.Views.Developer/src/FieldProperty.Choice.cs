using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer
{
    public partial class FieldProperty<ValueT>
    {
        /// <summary>
        /// Stores a new choice and the state of HasChoice. With makeParentChoices the owner and its
        /// ancestors make their decision choices, so the branch holding this property becomes the
        /// chosen one. A locked choice, or a call made while the choice is being set, is ignored.
        /// </summary>
        protected void SetChoice(ValueT value, bool makeParentChoices, bool hasChoice)
        {
            if (IsChoiceLocked || _choiceChanging)
                return;

            try
            {
                _choiceChanging = true;

                if (HasChoice == hasChoice && EqualityComparer<ValueT>.Default.Equals(_choice, value))
                    return;

                _choice = value;
                HasChoice = hasChoice;

                if (makeParentChoices)
                    Owner?.ApplyToSelfAndAncestors(node => node.MakeDecisionChoice());

                RaisePropertyChanged("Choice");
                RaisePropertyChanged("HasNonEmptyChoice");
                RaisePropertyChanged("ResolvedChoice");
                ResolvedChoiceChanged?.Invoke(this, System.EventArgs.Empty);
                ChoiceChanged?.Invoke(this, System.EventArgs.Empty);
            }
            finally
            {
                _choiceChanging = false;
            }
        }
    }
}
