/*
 * Mutable value type with public fields for a name, an alternate name and an image Uri.
 */
namespace EvmeDex.Platform.Views.Common
{
    using System;

    public struct OptionData
    {
        public string ItemName;
        public Uri ImagePath;
        public string ItemAltName;
    }
}
