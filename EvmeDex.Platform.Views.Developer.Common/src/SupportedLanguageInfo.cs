/*
 * Holds, in public fields, a language code, its name, and the characters it uses to separate
 * thousands and decimals.
 */
using EvmeDex.Platform.Language;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class SupportedLanguageInfo
    {
        public LanguageCode _code;
        public string _name;
        public char _thousandsSeparator;
        public char _decimalSeparator;
    }
}
