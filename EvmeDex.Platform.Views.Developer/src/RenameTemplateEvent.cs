using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The RenameTemplateEvent is used to notify all views that the templates should be renamed.
    /// </summary>
    public class RenameTemplateEvent : PubSubEvent<string>
    {
    }
}
