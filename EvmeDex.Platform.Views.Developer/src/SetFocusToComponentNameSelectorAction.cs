/*
 * When triggered, moves keyboard focus to the associated selector's combo box, unless focus is
 * already inside it, so repeated triggers do nothing more.
 */
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Developer
{
    public class SetFocusToComponentNameSelectorAction : TriggerAction<ComponentNameSelector>
    {
        protected override void Invoke(object parameter)
        {
            if (AssociatedObject != null)
            {
                if (!AssociatedObject.VarComboBox.IsKeyboardFocusWithin)
                {
                    AssociatedObject.VarComboBox.Focus();
                }
            }
        }
    }
}
