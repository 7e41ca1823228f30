/*
 * Lists every FieldWidth value through the static Values list inherited from EnumValues.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class FieldWidthValues : EnumValues<FieldWidth> { }
}
