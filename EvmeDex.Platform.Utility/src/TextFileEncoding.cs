/*
 * Explicit numbers keep stored encoding values stable even if members are reordered.
 */
namespace EvmeDex.Platform.Utility
{
    public enum TextFileEncoding
    {
        TFE_ANSI    = 0,
        TFE_UTF16   = 1,
        TFE_UTF16BE = 2,
        TFE_UTF8    = 3
    }
}
