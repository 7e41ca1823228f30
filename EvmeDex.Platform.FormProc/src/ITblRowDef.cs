/*
 * Table row definition passed to BeginRow; only its column count is set.
 */
namespace EvmeDex.Platform.FormProc
{
    public interface ITblRowDef
    {
        void SetColCnt(int nColCnt);
    }
}
