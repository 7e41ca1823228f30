/*
 * Pairs a CompType with description text; its default value has a null Description.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public struct NewCompTypeOption
    {
        public CompType Type { get; set; }
        public string Description { get; set; }
    }
}
