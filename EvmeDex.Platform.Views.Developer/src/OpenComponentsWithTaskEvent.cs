/*
 * Prism pub/sub event carrying OpenComponentsWithTaskEventArgs to subscribers.
 */
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
    public class OpenComponentsWithTaskEvent : PubSubEvent<OpenComponentsWithTaskEventArgs> { }
}
