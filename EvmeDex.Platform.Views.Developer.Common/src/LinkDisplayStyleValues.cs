/*
 * Lists every LinkDisplayStyle value through the static Values list inherited from EnumValues.
 */
using EvmeDex.Platform.Components.DialogElements;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class LinkDisplayStyleValues : EnumValues<LinkDisplayStyle>
    {
    }
}
