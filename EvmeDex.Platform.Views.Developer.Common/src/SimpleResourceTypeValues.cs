/*
 * Offers a shared static list that holds only ResourceType.Text; any changes made to it are seen
 * by every reader.
 */
using EvmeDex.Platform.Components;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class SimpleResourceTypeValues
    {
        public static List<ResourceType> Values { get; } = new List<ResourceType>
        {
            ResourceType.Text
        };
    }
}
