/*
 * Start and end values of a span, stored as ints.
 */
namespace EvmeDex.Platform.FormProc
{
    public struct SSpan
    {
        public int _lStart;
        public int _lEnd;
    }
}
