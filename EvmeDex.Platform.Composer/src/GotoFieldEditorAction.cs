using System.Windows.Controls;
using EvmeDex.Platform.Views.Developer;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Composer
{
    /// <summary>
    /// Implements an <see cref="EventTrigger"/>'s <see cref="TriggerAction{T}"/>
    /// that moves keyboard focus to the fields view when the event is triggered.
    /// </summary>
    public class GotoFieldEditorAction : TriggerAction<ComposerTemplateView>
    {
        /// <summary>
        /// When invoked, the action moves keyboard focus to the fields view.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            // Does nothing if the trigger is detached or the window exposes no fields view.
            GetFieldsView()?.MoveFocusToFieldsViewByKeyboard();
        }

        private FieldsView GetFieldsView()
        {
            if (AssociatedObject == null)
                return null;

            return AssociatedObject.FieldsView;
        }
    }
}
