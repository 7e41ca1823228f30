/*
 * Prism pub-sub event that delivers a ComponentUndoneEventArgs payload to its subscribers.
 */
using EvmeDex.Platform.Components;
using Prism.Events;

namespace EvmeDex.Platform.Views
{
    public class ComponentUndoneEvent : PubSubEvent<ComponentUndoneEventArgs>
    {
    }
}
