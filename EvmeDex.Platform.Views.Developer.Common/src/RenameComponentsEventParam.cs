/*
 * Carries the descriptors of the components to rename, together with an optional callback that
 * takes each newly created Component.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public sealed class RenameComponentsEventParam
    {
        public RenameComponentsEventParam(
            IEnumerable<IComponentDescriptor> componentDescriptors,
            Action<Component> onCompCreatedCallback = null
            )
        {
            // The descriptors are required. The callback defaults to null, so callers must check
            // it before they invoke it.
            ComponentDescriptors = componentDescriptors ?? throw new ArgumentNullException(nameof(componentDescriptors));
            OnCompCreatedCallback = onCompCreatedCallback;
        }

        public IEnumerable<IComponentDescriptor> ComponentDescriptors { get; }
        public Action<Component> OnCompCreatedCallback { get; }
    }
}
