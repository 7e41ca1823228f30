using System;
using System.Text;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// Base for text form procs. It keeps the at-field state and a cached end-of-field position,
    /// and builds field reading, replacing, hiding and deleting out of the abstract cursor
    /// primitives (GetPos, SetPos, ReadNextCode, Insert, Delete).
    /// </summary>
    public abstract class CTextFormProc : ITextFormProc
    {
        #region Member variables

        /// <summary>
        /// Set by GetFieldText, SetFieldText and IsField. It is cleared by DeleteField,
        /// MoveToFieldEnd (when it scans) and Reset.
        /// </summary>
        protected bool _bAtField;

        /// <summary>
        /// _pEndOfField is valid only while this flag is true. Every text-changing method clears
        /// the flag, because an edit can shift the stored position.
        /// </summary>
        protected bool _bEndOfFieldSet;
        protected IFormMarker _pEndOfField;

        protected string _filename;
        protected FormProcMode _mode;
        protected bool _bInPreParseMode;
        protected CSpanList _pSpanList;
        protected bool _bHasEscapedFldMkr;
        #endregion

        #region Constants

        public const int MAX_FORM_TYPE_SIZE = 64;
        public const int MAX_FIELD_LOCATION_LENGTH = 250;

        /// <summary>
        /// 171 and 187 are the Latin-1 code points of the left and right guillemets, which delimit
        /// a field.
        /// </summary>
        public const byte TEXT_LEFT_CHEV = 171;
        public const byte TEXT_RIGHT_CHEV = 187;

        public const byte TEXT_BEGIN_FIELD = TEXT_LEFT_CHEV;
        public const byte TEXT_END_FIELD = TEXT_RIGHT_CHEV;

        #endregion

        #region Abstract members

        public abstract bool GetPos(IFormMarker pMkr);
        public abstract bool SetPos(IFormMarker pMkr);
        public abstract void SetErrorTxt(string szTxt);
        public abstract void Dispose();
        public abstract string GetErrorText();
        public abstract IFormMarker AllocMarker();
        public abstract bool InTable();
        public abstract bool Insert(string text);
        public abstract void AssociateDataWithField(string data);
        public abstract bool InsertFile(string logicalFilename, string physicalFilename, IFormMarker mkr);
        public abstract bool InsertFile(string logicalFilename, string physicalFilename, IFormMarker mkr, INSERT_FILE_OPTIONS options);
        public abstract bool SaveAs(string filename);
        public abstract bool SaveAs(string filename, FileType fileType);
        public abstract bool SaveAs(string filename, FileType fileType, string optionsJSON);
        public abstract bool GetNextField();
        public abstract bool GetNextField(bool notPreparse);
        public abstract FORMPROC_SPECIFIC_TYPE GetSpecificType();
        public abstract TEXT_CODE ReadNextCode();
        public abstract TEXT_CODE ReadNextCode(out char pc);
        public abstract TEXT_CODE ReadNextCode(out char pc, bool forceFullCodeSet);
        public abstract TEXT_CODE ReadPrevCode();
        public abstract TEXT_CODE ReadPrevCode(out char pc);
        public abstract TEXT_CODE PeekAtNextCode();
        public abstract TEXT_CODE PeekAtNextCode(out char pc);
        public abstract TEXT_CODE PeekAtPrevCode();
        public abstract TEXT_CODE PeekAtPrevCode(out char pc);
        public abstract bool AtEndOfPara();
        public abstract bool Insert(string text, bool insBefEOP, string fontName);
        public abstract bool Insert(ITextFormProc pFormProc, INSERT_FILE_OPTIONS options);
        public abstract bool Insert(TEXT_CODE code);
        public abstract int StripFile(out string buffer);
        public abstract bool CopyTableRow();
        public abstract bool CopyTableRow(bool includeText);
        public abstract bool PasteTableRow();
        public abstract void Copy(IFormMarker pAt);
        public abstract bool Paste();
        public abstract bool DeleteEndOfPara();
        public abstract void Delete(IFormMarker at);
        public abstract void Delete(IFormMarker at, IFormMarker end);

        #endregion

        #region IFormProc Interface Members

        #region Constructors and destructors

        protected CTextFormProc()
        {
            _bAtField = false;
            _bEndOfFieldSet = false;
            _pEndOfField = null;
            _mode = FormProcMode.TEMPLATE_READ_ONLY;
            _bInPreParseMode = false;
            _pSpanList = null;
            _bHasEscapedFldMkr = false;
        }

        /// <summary>
        /// Copies settings but not position state: the at-field and end-of-field fields always
        /// start reset, and the span list is never shared with the source.
        /// </summary>
        protected void Duplicate(CTextFormProc formProc)
        {
            _bAtField = false;
            _bEndOfFieldSet = false;
            _pEndOfField = null;
            _filename = formProc._filename;
            _mode = formProc._mode;
            _bInPreParseMode = formProc._bInPreParseMode;
            if (_pSpanList != null)
            {
                _pSpanList = null;
            }

            _bHasEscapedFldMkr = formProc._bHasEscapedFldMkr;
        }

        protected virtual bool InPreParseMode()
        {
            return _bInPreParseMode;
        }

        /// <summary>
        /// Creates the span list on first use, so _pSpanList being null only means no span has been
        /// needed yet.
        /// </summary>
        protected ISpanList ImpGetSpanList()
        {
            if (_pSpanList == null)
                _pSpanList = new CSpanList();
            return _pSpanList;
        }

        /// <summary>
        /// Goes through the virtual GetSpanList, not ImpGetSpanList. The base GetSpanList returns
        /// null, so a subclass must override it before calling this.
        /// </summary>
        protected ISpanItem ImpCreateSpanItem(string szStmt, string szFileName, STMT_TYPE type)
        {
            return GetSpanList().AddItem(szStmt, szFileName, type);
        }

        #endregion

        #region TextFormProc

        public CTextFormProc(FormProcMode mode)
        {
            _bAtField = false;
            _bEndOfFieldSet = false;
            _pEndOfField = null;
            _mode = mode;
            _bInPreParseMode = false;
            _pSpanList = null;
            _bHasEscapedFldMkr = false;
        }

        /// <summary>
        /// Calls Duplicate on a fresh object, which leaves _mode set to the source's mode rather
        /// than the default TEMPLATE_READ_ONLY.
        /// </summary>
        public CTextFormProc(CTextFormProc formProc)
        {
            Duplicate(formProc);
        }

        #endregion

        #region Reading/Writing Text

        /// <summary>
        /// Saves the cursor, inserts at the last insert position, then restores the cursor, so the
        /// caller's position does not change.
        /// </summary>
        public virtual bool Append(String szTxt)
        {
            _bEndOfFieldSet = false;

            IFormMarker mkr = AllocMarker();
            if (mkr == null)
                return false;

            GetPos(mkr);
            // The base GoToLastInsertPos does nothing, so without an override the text is inserted
            // at the current position.
            GoToLastInsertPos();
            Insert(szTxt);
            SetPos(mkr);
            FreeMarker(mkr);

            // Returns true when no error text is present, so true means the append
            // succeeded.
            return !HasError();
        }

        public virtual bool Append(TEXT_CODE code)
        {
            _bEndOfFieldSet = false;

            IFormMarker mkr = AllocMarker();
            if (mkr == null)
                return false;

            GetPos(mkr);
            GoToLastInsertPos();
            Insert(code);
            SetPos(mkr);
            FreeMarker(mkr);

            // Same return sense as the string overload: true when no error text is set.
            return !HasError();
        }

        public virtual bool ReadTextFromPosToCurPos(out string pStr, IFormMarker pMkr)
        {
            pStr = string.Empty;
            return false;
        }

        public virtual bool GoToLastInsertPos()
        {
            // This is not a complete implementation of this function, but it provides a default behavior to
            // get things going for form procs that don't support this function.  So use this function at your own risk.
            return false;
        }

        public virtual bool GetNextFieldInCell()
        {
            // This is not a complete implementation of this function, but it provides a default behavior to
            // get things going for form procs that don't support this function.  So use this function at your own risk.
            return false;
        }

        /// <summary>
        /// Positions the cursor on the next begin-field code at or after pMkr. Returns false when
        /// the end of file comes first.
        /// </summary>
        public virtual bool SetPosAtField(IFormMarker pMkr)
        {
            if (!SetPos(pMkr))
            {
                return false;
            }

            IFormMarker tmpMkr = AllocMarker();
            if (tmpMkr == null)
            {
                return false;
            }

            // move until we find our field
            TEXT_CODE code = PeekAtNextCode();
            GetPos(tmpMkr);
            // tmpMkr records the position before each code is consumed, so the final SetPos leaves
            // the cursor just ahead of the _BF code rather than past it.
            for (; code != TEXT_CODE._BF && code != TEXT_CODE._EOF; code = ReadNextCode())
            {
                GetPos(tmpMkr);
            }

            // If the first peeked code is already _BF or _EOF, the loop body never runs and tmpMkr
            // still holds the starting position.
            SetPos(tmpMkr);

            FreeMarker(tmpMkr);

            return code == TEXT_CODE._BF;
        }

        public virtual bool GetStartOfEmbeddedFormProcPos(IFormMarker pMkr)
        {
            // This is not a complete implementation of this function, but it provides a default behavior to
            // get things going for form procs that don't support this function.  So use this function at your own risk.
            return false;
        }

        public virtual bool GetDirectFormProcStartPos(IFormMarker pMkr)
        {
            // This is not a complete implementation of this function, but it provides a default behavior to
            // get things going for form procs that don't support this function.  So use this function at your own risk.
            return false;
        }

        /// <summary>
        /// The base rejects only IMAGE_VAR; every other option combination is accepted at any
        /// position.
        /// </summary>
        public virtual bool IsValidFileInsertPos(IFormMarker pMkr, INSERT_FILE_OPTIONS options, out string sError)
        {
            if (options.HasFlag(INSERT_FILE_OPTIONS.IMAGE_VAR))
            {
                sError = "Unsupported location for a file insertion.";
                return false;
            }

            sError = string.Empty;
            return true;
        }

        public virtual bool EndInsertFile(bool bForceExcludeLastEop, out bool insertedContent)
        {
            insertedContent = false;
            // This is not a complete implementation of this function, but it provides a default behavior to
            // get things going for form procs that don't support this function.  So use this function at your own risk.
            return true;
        }

        public virtual bool AppendFile(String szFilename, INSERT_FILE_OPTIONS options)
        {
            // This is not a complete implementation of this function, but it provides a default behavior to
            // get things going for form procs that don't support this function.  So use this function at your own risk.
            return false;
        }

        public virtual bool AppendFiles(String[] pFiles, INSERT_FILE_OPTIONS options)
        {
            // This is not a complete implementation of this function, but it provides a default behavior to
            // get things going for form procs that don't support this function.  So use this function at your own risk.
            return false;
        }

        #endregion

        #region Field manipulation

        /// <summary>
        /// Short-circuit evaluation: if inserting the begin marker fails, no text or end marker is
        /// written after it.
        /// </summary>
        public virtual bool InsertFieldAtCharPos(string szText)
        {
            return Insert(TEXT_CODE._BF) && Insert(szText) && Insert(TEXT_CODE._EF);
        }

        #endregion

        #region PreParse Member Functions

        public virtual void FreeMarker(IFormMarker pMkr)
        {
            // This is not a complete implementation of this function, but it provides a default behavior to
            // get things going for form procs that don't support this function.  So use this function at your own risk.
        }

        // sets pre-parse mode
        public virtual void SetPreParseMode(bool bOn)
        {
            _bInPreParseMode = bOn;
        }

        #endregion

        #region Field manipulation functions

        // gets the text from the start of the field, without moving the current position, until the end of field marker is hit
        public virtual bool GetFieldText(out string fldText)
        {
            return GetFieldText(out fldText, true);
        }

        /// <summary>
        /// Collects the text up to the end-field code and then restores the cursor. Hyphen codes
        /// become '-' and other non-text codes are dropped. The end-field position is cached for
        /// MoveToFieldEnd.
        /// </summary>
        public virtual bool GetFieldText(out string fldText, bool bNotPreparse)
        {
            StringBuilder sb = new StringBuilder();
            fldText = string.Empty;

            TEXT_CODE code = PeekAtNextCode();
            IFormMarker start = AllocMarker();
            if (start == null)
            {
                return false;
            }

            GetPos(start);

            // only turn this on if we are pre-parsing
            if (!bNotPreparse)
            {
                SetPreParseMode(!bNotPreparse);
            }

            char c;
            // The first code read is discarded, on the assumption that it is the field's own begin
            // marker.
            code = ReadNextCode(out c);
            while (code != TEXT_CODE._EOF && code != TEXT_CODE._EF && !HasError())
            {
                code = ReadNextCode(out c);

                // discard non-text codes
                if (code == TEXT_CODE._ASC)
                {
                    sb.Append(c);
                }
                else if (code == TEXT_CODE._HYP)
                {
                    c = '-';
                    sb.Append(c);
                }
                else if (code == TEXT_CODE._BF)
                {
                    // A nested begin marker only records an error; the error also ends the loop
                    // through HasError.
                    SetErrorTxt("Begin-field markers are not allowed inside EvmeDex fields.");
                }
            }

            if (code != TEXT_CODE._EF)
            {
                SetErrorTxt("The end-of-field marker is missing.");
            }

            // store the end of field pos
            if (_pEndOfField == null)
            {
                _pEndOfField = AllocMarker();
            }

            if (_pEndOfField != null)
            {
                GetPos(_pEndOfField);
                _bEndOfFieldSet = true;
            }

            SetPos(start);

            FreeMarker(start);

            _bAtField = true;

            fldText = sb.ToString();
            return !HasError();
        }


        // replaces the text of the field at the current position, leaving the position at the start of the field
        public virtual bool SetFieldText(string szText)
        {
            _bEndOfFieldSet = false;

            TEXT_CODE code = PeekAtNextCode();
            bool bRetval = true;
            IFormMarker startPos = AllocMarker();
            IFormMarker startTextPos = AllocMarker();
            IFormMarker endTextPos = AllocMarker();

            // If any marker could not be allocated, nothing is moved or edited, but FreeMarker is
            // still called on all three, including any null ones.
            if (startPos == null || startTextPos == null || endTextPos == null)
            {
                bRetval = false;
            }

            if (bRetval)
            {
                GetPos(startPos);
                code = ReadNextCode();	// move past the <<

                // here we have to parse out the field name
                GetPos(startTextPos);
                code = ReadNextCode();
                // startTextPos moves forward until just before the first ASCII code, which skips
                // formatting codes that come before the text.
                for (; code != TEXT_CODE._ASC && code != TEXT_CODE._EOF && code != TEXT_CODE._EF; code = ReadNextCode())
                {
                    GetPos(startTextPos);
                }

                if (code == TEXT_CODE._ASC)
                {
                    // we are after the field name
                    GetPos(endTextPos);
                    code = ReadNextCode();
                    // endTextPos is taken before each read, so it ends just before the end-field
                    // code. The deleted range therefore keeps the closing marker.
                    for (; code != TEXT_CODE._EOF && code != TEXT_CODE._EF; code = ReadNextCode())
                    {
                        GetPos(endTextPos);
                    }

                    if (code == TEXT_CODE._EF)
                    {
                        SetPos(startTextPos);

                        // this should start off deleting the field name
                        Delete(startTextPos, endTextPos);

                        // now we can insert the text
                        SetPos(startTextPos);
                        Insert(szText);
                    }
                }
                SetPos(startPos);
            }

            FreeMarker(startPos);
            FreeMarker(startTextPos);
            FreeMarker(endTextPos);

            _bAtField = true;

            return bRetval;
        }

        // deletes the field at the current location
        public virtual bool DeleteField()
        {
            _bEndOfFieldSet = false;

            TEXT_CODE code = PeekAtNextCode();
            bool bRetval = false;

            IFormMarker start = AllocMarker();
            IFormMarker end = AllocMarker();
            // GetPos is called before the null check, so a null start marker is still passed to
            // GetPos.
            GetPos(start);	// save start pos for the delete range

            if (start != null && end != null)
            {
                code = ReadNextCode();
                if (code == TEXT_CODE._BF)
                {
                    // move along until we reach an end of field
                    code = ReadNextCode();
                    for (; code != TEXT_CODE._EOF && code != TEXT_CODE._EF; code = ReadNextCode())
                    {
                    }

                    if (code == TEXT_CODE._EF)
                    {
                        GetPos(end);
                        SetPos(start);

                        // delete from the start position to the current position (which is the end of the field)
                        Delete(start, end);
                        bRetval = true;
                    }
                }
            }

            FreeMarker(start);
            FreeMarker(end);

            _bAtField = false;

            return bRetval;
        }

        // hides the field at the current location
        public virtual bool HideField()
        {
            string szText;
            GetFieldText(out szText, true);
            DeleteField();
            // InsertHiddenField returns !HasError(), so true here means no error is present.
            return InsertHiddenField(szText);
        }

        public virtual bool InsertHiddenField(String szField)
        {
            _bEndOfFieldSet = false;
            BeginRun();
            BeginHidden();
            Insert(TEXT_CODE._BF);	// <<
            Insert(szField);
            Insert(TEXT_CODE._EF);
            EndRun();

            return !HasError();
        }

        // clears the field state
        public virtual bool Reset()
        {
            _bAtField = false;
            _bEndOfFieldSet = false;
            return true;
        }

        public virtual bool AtField()
        {
            return _bAtField;
        }

        /// <summary>
        /// Uses the cached end position from GetFieldText when it is available. Otherwise it scans
        /// from a begin marker and leaves the cursor just after the end-field code.
        /// </summary>
        public virtual bool MoveToFieldEnd()
        {
            if (_bEndOfFieldSet)
            {
                SetPos(_pEndOfField);
                return true;
            }
            else
            {
                TEXT_CODE code = PeekAtNextCode();
                if (code != TEXT_CODE._BF)
                {
                    return false;
                }

                code = ReadNextCode();
                while (code != TEXT_CODE._EOF && code != TEXT_CODE._EF)
                {
                    code = ReadNextCode();
                }

                _bAtField = false;
                _bEndOfFieldSet = false;
                return code == TEXT_CODE._EF;
            }
        }

        public virtual bool Save()
        {
            if (string.IsNullOrEmpty(_filename))
            {
                SetErrorTxt("empty file name");
                return false;
            }

            return SaveAs(_filename);
        }

        public virtual string GetFileName()
        {
            return _filename;
        }

        #region Field operations

        /// <summary>
        /// Field text counts only when ASCII, hyphen or tab codes come before the end marker. A
        /// begin marker seen before any text sets the sticky escaped-marker flag. The cursor is
        /// always restored.
        /// </summary>
        public virtual bool IsField()
        {
            if (HasError())
            {
                return false;
            }

            TEXT_CODE code = PeekAtNextCode();
            IFormMarker mkr = AllocMarker();
            if (mkr == null)
            {
                return false;
            }

            GetPos(mkr);

            char c;
            code = ReadNextCode(out c);

            bool bHasText = false;
            bool bHasEscapedFldMkr = false;
            bool done = false;

            while (!done && code != TEXT_CODE._EOF && !HasError())
            {
                code = ReadNextCode(out c);
                switch (code)
                {
                    case TEXT_CODE._HYP:
                    case TEXT_CODE._ASC:
                    case TEXT_CODE._TAB:
                        bHasText = true;
                        break;
                    case TEXT_CODE._BF:
                        if (!bHasText)
                        {
                            // _bHasEscapedFldMkr is only ever set here, never cleared; Reset does
                            // not touch it.
                            bHasEscapedFldMkr = true;
                            done = true;
                        }
                        break;
                    case TEXT_CODE._EF:
                        done = true;
                        break;
                }
            }

            if (bHasEscapedFldMkr)
            {
                _bHasEscapedFldMkr = true;
            }

            SetPos(mkr);

            FreeMarker(mkr);

            _bAtField = true;

            return (!HasError()) && bHasText;
        }

        public virtual bool HasEscapedFieldMkr()
        {
            return _bHasEscapedFldMkr;
        }
        #endregion
        #endregion

        #region Adding to field arrays - text style, doc variables

        /// <summary>
        /// Forwards with KEEP_NONE. The base four-argument overload always fails and returns a null
        /// start position.
        /// </summary>
        public virtual bool InsertFileBuf(byte[] pBuf, int lBufSize, out IFormMarker ppStartPos)
        {
            return InsertFileBuf(pBuf, lBufSize, out ppStartPos, INSERT_FILE_OPTIONS.KEEP_NONE);
        }

        public virtual bool InsertFileBuf(byte[] pBuf, int lBufSize, out IFormMarker ppStartPos, INSERT_FILE_OPTIONS options)
        {
            ppStartPos = null;
            return (false);
        }

        #endregion


        public virtual bool InsertField(string szField)
        {
            _bEndOfFieldSet = false;

            Insert(TEXT_CODE._BF);	// <<
            Insert(szField);
            Insert(TEXT_CODE._EF);

            return (!HasError());
        }

        public virtual bool InsertFieldAtEndOfRow(string szField)
        {
            return (true);
        }

        public virtual void SetInsertTrailerField(string szField)
        {
            InsertField(szField);
        }

        public void InsertTableSeekingField(string fieldText)
        {
            InsertField(fieldText);
        }


        #region Deletion and Block operations
        public virtual bool DeleteEndOfParaAfterInsert()
        {
            return (DeleteEndOfPara());
        }

        public virtual void DeleteEmptyParagraph()
        {
            Util.NotImplemented();
        }
        #endregion


        public virtual bool InsertTxt(string text)
        {
            Util.NotImplemented();
            return (false);
        }

        #region Text style interface
        public virtual bool BeginRun() { return (true); }

        public virtual bool EndRun() { return (true); }

        public virtual bool BeginEndOfRowText() { return (true); }

        public virtual bool EndEndOfRowText() { return (true); }

        public virtual bool BeginBold() { return (true); }

        public virtual bool BeginItalic() { return (true); }

        public virtual bool BeginSuper() { return (true); }

        public virtual bool BeginHidden() { return (true); }

        public virtual bool BeginFgndColor(byte byRed, byte byGreen, byte byBlue) { return (true); }

        public virtual bool BeginBgndColor(byte byRed, byte byGreen, byte byBlue) { return (true); }

        public virtual bool BeginFootnote(bool bIsEndNote, int id) { return (true); }

        public virtual bool EndFootnote() { return (true); }

        public virtual bool InsertAutoFootnoteChar() { return (true); }

        public virtual bool SetInsertMode(bool on) { return (true); }

        public virtual bool GetInsertMode() { return (true); }
        #endregion

        #region Document Variables

        public virtual bool SetDocVar(string szName, string szVal)
        {
            return (false);
        }

        public virtual void GetDocVar(string szName, out string psValue)
        {
            psValue = null;
        }

        public virtual bool DeleteDocVar(string szName)
        {
            return (false);
        }

        public virtual int GetMaxDocVarSize() 
        { return 0; }
        #endregion

        #region XREF Header Copying / Updating

        #region SPAN ITEMS
        public virtual bool CanCreateSpanItem()
        { return (false); }

        public virtual ISpanItem CreateSpanItem(string szStmt, string szFileName, STMT_TYPE type) 
        { return null; }

        public virtual void SetNextSpanID(int nSpanID) { }

        public virtual bool BeginMark(ISpanItem pItem) 
        { return false; }

        public virtual bool EndMark(ISpanItem pItem) 
        { return false; }

        public virtual ISpanList GetSpanList() { return (null); }

        public virtual bool ReconstructTemplate(ISpanList pSpanList) { return (false); }
        #endregion

        #endregion

        #region Dot Command FormProc

        public virtual IDotCmdFormProc CreateDotCmdFormProc() { return (null); }

        public virtual void FreeDotCmdFormProc(IDotCmdFormProc pFormProc) { }
        #endregion

        #region Misc.

        public virtual void SetIntraTableDeleteMode(bool bOn) { }

        public virtual void SetContiguousDeleteMode(bool bOn) { }

        public virtual bool PurgeSpanInfo(bool bDelModTextBkmks,
            bool bDelAnsBkmks)
        { return true; }

        #endregion

        /// <summary>
        /// HasError depends entirely on GetErrorText: any non-empty error text counts as an error.
        /// </summary>
        public bool HasError()
        {
            return (!string.IsNullOrEmpty(GetErrorText()));
        }

        public virtual FORMPROC_CLASS GetClass()
        {
            return (FORMPROC_CLASS.FC_TEXT);
        }
        #region Footnote references
        /// <summary>
        /// pnId is always 0 in the base; only the run boundary is emitted.
        /// </summary>
        public virtual bool BeginFootnoteRef(bool isEndnote, out int pnId) { pnId = 0; return BeginRun(); }

        public virtual bool EndFootnoteRef() { return EndRun(); }
        #endregion
       
        #endregion
    }
}
