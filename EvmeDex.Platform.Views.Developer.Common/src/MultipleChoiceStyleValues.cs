/*
 * Derives from EnumValues for MultipleChoiceStyle and adds no members.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class MultipleChoiceStyleValues : EnumValues<MultipleChoiceStyle>
    {
    }
}
