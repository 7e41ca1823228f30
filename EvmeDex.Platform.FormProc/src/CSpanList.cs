using System;
using System.Collections.Generic;

using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.FormProc
{
    #region Types

    #region CSpanList

    /// <summary>
    /// Stores a list of CSpanItems.
    /// </summary>
    public class CSpanList : ISpanList
    {
        /// <summary>
        /// Entries pair with span items by position, so appending keeps earlier positions
        /// unchanged.
        /// </summary>
        private List<string> _cmpFileNames = null;  //List of file names referenced in _spanItems.  (Empty string equates to no file.)
        private List<string> _fmts = null;          //List of placeholder formats.
        private List<CSpanItem> _spanItems = null;  //List of CSpanItems.
        /// <summary>
        /// Holds integers rather than items, so it has to be rebuilt whenever the span items change
        /// or it stops matching the list.
        /// </summary>
        private List<int> _spanDict = null;         // used for extremely fast lookup by location
        /// <summary>
        /// When true, the span list is still waiting to be sorted before position lookups can rely
        /// on its order.
        /// </summary>
        private bool _bDoSpanSort;
        /// <summary>
        /// Each entry pairs a statement with a prompt name, so the same statement text under two
        /// prompt names gives two entries.
        /// </summary>
        private List<SStmt> _stmts = null;          //List of stmt and promptname combos.
        private List<SSpanLangInfo> _langs = null;          //List of language infos.
        private List<List<string>> _dlgLists = null;   //List of dialog lists.
        /// <summary>
        /// Holds the last error text for this list; callers read it through GetError and HasError.
        /// </summary>
        private string _psError;
        /// <summary>
        /// Next bookmark ID to hand out. It starts at 0, and AppendSpanItem only moves it forward,
        /// so it never reuses an ID even if an item is later removed.
        /// </summary>
        private int _nNextSpanID = 0;

        #region Inline Member Functions

        /// <summary>
        /// The ID is taken from the counter before the item is added. If pItem is null this throws
        /// before anything changes. If _spanItems is null, the counter has already advanced when
        /// Add throws, so that ID is skipped.
        /// </summary>
        private void AppendSpanItem(CSpanItem pItem) 
        { 
            // Post-increment gives the item the current value and then advances the counter. With
            // the counter at 5, this item gets 5 and the next append gets 6.
            pItem._bkmkID = _nNextSpanID++; 
            // The item goes on the end of the list and is not placed by position, so appending
            // alone does not keep the list in document order.
            _spanItems.Add(pItem);
        }
        internal int GetStmtNdx(SStmt stmt) { Util.NotImplemented(); if (_cmpFileNames == null) { _cmpFileNames = null; } if (_fmts == null) { _fmts = null; } if (_spanItems == null) { _spanItems = null; } if (_spanDict == null) { _spanDict = null; } if (_stmts == null) { _stmts = null; } if (_langs == null) { _langs = null; } if (_dlgLists == null) { _dlgLists = null; } _psError = string.Empty; return 0; }
        internal SStmt GetStmt(int ndx) { Util.NotImplemented(); return new SStmt(); }
        private void AppendStmt(SStmt pStmt) { Util.NotImplemented(); }
        private int GetLangNdx(SSpanLangInfo langInfo) { Util.NotImplemented(); return 0; }
        private SSpanLangInfo GetLang(int ndx) { Util.NotImplemented(); return new SSpanLangInfo(); }
        private void AppendLang(SSpanLangInfo pLangInfo) { Util.NotImplemented(); }
        private int GetFmtNdx(string szFmt) { Util.NotImplemented(); return 0; }
        private string GetFmt(int ndx) { Util.NotImplemented(); return null; }
        private void AppendFmt(string szFmt) { Util.NotImplemented(); }
        private string GetCmpFileName(int ndx) { Util.NotImplemented(); return null; }
        internal int GetCmpFileNameNdx(string szFileName) { Util.NotImplemented(); return 0; }
        private void AppendCmpFileName(string szFileName) { Util.NotImplemented(); }
        private int GetDlgListNdx(List<string> dlgList) { Util.NotImplemented(); return 0; }
        private void AppendDlgList(List<string> dlgList) { Util.NotImplemented(); }
        private List<string> GetDlgList(int ndx) { Util.NotImplemented(); return null; }
        private bool WriteStringsToProc(string szBaseName, string szVal, ITextFormProc pProc) { Util.NotImplemented(); return false; }
        private bool ReadStringsFromProc(string szBaseName, out string ps, ITextFormProc pProc) { Util.NotImplemented(); ps = null; return false; }
        private CSpanItem FindUpToPos(long lPos) { Util.NotImplemented(); return null; }
        private int FindUpToPosDictNdx(long lPos) { Util.NotImplemented(); return 0; }
        private int GetDictNdx(CSpanItem pItem) { Util.NotImplemented(); return 0; }
        private bool SpanItemMatchesFilter(CSpanItem pItem, STMT_TYPE type) { Util.NotImplemented(); return false; }
        private void UpdateSpanDict() { Util.NotImplemented(); }

    /// <summary>Constructor for a CSpanList object.</summary>
    public CSpanList() { Util.NotImplemented(); }

        /// <summary>
        /// Appends a new CSpanitem to CSpanItemList.
        /// </summary>
        /// <param name="szStmt">String representation for a statement.</param>
        /// <param name="szFileName">Optional filename to which this span corresponds.</param>
        /// <param name="type">Type of statement.</param>
        /// <returns>The added span item.</returns>
        public CSpanItem AppendNewSpanItem(string szStmt, string szFileName, STMT_TYPE type) { Util.NotImplemented(); return null; }

        /// <summary>
        /// Writes the CSpanList to a text form procedure.
        /// </summary>
        /// <param name="pProc">Destination text form procedure for writing data.  
        /// The caller should call BeginWrite() before calling this function and 
        /// EndWrite() after this function has been called.</param>
        /// <returns>True if successful, false if not.</returns>
        public bool WriteToFormProc(ITextFormProc pProc) { Util.NotImplemented(); return false; }

        #endregion //Inline Member Functions

        #region Methods

        /// <summary>
        /// Passes a series of strings encoding a CSpanList to the member function.
        /// </summary>
        /// <param name="szSpans">Encoded spans data to read.</param>
        /// <param name="szStmts">Encoded statements data to read.</param>
        /// <param name="szFmts">Encoded placeholder formats data to read.</param>
        /// <param name="szFileNames">Encoded file name data to read.</param>
        /// <param name="szLangs">Encoded language attribute data to read.</param>
        /// <param name="szDlgLists">Encoded dialog list data to read.</param>
        public void SetDataFromStrings(string szSpans, string szStmts, string szFmts, string szFileNames, string szLangs, string szDlgLists) { }
        /// <summary>
        /// Reads a CSpanList from a text form procedure.
        /// </summary>
        /// <param name="pProc">Source text form procedure for reading data.
        /// The caller should call BeginRead() before calling this function and
        /// EndRead() after this function has been called.</param>
        /// <returns>True if successful, false if not.</returns>
        public bool ReadFromFormProc(ITextFormProc pProc) { Util.NotImplemented(); return false; }

        /// <summary>
        /// Returns the error string.
        /// </summary>
        /// <returns>string</returns>
        public string GetError() { Util.NotImplemented(); return null; }

        /// <summary>
        /// Returns true if this object encountered an error.
        /// </summary>
        /// <returns>bool</returns>
        public bool HasError() { Util.NotImplemented(); return false; }

        /// <summary>
        /// Sets the error string.
        /// </summary>
        /// <param name="szError">string</param>
        public void SetError(string szError) { Util.NotImplemented(); }

        #region ISpanList members

        /// <summary>
        /// Creates a new SpanItem and adds it to the list.
        /// </summary>
        /// <param name="szStmt">Logic statement</param>
        /// <param name="szFileName">File in which the statement resides</param>
        /// <param name="type">Statement type indicator</param>
        /// <returns>Newly created SpanItem with the given properties</returns>
        virtual public ISpanItem AddItem(string szStmt, string szFileName, STMT_TYPE type) { Util.NotImplemented(); return null; }
        /// <summary>
        /// Copies a SpanItem and adds it to the list.
        /// </summary>
        /// <param name="pItem">SpanItem to copy</param>
        /// <returns>New copy of SpanItem</returns>
        virtual public ISpanItem AddItemCopy(ISpanItem pItem) { Util.NotImplemented(); return null; }
        /// <summary>
        /// Removes the SpanItem from the list if it exists.
        /// </summary>
        /// <param name="pItem">SpanItem that should not exist in the SpanList</param>
        /// <returns>pItem</returns>
        virtual public ISpanItem DeleteItem(ISpanItem pItem) { Util.NotImplemented(); return null; }

        /// <summary>
        /// Returns the first SpanItem whose bookmark name is the passed name.
        /// </summary>
        /// <param name="szBkmkName">Span bookmark name</param>
        /// <returns>First SpanItem whose bookmark name is the passed name</returns>
        virtual public ISpanItem GetItem(string szBkmkName) { Util.NotImplemented(); return null; }
        /// <summary>
        /// Returns the first SpanItem whose start bookmark name is the passed name.
        /// </summary>
        /// <param name="szBkmkName">Span start bookmark name</param>
        /// <returns>First SpanItem whose start bookmark name is the passed name</returns>
        virtual public ISpanItem GetItemFromStartBkmk(string szBkmkName) { Util.NotImplemented(); return null; }

        /// <summary>
        /// Sorts the span list.
        /// </summary>
        virtual public void Sort() { Util.NotImplemented(); }

        /// <summary>
        /// Retrieves the item at the passed position.
        /// </summary>
        /// <param name="lPos">Cumulative document position</param>
        /// <returns>Item starting at given position if exists; otherwise NULL</returns>
        virtual public ISpanItem GetItemAt(long lPos) { Util.NotImplemented(); return null; }

        /// <summary>
        /// Gets the first item in the given statement range.
        /// </summary>
        /// <param name="type">A statement type to filter SpanItems with</param>
        /// <param name="pItemRange">Only SpanItems within this range will return</param>
        /// <returns>First item that matches the filter; NULL if none exists</returns>
        virtual public ISpanItem GetFirstItem(STMT_TYPE type, ISpanItem pItemRange) { Util.NotImplemented(); return null; }
        /// <summary>
        /// Gets the next item in the given statement range.
        /// </summary>
        /// <param name="type">A statement type to filter SpanItems with</param>
        /// <param name="pItemRange">Only SpanItems within this range will return</param>
        /// <returns>Next item that matches the filter; NULL if none exists</returns>
        virtual public ISpanItem GetNextItem(long lPos, STMT_TYPE type = STMT_TYPE.STMT_ALL, ISpanItem pItemRange = null) { Util.NotImplemented(); return null; }
        /// <summary>
        /// Gets the previous item in the given statement range.
        /// </summary>
        /// <param name="type">A statement type to filter SpanItems with</param>
        /// <param name="pItemRange">Only SpanItems within this range will return</param>
        /// <returns>Previous item that matches the filter; NULL if none exists</returns>
        virtual public ISpanItem GetPrevItem(long lPos, STMT_TYPE type = STMT_TYPE.STMT_ALL, ISpanItem pItemRange = null) { Util.NotImplemented(); return null; }
        /// <summary>
        /// Gets the next item after the passed one in the given statement range.  The passed item must belong to this list.
        /// </summary>
        /// <param name="type">A statement type to filter SpanItems with</param>
        /// <param name="pItemRange">Only SpanItems within this range will return</param>
        /// <returns>Next item that matches the filter; NULL if none exists</returns>
        virtual public ISpanItem GetNextItem(ISpanItem pItem, STMT_TYPE type, ISpanItem pItemRange) { Util.NotImplemented(); return null; }
        /// <summary>
        /// Gets the previous item before the passed one in the given statement range.  The passed item must belong to this list.
        /// </summary>
        /// <param name="type">A statement type to filter SpanItems with</param>
        /// <param name="pItemRange">Only SpanItems within this range will return</param>
        /// <returns>Previous item that matches the filter; NULL if none exists</returns>
        virtual public ISpanItem GetPrevItem(ISpanItem pItem, STMT_TYPE type = STMT_TYPE.STMT_ALL, ISpanItem pItemRange = null) { Util.NotImplemented(); return null; }

        /// <summary>
        /// Returns the next free span ID number.
        /// </summary>
        /// <returns>int representing next unused span ID.</returns>
        virtual public int GetNextSpanID() { Util.NotImplemented(); return 0; }
        /// <summary>
        /// Sets the next free span ID number.
        /// </summary>
        virtual public void SetNextSpanID(int nID) {  Util.NotImplemented(); }
        #endregion //ISpanList members

        #region BookMark and DocVar names

        /// <summary>
        /// Checks to see if the szName is an acceptable variable / bookmark name
        /// </summary>
        /// <param name="szName"></param>
        /// <returns>True or False</returns>
        public static bool IsSpanDocVarName(string szName) { Util.NotImplemented(); return false; }
        /// <summary>
        /// Checks to see if the szName is an acceptable bookmark name
        /// </summary>
        /// <param name="szName"></param>
        /// <returns>True or False</returns>
        public static bool IsSpanBkmkName(string szName) { Util.NotImplemented(); return false; }
        /// <summary>
        /// Checks to see if the szName is an acceptable bookmark name for modified text.
        /// </summary>
        /// <param name="szName"></param>
        /// <returns>True or False</returns>
        public static bool IsSpanModTextBkmkName(string szName) { Util.NotImplemented(); return false; }

        #endregion

        #endregion //Methods

    } //CSpanList

    #endregion //CSpanList

    #endregion //Types
}
