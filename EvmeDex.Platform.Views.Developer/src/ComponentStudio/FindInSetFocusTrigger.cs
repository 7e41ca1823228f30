/*
 * Fires its actions on the event named SetFocusEvent, the event FindInSetFocusRequest raises.
 */
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public sealed class FindInSetFocusTrigger : EventTrigger
    {
        protected override string GetEventName()
        {
            return "SetFocusEvent";
        }
    }
}
