/*
 * Derives from EnumValues for MultiSelectStyle and adds no members.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class MultiSelectStyleValues : EnumValues<MultiSelectStyle>
    {
    }
}
