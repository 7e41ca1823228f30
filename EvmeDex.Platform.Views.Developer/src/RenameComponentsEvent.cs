/*
 * A Prism pub-sub event whose payload is a RenameComponentsEventParam.
 */
using EvmeDex.Platform.Views.Developer.Common;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
    public class RenameComponentsEvent : PubSubEvent<RenameComponentsEventParam>
    {
    }
}
