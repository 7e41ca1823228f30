using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Composer
{
    /// <summary>
    /// Implements an event trigger that fires on the GotoFieldEditor event.
    /// </summary>
    public class GotoFieldEditorTrigger : EventTrigger
    {
        /// <summary>
        /// Overrides <see cref="EventTrigger.GetEventName"/> to specify the source object
        /// trigger source event.
        /// </summary>
        protected override string GetEventName()
        {
            // Uses nameof so the trigger keeps matching if the event is renamed. The source object
            // must therefore be a GotoFieldEditorRequest, or another type with an event of that
            // name.
            return nameof(GotoFieldEditorRequest.GotoFieldEditor);
        }
    }
}
