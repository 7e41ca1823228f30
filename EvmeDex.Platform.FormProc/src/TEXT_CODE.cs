/*
 * Kinds of item that ReadNextCode, ReadPrevCode and the Peek methods return.
 */
namespace EvmeDex.Platform.FormProc
{
    public enum TEXT_CODE
    {
        CODE,
        _EOF,
        _HRT,
        _SRT,
        _HPG,
        _SPG,
        _HYP,
        _ASC,
        _TAB,
        _BB,
        _EB,
        _BF,
        _EF,
        RWST,
        RWND,
        CLND,
        NONE,
    }
}
