/*
 * Gives the shared enum-to-string converter base a resource accessor built from the
 * "UploadDestinationsViewResources" name, and the base does the conversion.
 */
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Converters;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Author.Converters
{
    public class UploadEnumToStringConverter : EnumToStringConverterBase
    {
        public UploadEnumToStringConverter()
            : base(new ResourceAccessor("UploadDestinationsViewResources"))
        {
        }
    }
}
