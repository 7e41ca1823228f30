using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// Event trigger used to trigger closing of a window
    /// </summary>
    public class CloseWindowTrigger : EventTrigger
    {
        /// <summary>
        /// gets the event name
        /// </summary>
        /// <returns>the event name that is used to close the window</returns>
        protected override string GetEventName()
        {
            // Must match the event name on CloseWindowRequest, since the trigger subscribes by
            // name.
            return "Closed";
        }
    }
}
