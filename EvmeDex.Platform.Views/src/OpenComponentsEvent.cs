/*
 * Prism pub-sub event whose payload is a sequence of IComponentDescriptor items.
 */
using EvmeDex.Platform.Content;
using Prism.Events;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views
{
    public class OpenComponentsEvent : PubSubEvent<IEnumerable<IComponentDescriptor>>
    {

    }
}
