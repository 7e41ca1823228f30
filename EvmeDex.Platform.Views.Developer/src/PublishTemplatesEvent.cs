/*
 * Prism pub/sub event whose payload is a sequence of strings.
 */
using Prism.Events;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer
{
    public class PublishTemplatesEvent : PubSubEvent<IEnumerable<string>> { }
}
