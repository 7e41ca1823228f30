/*
 * Collection of span items, found by bookmark name, start bookmark or position, sortable, and
 * walked forward or backward from a position or an item; it also hands out span IDs.
 */
namespace EvmeDex.Platform.FormProc
{
    public interface ISpanList
    {
        ISpanItem AddItem(string szStmt, string szFileName, STMT_TYPE type);

        ISpanItem AddItemCopy(ISpanItem pItem);

        ISpanItem DeleteItem(ISpanItem pItem);

        ISpanItem GetItem(string szBkmkName);

        ISpanItem GetItemFromStartBkmk(string szBkmkName);

        void Sort();

        ISpanItem GetItemAt(long lPos);

        /// <summary>
        /// type defaults to STMT_ALL, which is 255 and so covers the first eight flags but not
        /// STMT_INDEX or STMT_MARKUP; pItemRange can limit the search.
        /// </summary>
        ISpanItem GetFirstItem(
          STMT_TYPE type = STMT_TYPE.STMT_ALL,
          ISpanItem pItemRange = null);

        ISpanItem GetNextItem(
          long lPos,
          STMT_TYPE type = STMT_TYPE.STMT_ALL,
          ISpanItem pItemRange = null);

        ISpanItem GetPrevItem(
          long lPos,
          STMT_TYPE type = STMT_TYPE.STMT_ALL,
          ISpanItem pItemRange = null);

        ISpanItem GetNextItem(
          ISpanItem pItem,
          STMT_TYPE type = STMT_TYPE.STMT_ALL,
          ISpanItem pItemRange = null);

        ISpanItem GetPrevItem(
          ISpanItem pItem,
          STMT_TYPE type = STMT_TYPE.STMT_ALL,
          ISpanItem pItemRange = null);

        int GetNextSpanID();

        void SetNextSpanID(int nID);
    }
}
