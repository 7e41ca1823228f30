using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// Triggers an action when a <see cref="Prism.Interactivity.InteractionRequest.IInteractionRequestAware"/> triggers a notification.
    /// </summary>
    public class OpenFileDialogTrigger : EventTrigger
    {
        /// <summary>
        /// The name returned here must match an event on the request object that the trigger is
        /// bound to.
        /// </summary>
        protected override string GetEventName()
        {
            return "FileDialogOpened";
        }
    }
}
