/*
 * Concrete subclass of EnumValues for TrueFalseGroupType that adds no members.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class TrueFalseGroupTypeValues : EnumValues<TrueFalseGroupType>
    {
    }
}
