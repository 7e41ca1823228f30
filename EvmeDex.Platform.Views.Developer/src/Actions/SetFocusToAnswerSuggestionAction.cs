/*
 * Moves keyboard focus to the option source selector of the attached
 * TextVariableDisplayPropertiesView when a trigger fires. Nothing happens if no view is attached
 * or focus is already within that selector.
 */
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Developer.Actions
{
    public class SetFocusToAnswerSuggestionAction : TriggerAction<TextVariableDisplayPropertiesView>
    {
        protected override void Invoke(object parameter)
        {
            if (AssociatedObject != null && !AssociatedObject.OptionSourceSelector.IsKeyboardFocusWithin)
            {
                AssociatedObject.OptionSourceSelector.SetFocus();
            }
        }
    }
}
