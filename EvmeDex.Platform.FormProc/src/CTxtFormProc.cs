/*
 * Presents one text document through a current PlainTextCoreFormProc, and most members pass the
 * call straight to that core. When there is no core, most members return false, TEXT_CODE.CODE,
 * _ASC or an empty string instead of calling it. Three fields hold per-level state: a virtual
 * trailer field (_insertTrailer, _atTrailer), which GetNextField, AtField, GetFieldText,
 * DeleteField, InsertHiddenField, AtEndOfPara and the marker methods all check before reaching the
 * core, and a stack that saves the parent core, insert position and trailer for each open
 * InsertFile. Calls must run in the order InsertFile, work on the inserted core, then
 * EndInsertFile, and they unwind innermost first. Table, formatting and footnote members return
 * fixed values, and a derived class overrides them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// Wraps a PlainTextCoreFormProc and supports nested file inserts: each InsertFile pushes the
    /// current core and switches to a core for the inserted file until EndInsertFile merges it
    /// back.
    /// </summary>
    public class CTxtFormProc : ITextFormProc, IFormProc, IDisposable, ITextInserter
    {
        /// <summary>
        /// The core that takes almost every call. InsertFile replaces it with a core for the
        /// inserted file and EndInsertFile puts the parent back, so between those two calls every
        /// read, write, doc variable and save acts on the inserted file's text.
        /// </summary>
        private PlainTextCoreFormProc _coreFormProc;
        /// <summary>
        /// A private copy of the marker given to the latest InsertFile. It is null at the top
        /// level, and a null value makes EndInsertFile return false. Each level saves the previous
        /// value on the stack so that it comes back in order.
        /// </summary>
        private CTxtMarker _insertPos;
        /// <summary>
        /// True while positioned on the pending insert trailer, a virtual field reported after the
        /// last real field of an inserted file.
        /// </summary>
        private bool _atTrailer;

        /// <summary>
        /// Holds one entry per InsertFile that has no matching EndInsertFile yet. A count of zero
        /// means no insert is open, and then SetInsertTrailerField ignores its argument.
        /// </summary>
        private Stack<STextFormProcInsertLevel> _insertStack = new Stack<STextFormProcInsertLevel>();

        /// <summary>
        /// Text of that virtual trailer field; empty means no trailer is produced.
        /// </summary>
        private string _insertTrailer = "";

        /// <summary>
        /// Every constructor starts at the top level, with an empty insert stack, no insert
        /// position and no trailer.
        /// </summary>
        public CTxtFormProc(FormProcMode mode)
        {
            this._coreFormProc = new PlainTextCoreFormProc(mode);
        }

        public CTxtFormProc(string filename, FormProcMode mode)
        {
            this._coreFormProc = new PlainTextCoreFormProc(filename, mode);
        }

        public CTxtFormProc(string szTxt, FormProcMode mode, bool bDropParaMarks)
        {
            this._coreFormProc = new PlainTextCoreFormProc(szTxt, mode, bDropParaMarks);
        }

        /// <summary>
        /// Only the source's core is copied into a new core. The source's insert stack, insert
        /// position and trailer are not taken, so the copy starts at the top level even if the
        /// source is inside an insert.
        /// </summary>
        public CTxtFormProc(CTxtFormProc formProc)
        {
			this._coreFormProc = new PlainTextCoreFormProc(formProc._coreFormProc);
		}

        /// <summary>
        /// Uses the given core object as is, without copying it. The caller and this wrapper then
        /// act on the same core, and Dispose here disposes it.
        /// </summary>
        public CTxtFormProc(PlainTextCoreFormProc formProc)
        {
            this._coreFormProc = formProc;
        }

        /// <summary>
        /// Returns the current core, which during an open InsertFile is the inserted file's core,
        /// not the outer one.
        /// </summary>
        public PlainTextCoreFormProc CoreFormProc { get { return _coreFormProc; } }

        public string GetErrorText()
        {
            return _coreFormProc.GetErrorText();
        }

        public void SetErrorTxt(string error)
        {
            _coreFormProc.SetErrorTxt(error);
        }

        /// <summary>
        /// Moves only the core; the trailer flag keeps its value.
        /// </summary>
        public bool GoToLastInsertPos()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.GoToLastInsertPos();
        }

        /// <summary>
        /// Applies the same null guard, then uses the two-argument overload with true.
        /// </summary>
        public bool GetNextField()
        {
            if (_coreFormProc == null)
            {
                return false;
            }
            else
            {
                return GetNextField(true);
            }
        }

        /// <summary>
        /// Reports the trailer while positioned on it and otherwise asks the core. After
        /// DeleteField clears the trailer text, this returns false even though _atTrailer is still
        /// set.
        /// </summary>
        public bool AtField()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            if (_atTrailer)
            {
                // At the trailer, the field only counts as present if trailer text is still set.
                return _insertTrailer.Count() != 0;
            }

            return _coreFormProc.AtField();
        }

        /// <summary>
        /// Worked example: an inserted file with two real fields and trailer "END" returns true,
        /// true, true (the trailer, with _atTrailer now set), then false. A further call asks the
        /// core again.
        /// </summary>
        public bool GetNextField(bool bNotPreparse)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            // The trailer is the last field; moving past it ends the scan and clears the trailer
            // state.
            if (_atTrailer)
            {
                _atTrailer = false;
                return false;
            }

            bool result = _coreFormProc.GetNextField();

            if (!result)
            {
                // When real fields run out, the trailer is reported once before the scan ends.
                if (_insertTrailer.Count() != 0)
                {
                    _atTrailer = true;
                    result = true;
                }
                else
                {
                    // With no trailer, a second attempt is made on the core, whose result is
                    // returned.
                    result = _coreFormProc.GetNextField();
                }
            }

            return result;
        }

        /// <summary>
        /// Only the position and the trailer flag are reset; _insertTrailer keeps its text. A
        /// trailer set earlier is therefore reported again when the next scan runs out of real
        /// fields.
        /// </summary>
        public bool Reset()
        {
            if (_coreFormProc == null)
            {
                return false;
            }
            
            _coreFormProc.Reset();
            _atTrailer = false;
            return true;
        }

		/// <summary>
		/// The code-reading methods act on the core directly and neither read nor change the
		/// trailer state.
		/// </summary>
		public TEXT_CODE ReadNextCode()
		{
            if (_coreFormProc == null)
            {
                // Without a core, CODE is returned as a neutral value and the out character is set
                // to '\0'.
                return TEXT_CODE.CODE;
            }
            else
            {
            	return _coreFormProc.ReadNextCode();
            }
		}

		/// <summary>
		/// On the path with no core, pc is set to '\0' so callers always receive a defined
		/// character.
		/// </summary>
		public TEXT_CODE ReadNextCode(out char pc)
		{
            if (_coreFormProc == null)
            {
                pc = '\0';
                return TEXT_CODE.CODE;
            }
            else
            {
            	return _coreFormProc.ReadNextCode(out pc);
            }
		}

        public TEXT_CODE ReadNextCode(out char pc, bool forceFullCodeSet)
        {
            if (_coreFormProc == null)
            {
                pc = '\0';
                return TEXT_CODE.CODE;
            }
            else
            {
                return _coreFormProc.ReadNextCode(out pc, forceFullCodeSet);
            }
        }


        /// <summary>
        /// Reads backwards through the core. Without a core it returns the same neutral CODE as the
        /// forward readers.
        /// </summary>
        public TEXT_CODE ReadPrevCode()
		{
            if (_coreFormProc == null)
            {
                return TEXT_CODE.CODE;
            }
            else
            {
            	return _coreFormProc.ReadPrevCode();
            }
		}

		/// <summary>
		/// pc is assigned before the null check so it is defined on both paths; the core call
		/// overwrites it.
		/// </summary>
		public TEXT_CODE ReadPrevCode(out char pc)
		{
            pc = '\0';
            if (_coreFormProc == null)
            {
                return TEXT_CODE.CODE;
            }
            else
            {
            	return _coreFormProc.ReadPrevCode(out pc);
            }
		}

		/// <summary>
		/// Peeks leave the read position where the core keeps it, which lets AtEndOfPara test the
		/// next code without consuming it.
		/// </summary>
		public TEXT_CODE PeekAtNextCode()
		{
            if (_coreFormProc == null)
            {
                return TEXT_CODE.CODE;
            }
            else
            {
            	return _coreFormProc.PeekAtNextCode();
            }
		}

		public TEXT_CODE PeekAtNextCode(out char pc)
		{
            pc = '\0';
            if (_coreFormProc == null) 
            {
                return TEXT_CODE.CODE;
            }
            else
            {
            	return _coreFormProc.PeekAtNextCode(out pc);
            }
		}

		public TEXT_CODE PeekAtPrevCode()
		{
            if (_coreFormProc == null)
            {
                return TEXT_CODE.CODE;
            }
            else
            {
            	return _coreFormProc.PeekAtPrevCode();
            }
		}

		public TEXT_CODE PeekAtPrevCode(out char pc)
		{
            pc = '\0';
            if (_coreFormProc == null)
            {
                return TEXT_CODE.CODE;
            }
            else
            {
            	return _coreFormProc.PeekAtPrevCode(out pc);
            }
		}

		/// <summary>
		/// The marker type is checked before the core, so a foreign marker fails even when there is
		/// no core. The text read runs from the marker's core position to the current position.
		/// </summary>
		public bool ReadTextFromPosToCurPos(out string text, IFormMarker mkr)
        {
            text = string.Empty;

            CTxtMarker pn = mkr as CTxtMarker;
            if (pn == null)
            {
                return false;
            }

            // A missing core counts as success with empty text; only a marker of another type
            // fails.
            return (_coreFormProc == null) || _coreFormProc.ReadTextFromPosToCurPos(out text, pn.Pos());
        }

        /// <summary>
        /// A new marker bound to this wrapper. GetPos and SetPos fill it with a core position plus
        /// the trailer flag.
        /// </summary>
        public IFormMarker AllocMarker()
        {
            return new CTxtMarker(this);
        }

        /// <summary>
        /// Has no null guard on the core. The core writes its current position into the marker's
        /// inner position object.
        /// </summary>
        public bool GetPos(IFormMarker pMkr)
        {
            CTxtMarker pn = pMkr as CTxtMarker;
            if (pn == null)
            {
                return false;
            }

            this._coreFormProc.GetPos(pn.Pos());
            // Markers record the trailer flag as well as the core position, so restoring a marker
            // also restores trailer state.
            pn.SetAtTrailer(_atTrailer);
            return true;
        }

        /// <summary>
        /// Restores both the core position and the trailer flag, so a marker taken while on the
        /// trailer puts the wrapper back on the trailer.
        /// </summary>
        public bool SetPos(IFormMarker pMkr)
        {
            CTxtMarker pn = pMkr as CTxtMarker;
            if (pn == null)
            {
                return false;
            }

            this._coreFormProc.SetPos(pn.Pos());
            _atTrailer = pn.GetAtTrailer();
            return true;
        }

        /// <summary>
        /// Character offsets come from the core, and SetTCharPos writes through the core's virtual
        /// file. Neither method changes _atTrailer.
        /// </summary>
        public virtual long GetTCharPos()
        {
            return this._coreFormProc.GetTCharPos();
        }

        public virtual void SetTCharPos(long lPos)
        {
            this._coreFormProc.GetVFile().SetTCharPos(lPos);
        }

        /// <summary>
        /// Fills the marker with the core's start position and tags it with the current trailer
        /// flag, the same way GetPos does.
        /// </summary>
        public bool GetDirectFormProcStartPos(IFormMarker mkr)
        {
            CTxtMarker pn = mkr as CTxtMarker;
            if (pn == null)
            {
                return false;
            }

            _coreFormProc.GetStartPos(pn.Pos());
            pn.SetAtTrailer(_atTrailer);
            return true;
        }

        /// <summary>
        /// The trailer is never at the end of a paragraph. Elsewhere, a peeked _HRT means the end
        /// of the paragraph, and the position is not consumed.
        /// </summary>
        public bool AtEndOfPara()
        {
            if (_atTrailer)
            {
                return false;
            }
            else
            {
                return (PeekAtNextCode() == TEXT_CODE._HRT);
            }
        }

        /// <summary>
        /// Always false, so table callers always treat plain text as being outside any table.
        /// </summary>
        public bool InTable()
        {
            return false;
        }

        public virtual bool GetTableTopPos(IFormMarker pMkr)
        {
            return false;
		}

        /// <summary>
        /// The insert goes into the current core at its position; the trailer state is not
        /// considered.
        /// </summary>
        public bool Insert(string strPtr)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.Insert(strPtr);
        }

        /// <summary>
        /// The null-conditional makes this a silent no-op when there is no core.
        /// </summary>
        public void AssociateDataWithField(string data)
        {
            _coreFormProc?.AssociateDataWithField(data);
        }

        public bool Insert(string szText, bool bInsBefEOP, string pszFontName)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return this._coreFormProc.Insert(szText, bInsBefEOP, pszFontName);
        }

        /// <summary>
        /// Completes the innermost InsertFile: the inserted core is merged into the parent at the
        /// saved insert position, then the parent's state is restored.
        /// </summary>
        public bool EndInsertFile(bool forceExcludeLastEop, out bool insertedContent)
        {
            // Set before any early return, so the out value is defined on every path.
            insertedContent = false;

            if (_coreFormProc == null)
            {
                return false;
            }

            // A null insert position means InsertFile has not been called on this level, so there
            // is nothing to merge.
            if (_insertPos == null)
            {
                return false;
            }

            if (_insertStack.Count == 0)
            {
                return false;
            }

            // The innermost level comes off first; its fields describe the parent of the core
            // being closed.
            STextFormProcInsertLevel level = _insertStack.Pop();

            // The merge happens before the current core is replaced, because the inserted core is
            // passed as the source.
            level._coreFormProc.InsertFormProc(_insertPos.Pos(), _coreFormProc, out insertedContent);

            // From here the wrapper no longer refers to the inserted core; the parent core has
            // received its content.
            _coreFormProc = level._coreFormProc;

            if (_coreFormProc == null)
            {
                throw new InvalidOperationException("Form proc stack had a null form proce resulting in a null core form proce");
            }
            
            // The parent's insert position and trailer come back. An outer level's trailer set
            // before the nested insert is then reported again once that level's fields run out.
            _insertPos = level._insertPos;
            _insertTrailer = level._insertTrailer;
            _atTrailer = false;

            // Reports the error state of the restored parent core after the merge.
            return !_coreFormProc.HasError();
        }

        /// <summary>
        /// Only another CTxtFormProc is accepted, and its current core is passed. If that wrapper
        /// is inside an InsertFile, this is the inserted file's core.
        /// </summary>
        public bool Insert(ITextFormProc pFormProc, INSERT_FILE_OPTIONS options)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            CTxtFormProc pFormProcT = pFormProc as CTxtFormProc;
            if (pFormProcT == null)
            {
                return false;
            }

            return _coreFormProc.Insert(pFormProcT.CoreFormProc, options);
        }

        public bool Insert(TEXT_CODE code)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.Insert(code);
        }

        public virtual bool Insert(EvmeDex.Platform.Utility.TCharVFile pvf)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.Insert(pvf);
		}

        /// <summary>
        /// The short form uses INSERT_FILE_OPTIONS.KEEP_NONE.
        /// </summary>
        public bool InsertFile(string szLogicalFilename, string szPhysicalFilename, IFormMarker pMkr)
        {
            return InsertFile(szLogicalFilename, szPhysicalFilename, pMkr, INSERT_FILE_OPTIONS.KEEP_NONE);
        }

        /// <summary>
        /// Opens the physical file as a new core and makes it current; the caller must balance this
        /// with EndInsertFile.
        /// </summary>
        public bool InsertFile(string szLogicalFilename, string szPhysicalFilename, IFormMarker pMkr, INSERT_FILE_OPTIONS options)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            // A null marker also fails here, because the type test is false for null.
            if (!(pMkr is CTxtMarker))
            {
                return false;
            }

            // Copies the marker so later moves of the caller's marker do not shift the insert
            // position.
            CTxtMarker mkr = new CTxtMarker(this);
            mkr.Duplicate(pMkr);

            STextFormProcInsertLevel level = new STextFormProcInsertLevel();

            // The parent's core, insert position and trailer are saved so nested inserts can be
            // unwound in order.
            level._coreFormProc = _coreFormProc;
            level._insertPos = _insertPos;
            level._options = options;
            level._insertTrailer = _insertTrailer;
            
            // Worked example: with outer text A, InsertFile(B) pushes {A, null, ""} and
            // InsertFile(C) pushes {B, posA, trailerB}. The first EndInsertFile pops the second
            // level, merges C into B at posB and restores posA. The second EndInsertFile merges B
            // into A.
            _insertStack.Push(level);

            // The inserted core opens in the same mode as the parent core.
            FormProcMode mode = _coreFormProc.FormProcMode;
            _coreFormProc = new PlainTextCoreFormProc(szPhysicalFilename, mode);
            // Starts the new core at its last insert position.
            _coreFormProc.GoToLastInsertPos();

            // EndInsertFile merges into the popped parent core at this position, so the marker is
            // expected to hold a position in the parent's text.
            _insertPos = mkr;

            // A trailer belongs to one insert level, so the new level begins without one.
            _insertTrailer = "";
            _atTrailer = false;

            return true;
        }

        /// <summary>
        /// Has no null guard, unlike most members.
        /// </summary>
        public int StripFile(out string buffer)
        {
            return _coreFormProc.StripFile(out buffer);
        }

        /// <summary>
        /// Passes a null end marker, and the core receives it as null.
        /// </summary>
        public void Delete(IFormMarker pAt)
        {
            Delete(pAt, null);
        }

        /// <summary>
        /// A missing core is a silent no-op, but markers of the wrong type throw. The end marker is
        /// checked before the start marker.
        /// </summary>
        public void Delete(IFormMarker pAt, IFormMarker pEnd)
        {
            if (_coreFormProc == null)
            {
                return;
            }

            CTxtMarker pnAt = pAt as CTxtMarker;
            CTxtMarker pnEnd = pEnd as CTxtMarker;
            // A null end marker is allowed and passed on as null; a marker of the wrong type is
            // rejected.
            if ((pEnd != null) && (pnEnd == null))
            {
                throw new ArgumentException("Invalid marker type used.");
            }

            if (pnAt == null)
            {
                throw new ArgumentException("Invalid marker type used.");
            }

            // Both markers are unwrapped to their core positions before the call.
            _coreFormProc.Delete(pnAt.Pos(), (pnEnd == null) ? null : (IFormMarker)pnEnd.Pos());
		}

		/// <summary>
		/// Does nothing here; a derived class supplies the behaviour.
		/// </summary>
		public virtual void Clear()
		{
       	}

		public virtual bool NextTableCell()
		{
            return false;
       	}

		public bool CopyTableRow()
		{
            return CopyTableRow(false);
		}

        /// <summary>
        /// Sets the error text on the core and returns false for any includeText value, because
        /// this wrapper has no tables.
        /// </summary>
        public bool CopyTableRow(bool includeText)
        {
            SetErrorTxt("Attempting to copy a table row outside of a table");
            return false;
        }

		/// <summary>
		/// Always false.
		/// </summary>
		public bool PasteTableRow()
		{
            return false;
		}

		/// <summary>
		/// Unlike most members, this throws when there is no core instead of returning false.
		/// </summary>
		public void Copy(IFormMarker pAt)
        {
            if (_coreFormProc == null)
            {
                throw new InvalidOperationException("Core form processor not allocated.");
            }

            CTxtMarker pnAt = pAt as CTxtMarker;
            if (pnAt == null)
            {
                throw new ArgumentException("Invalid marker type used.");
            }

            _coreFormProc.Copy(pnAt.Pos());
        }

        public bool Paste()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.Paste();
        }

        public void DeleteEmptyParagraph()
        {
            _coreFormProc.DeleteEmptyParagraph();
        }

        public bool DeleteEndOfPara()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.DeleteEndOfPara();
        }

        public bool Save()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.Save();
        }

        /// <summary>
        /// The short forms pass UnknownFileType and null options to the full overload.
        /// </summary>
        public bool SaveAs(string szFilename)
        {
            return SaveAs(szFilename, EvmeDex.Platform.Utility.FileType.UnknownFileType, null);
        }

        public bool SaveAs(string szFilename, EvmeDex.Platform.Utility.FileType fileType)
        {
            return SaveAs(szFilename, fileType, null);
        }

        public bool SaveAs(string szFilename, EvmeDex.Platform.Utility.FileType fileType, string optionsJSON)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.SaveAs(szFilename, fileType, optionsJSON);
        }

        /// <summary>
        /// Reports the current core's file name, which during an open InsertFile is the inserted
        /// core's.
        /// </summary>
        public virtual string GetFileName()
        {
            if (_coreFormProc == null)
            {
                return string.Empty;
            }

            return _coreFormProc.GetFileName();
        }

        public bool SetFieldText(string szText)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.SetFieldText(szText);
        }

        /// <summary>
        /// A fixed type tag, independent of the loaded file.
        /// </summary>
        public virtual string GetFormType()
        {
            return "TXT";
        }

        /// <summary>
        /// Always false here.
        /// </summary>
        public virtual bool Reload()
        {
            return false;
        }

        public virtual long Length()
        {
			return _coreFormProc.Length();
		}

        public virtual FORMPROC_SPECIFIC_TYPE GetSpecificType()
        {
            return EvmeDex.Platform.Utility.FORMPROC_SPECIFIC_TYPE.FST_TXT; 
        }

        public bool GetFieldText(out string fldText)
        {
            return GetFieldText(out fldText, true);
        }

        /// <summary>
        /// At the trailer the trailer text is returned and the core is not consulted. For example,
        /// with trailer "END" the result is fldText "END" and true.
        /// </summary>
        public bool GetFieldText(out string fldText, bool bNotPreparse)
        {
            fldText = string.Empty;

            if (_coreFormProc == null)
            {
                return false;
            }

            if (_atTrailer)
            {
                fldText = fldText + _insertTrailer;
                return true;
            }

            return _coreFormProc.GetFieldText(out fldText, bNotPreparse);
        }

        public IDotCmdFormProc CreateDotCmdFormProc()
        {
            return _coreFormProc.CreateDotCmdFormProc();
        }

        public void FreeDotCmdFormProc(IDotCmdFormProc pFormProc)
        {
            _coreFormProc.FreeDotCmdFormProc(pFormProc);
        }

        /// <summary>
        /// Without a core every character is treated as _ASC.
        /// </summary>
        public virtual TEXT_CODE CharToType(char ch)
        {
            if (_coreFormProc == null)
            {
                return TEXT_CODE._ASC;
            }

            return _coreFormProc.CharToType(ch);
        }

        /// <summary>
        /// Worked example: the text "a\r\nb" yields the codes _ASC, _HRT, _ASC, which add up to 1 +
        /// 2 + 1 = 4 characters.
        /// </summary>
        protected long CodeSize(TEXT_CODE code)
        {
            // Same rule as the extension: a hard return takes 2 characters, all else 1.
            return (code == TEXT_CODE._HRT) ? 2 : 1;
        }

        /// <summary>
        /// Available to derived classes only, and it forwards to the core.
        /// </summary>
        protected bool InsertUnicodeChar(uint dwChar)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.InsertUnicodeChar(dwChar);
        }

        /// <summary>
        /// Disposes the current core, which is also reachable through CoreFormProc and is shared
        /// with any caller that passed it to the constructor.
        /// </summary>
        public void Dispose()
        {
            this._coreFormProc.Dispose();
        }

        /// <summary>
        /// The marker is passed on unconverted, unlike GetPos and SetPos, which unwrap a
        /// CTxtMarker. _atTrailer is not changed.
        /// </summary>
        public bool SetPosAtField(IFormMarker mkr)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.SetPosAtField(mkr);
        }

        /// <summary>
        /// Gives the same result as GetDirectFormProcStartPos, including the trailer flag on the
        /// marker.
        /// </summary>
        public bool GetStartOfEmbeddedFormProcPos(IFormMarker mkr)
        {
            return GetDirectFormProcStartPos(mkr);
        }

        public bool GetNextFieldInCell()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.GetNextFieldInCell();
        }

        /// <summary>
        /// Has no null guard; goes straight to the current core.
        /// </summary>
        public void SetPreParseMode(bool preParseModeOn)
        {
            this._coreFormProc.SetPreParseMode(preParseModeOn);
        }

        public bool Append(string txt)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.Append(txt);
        }

        public bool Append(TEXT_CODE code)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.Append(code);
        }

        public bool InsertFieldAtCharPos(string text)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.InsertFieldAtCharPos(text);
        }

        /// <summary>
        /// Without a core, the out message is set to a fixed text so that callers always receive
        /// one.
        /// </summary>
        public bool IsValidFileInsertPos(IFormMarker mkr, INSERT_FILE_OPTIONS options, out string errorText)
        {
            if (_coreFormProc == null)
            {
                errorText = "Internal Error";
                return false;
            }

            return _coreFormProc.IsValidFileInsertPos(mkr, options, out errorText);
        }

        /// <summary>
        /// Without a core, the out start marker is null and false is returned.
        /// </summary>
        public bool InsertFileBuf(byte[] pBuf, int lBufSize, out IFormMarker ppStartPos)
        {
            if (_coreFormProc == null)
            {
                ppStartPos = null;
                return false;
            }

            return _coreFormProc.InsertFileBuf(pBuf, lBufSize, out ppStartPos);
        }

        public bool InsertFileBuf(byte[] pBuf, int lBufSize, out IFormMarker ppStartPos, INSERT_FILE_OPTIONS options)
        {
            if (_coreFormProc == null)
            {
                ppStartPos = null;
                return false;
            }

            return _coreFormProc.InsertFileBuf(pBuf, lBufSize, out ppStartPos, options);
        }

        public bool InsertField(string field)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.InsertField(field);
        }

        public bool InsertHiddenField(string field)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            // From the trailer, the core is moved to its last insert position first so the hidden
            // field lands in the file text.
            if (_atTrailer)
            {
                // After the hidden field is inserted, _atTrailer stays set, so the next
                // GetNextField still ends the scan.
                _coreFormProc.GoToLastInsertPos();
            }

            return _coreFormProc.InsertHiddenField(field);
        }

        public bool InsertFieldAtEndOfRow(string field)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.InsertFieldAtEndOfRow(field);
        }

        /// <summary>
        /// Passing an empty string turns the trailer off for this level, because AtField and
        /// GetNextField test for nonzero length.
        /// </summary>
        public void SetInsertTrailerField(string field)
        {
            // Trailers apply only inside an inserted file; outside any insert the call is ignored.
            if (_insertStack.Count == 0)
            {
                return;
            }

            _insertTrailer = field;
        }

        public void InsertTableSeekingField(string fieldText)
        {
            _coreFormProc.InsertTableSeekingField(fieldText);
        }

        public bool DeleteEndOfParaAfterInsert()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.DeleteEndOfParaAfterInsert();
        }

        public bool DeleteField()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            // Deleting the trailer field just clears its text; the file itself is not changed.
            if (_atTrailer)
            {
                // AtField then reports false, while _atTrailer stays set until the next
                // GetNextField returns false.
                _insertTrailer = "";
                return true;
            }

            return _coreFormProc.DeleteField();
        }

        public bool HideField()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.HideField();
        }

        public bool MoveToFieldEnd()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.MoveToFieldEnd();
        }

        /// <summary>
        /// Document variables go to the current core, so inside an insert they belong to the
        /// inserted file's core.
        /// </summary>
        public bool SetDocVar(string name, string val)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.SetDocVar(name, val);
        }

        /// <summary>
        /// Has no null guard; the core sets val.
        /// </summary>
        public void GetDocVar(string name, out string val)
        {
            _coreFormProc.GetDocVar(name, out val);
        }

        public bool DeleteDocVar(string name)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.DeleteDocVar(name);
        }

        public int GetMaxDocVarSize()
        {
            return _coreFormProc.GetMaxDocVarSize();
        }

        public bool CanCreateSpanItem()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.CanCreateSpanItem();
        }

        public ISpanItem CreateSpanItem(string stmt, string fileName, STMT_TYPE type)
        {
            return _coreFormProc.CreateSpanItem(stmt, fileName, type);
        }

        public void SetNextSpanID(int nSpanID)
        {
            _coreFormProc.SetNextSpanID(nSpanID);
        }

        public bool BeginMark(ISpanItem pItem)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.BeginMark(pItem);
        }

        public bool EndMark(ISpanItem pItem)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.EndMark(pItem);
        }

        public bool IsField()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.IsField();
        }

        public bool HasEscapedFieldMkr()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.HasEscapedFieldMkr();

        }

        public void SetIntraTableDeleteMode(bool intraTableDeleteModeOn)
        {
            _coreFormProc.SetIntraTableDeleteMode(intraTableDeleteModeOn);
        }

        public void SetContiguousDeleteMode(bool contiguousDeleteModeOn)
        {
            _coreFormProc.SetContiguousDeleteMode(contiguousDeleteModeOn);
        }

        public bool PurgeSpanInfo(bool delModTextBkmks, bool delAnsBkmks)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.PurgeSpanInfo(delModTextBkmks, delAnsBkmks);
        }

        public bool AppendFile(string filename, INSERT_FILE_OPTIONS options)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.AppendFile(filename, options);
        }

        public bool AppendFiles(string[] files, INSERT_FILE_OPTIONS options)
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.AppendFiles(files, options);
        }

        /// <summary>
        /// With no core this reports no error.
        /// </summary>
        public bool HasError()
        {
            if (_coreFormProc == null)
            {
                return false;
            }

            return _coreFormProc.HasError();
        }

        /// <summary>
        /// The marker goes to the core unconverted.
        /// </summary>
        public void FreeMarker(IFormMarker mkr)
        {
            _coreFormProc.FreeMarker(mkr);
        }

        public FORMPROC_CLASS GetClass()
        {
            return _coreFormProc.GetClass();
        }
        
        #region functions overridden by derived class.
        
        /// <summary>
        /// The formatting hooks return true and do nothing, so callers can go on with plain text; a
        /// derived class overrides them to emit formatting.
        /// </summary>
        public virtual bool BeginRun()
        {
            return true;
        }

        public virtual bool EndRun()
        {
            return true;
        }

        public virtual bool BeginEndOfRowText()
        {
            return true;
        }

        public virtual bool EndEndOfRowText()
        {
            return true;
        }

        public virtual bool BeginBold()
        {
            return true;
        }

        public virtual bool BeginItalic()
        {
            return true;
        }

        public virtual bool BeginSuper()
        {
            return true;
        }

        public virtual bool BeginHidden()
        {
            return true;
        }

        /// <summary>
        /// The colour components are ignored here.
        /// </summary>
        public virtual bool BeginFgndColor(byte byRed, byte byGreen, byte byBlue)
        {
            return true;
        }

        public virtual bool BeginBgndColor(byte byRed, byte byGreen, byte byBlue)
        {
            return true;
        }

        public virtual bool BeginFootnote(bool bIsEndNote, int id)
        {
            return true;
        }

        public virtual bool EndFootnote()
        {
            return true;
        }

        public virtual bool InsertAutoFootnoteChar()
        {
            return true;
        }

        public virtual bool SetInsertMode(bool on)
        {
            return true;
        }

        /// <summary>
        /// Always reports true, whatever was passed to SetInsertMode.
        /// </summary>
        public virtual bool GetInsertMode()
        {
            return true;
        }

        /// <summary>
        /// The id is always 0 here. Because the call goes through BeginRun, an override of BeginRun
        /// also takes effect for footnote references.
        /// </summary>
        public virtual bool BeginFootnoteRef(bool isEndnote, out int pnId)
        {
            pnId = 0;
            return BeginRun();
        }

        /// <summary>
        /// Routes through EndRun, the counterpart of BeginFootnoteRef.
        /// </summary>
        public virtual bool EndFootnoteRef()
        {
            return EndRun();
        }

        public virtual bool InsertTxt(string text)
        {
            Util.NotImplemented();
            return false;
        }

        #endregion

    }
}
