using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// Triggers an action when a <see cref="Prism.Interactivity.InteractionRequest.IInteractionRequestAware"/> triggers a notification.
    /// </summary>
    public class SaveFileDialogTrigger : EventTrigger
    {
        protected override string GetEventName()
        {
            // The name is taken with nameof, so renaming the event keeps this trigger bound to it.
            return nameof(SaveFileDialogRequest.SaveDialogOpened);
        }
    }
}
