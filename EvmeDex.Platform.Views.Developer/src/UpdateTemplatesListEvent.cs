using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// A custom event to communicate that the templates list should be updated. 
    /// </summary>
    /// <seealso cref="Prism.Events.PubSubEvent" />
    public class UpdateTemplatesListEvent : PubSubEvent<bool>
    {

    }
}
