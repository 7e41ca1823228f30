/*
 * A statement span: bookmark names, file name, statement text and STMT_TYPE, format, SSpan
 * offsets, field number, language info, Ansd flag, Rpt indexes per level, dialog list and value
 * type.
 */
namespace EvmeDex.Platform.FormProc
{
    public interface ISpanItem
    {
        string GetStartBkmkName();

        string GetEndBkmkName();

        string GetFileName();

        string GetStmt();

        string GetFmt();

        void SetFmt(string szFmt);

        STMT_TYPE GetStmtType();

        void SetType(STMT_TYPE type);

        void GetSpan(out SSpan pSpan);

        void SetSpan(SSpan span);

        int GetFieldNum();

        void SetFieldNum(int nFieldNum);

        void SetLangInfo(SSpanLangInfo langInfo);

        void GetLangInfo(out SSpanLangInfo pLangInfo);

        bool IsAnsd();

        void SetAnsd(bool bAnsd);

        void SetRptNdxs(int[] ndxs, int cnt);

        int GetRptNdx(int level);

        int GetRptNdxDepth();

        void SetDlgList(string[] rgszList, int cnt);

        /// <summary>
        /// The caller supplies the array, and capacity gives how many entries it can take.
        /// </summary>
        void GetDlgList(string[] rgszList, int capacity);

        int GetValType();

        void SetValType(int nValType);
    }
}
