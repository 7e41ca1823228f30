/*
 * Plain holder for the descriptors to open and a task that tracks their opening.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class OpenComponentsWithTaskEventArgs
    {
        public IEnumerable<IComponentDescriptor> ComponentDescriptors;
        public Task CompletionTask;
    }
}
