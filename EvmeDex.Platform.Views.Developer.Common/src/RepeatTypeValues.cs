/*
 * Derives from EnumValues for RepeatType and adds no members.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class RepeatTypeValues : EnumValues<RepeatType>
    {
    }
}
