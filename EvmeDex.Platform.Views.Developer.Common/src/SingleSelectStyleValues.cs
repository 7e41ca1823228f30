/*
 * Derives from EnumValues for SingleSelectStyle and adds no members.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class SingleSelectStyleValues : EnumValues<SingleSelectStyle>
    {
    }
}
