/*
 * Lists every DisplayTextIn value through the static Values list inherited from EnumValues.
 */
using EvmeDex.Platform.Components.DialogElements;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class DisplayTextInValues : EnumValues<DisplayTextIn>
    {
    }
}
