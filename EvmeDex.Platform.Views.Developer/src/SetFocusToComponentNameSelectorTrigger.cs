using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The SetFocusToComponentNameSelectorTrigger class extends the EventTrigger. It is used to detect the SetFocusToComponentNameSelector event.
    /// </summary>
    public class SetFocusToComponentNameSelectorTrigger : EventTrigger
    {
        /// <summary>
        /// The name must match the source's event name exactly, or the trigger never fires.
        /// </summary>
        protected override string GetEventName()
        {
            return "SetFocusToComponentNameSelector";
        }
    }
}
