/*
 * Derives from EnumValues for PromptPosition and adds no members.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class PromptPositionValues : EnumValues<PromptPosition>
    {
    }
}
