using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// MessageBoxTrigger class handles the trigger raised when a message box is to be displayed/raised.
    /// </summary>
    public class MessageBoxTrigger : EventTrigger
    {
        /// <summary>
        /// Gets the name of the event that causes the message box to show
        /// </summary>
        protected override string GetEventName()
        {
            // Must match the event name on MessageBoxRequest, since the trigger subscribes by
            // name.
            return "DisplayMessageBox";
        }
    }
}
