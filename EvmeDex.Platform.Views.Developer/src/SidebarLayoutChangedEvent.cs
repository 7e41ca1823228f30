using EvmeDex.Platform.Views.Developer.ComponentStudio;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The SidebarLayoutChangedEvent is used to notify views that the sidebar layout of a component has changed.
    /// </summary>
    public class SidebarLayoutChangedEvent : PubSubEvent<BaseComponentViewModel>
    {
    }
}
