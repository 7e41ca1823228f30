/*
 * Carries the data for a dialog about deleting one component: its title, the component and a
 * sequence of component references.
 */
using System.Collections.Generic;
using System.ComponentModel;
using EvmeDex.Platform.Components;

using EvmeDex.Platform.Views.Common;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public sealed class DeleteSingleComponentInteractionRequest : RequestContextBase
    {
        public DeleteSingleComponentInteractionRequest(string title, Component component, IEnumerable<ComponentReference> references)
        {
            Component = component;
            // The sequence is stored as given, so a lazy sequence is enumerated each time it is
            // read.
            References = references;
            Title = title;
        }

        public override string Title { get; }

        public Component Component { get; set; }

        public IEnumerable<ComponentReference> References { get; set; }
    }
}
