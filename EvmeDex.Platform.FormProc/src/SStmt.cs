/*
 * A statement's text, type flags and the index of its file name.
 */
namespace EvmeDex.Platform.FormProc
{
    public struct SStmt
    {
        public string _sStmt;
        public STMT_TYPE _type;
        public int _nFileNameNdx;
    }
}
