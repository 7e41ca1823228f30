using Prism.Events;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The RemoveTemplatesEvent is used to notify all views that the templates are to be removed from all the fields.
    /// </summary>
    public class RemoveTemplatesEvent: PubSubEvent<IEnumerable<string>>
    {
    }
}
