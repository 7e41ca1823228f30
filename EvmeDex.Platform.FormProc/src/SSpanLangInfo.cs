/*
 * Language code plus decimal and thousands separator characters for a span.
 */
namespace EvmeDex.Platform.FormProc
{
    public struct SSpanLangInfo
    {
        public ushort _lang;
        public char _cDecimalSep;
        public char _cThousandsSep;
    }
}
