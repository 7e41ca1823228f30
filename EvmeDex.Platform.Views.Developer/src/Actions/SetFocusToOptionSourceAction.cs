/*
 * Gives keyboard focus to the VarComboBox of the attached SelectionVariableOptionsView when a
 * trigger fires. Nothing happens if no view is attached or focus already lies within the combo
 * box.
 */
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Developer.Actions
{
    public class SetFocusToOptionSourceAction : TriggerAction<SelectionVariableOptionsView>
    {
        protected override void Invoke(object parameter)
        {
            if (AssociatedObject != null && !AssociatedObject.VarComboBox.IsKeyboardFocusWithin)
            {
                AssociatedObject.VarComboBox.Focus();
            }
        }
    }
}
