/*
 * Derives from EnumValues for MergeAlignment and adds no members.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class MergeAlignmentValues : EnumValues<MergeAlignment>
    {
    }
}
