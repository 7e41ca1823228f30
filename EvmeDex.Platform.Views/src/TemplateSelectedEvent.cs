/*
 * Prism pub-sub event whose subscribers receive a TemplateIdentifier as the payload.
 */
using EvmeDex.Platform.Views.Common;
using Prism.Events;

namespace EvmeDex.Platform.Views
{
    public class TemplateSelectedEvent : PubSubEvent<TemplateIdentifier>
    {
    }
}
