/*
 * Prism pub-sub event whose subscribers receive an IComponentDescriptor as the payload.
 */
using EvmeDex.Platform.Content;
using Prism.Events;

namespace EvmeDex.Platform.Views
{
    public class ComponentSelectedEvent : PubSubEvent<IComponentDescriptor>
    {
    }
}
