/*
 * Implements a dot-command form processor over a character buffer (TCharVFile). One cursor record,
 * _curPos, holds the position, current and previous character, and size of the last character
 * read. ReadCode reads a single character and updates _curPos. ReadNextChar adds forced
 * upper-casing and chevron detection on top of it, and GetNextEntity and DeleteField read through
 * these. Edits such as Insert, SetText and DeleteField rewrite the buffer and then reset _curPos
 * to match the new file position. Markers are copies of _curPos: GetPos copies it out, and SetPos
 * copies it back and moves the file just past the marked character.
 */
using EvmeDex.Platform.Utility;
using System;
using System.Text;

namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// Character formatting is tracked only as nesting depths kept in _curPos's state; font, zoom
    /// and link calls are accepted and ignored.
    /// </summary>
    public class CTXTDotCmdFormProc : CBaseDotCmdFormProc, ITextFormProcExtender
    {
        /// <summary>
        /// Every read and edit goes through this buffer; after a read its file position sits _size
        /// ahead of _curPos's position.
        /// </summary>
        TCharVFile _pVF;
        /// <summary>
        /// Record of the last character read; a _ch of '\0' with _size 0 marks a bare position, as
        /// left by inserts and deletes.
        /// </summary>
        private CTXTDotCmdMkr _curPos = new CTXTDotCmdMkr();

        /// <summary>
        /// Owns a fresh buffer with TextDef.TXF_INSERT set; the other constructor uses the caller's
        /// buffer as given, without setting that flag.
        /// </summary>
        public CTXTDotCmdFormProc()
        {
            _pVF = new TCharVFile();
            _pVF.InclFlag(TextDef.TXF_INSERT);
        }

        public CTXTDotCmdFormProc(TCharVFile pVF)
        {
            _pVF = pVF;
        }

        private TCharVFile GetVFile() { return _pVF; }

        /// <summary>
        /// Explicit implementation, so the buffer is reachable only through the internal
        /// ITextFormProcExtender interface.
        /// </summary>
        TCharVFile ITextFormProcExtender.GetVFile()
        {
            return GetVFile();
        }

        public override bool GetNextField(out string pFldText, bool bDeleteField, DestDepthOption destDepthOption, out BoundaryType pBoundaryType)
        {
            return base.GetNextField(out pFldText, bDeleteField, destDepthOption, out pBoundaryType);
        }

        /// <summary>
        /// Deletion starts at _curPos's position, so the character last read is removed too, and it
        /// runs through the closing Util.TEXT_RIGHT_CHEV, while pFldText gets only the characters
        /// in between. Example: with the left chevron just read at index 1, followed by "xy" and
        /// the right chevron, the loop stops with the file at 5, 4 characters from index 1 are
        /// deleted, and pFldText is "xy". Without a closing chevron, everything up to the end is
        /// taken.
        /// </summary>
        public override bool DeleteField(out string pFldText, DestDepthOption destDepthOption)
        {
            // Snapshot taken before reading, so the character before the deleted span can be
            // restored as _chPrev afterwards.
            CTXTDotCmdMkr prevPos = new CTXTDotCmdMkr();
            GetPos(prevPos);
            StringBuilder pchFldText = new StringBuilder();
            long startPos = this._curPos.GetPos();
            while (this.ReadCode())
            {
                if (this._curPos._ch == Util.TEXT_RIGHT_CHEV)
                    break;
                pchFldText.Append((char)this._curPos._ch);
            }
            pFldText = pchFldText.ToString();
            // The length is the file position minus startPos, which covers the character at
            // startPos through the last one read.
            this._pVF.DeleteTChars(startPos, this._pVF.GetTCharPos() - startPos);
            // The deleted characters are gone, so _curPos becomes a bare mark at startPos whose
            // _size of 0 makes SetPos land exactly there.
            this._curPos._ch = '\0';
            this._curPos._chPrev = prevPos._chPrev;
            this._curPos._size = 0L;
            this._curPos.SetPos(startPos);
            // Reaching the end without a closing chevron is not an error; only a buffer read
            // failure in ReadCode makes this false.
            return !this.HasError();
        }

        /// <summary>
        /// Removes the character last read, from _curPos's position up to the file position. After
        /// an insert the two positions are equal, so nothing is deleted. _curPos keeps its position
        /// but loses its characters.
        /// </summary>
        public override bool DeleteCurChar()
        {
            long startPos = this._curPos.GetPos();
            this._pVF.DeleteTChars(startPos, this._pVF.GetTCharPos() - startPos);
            this._curPos._ch = '\0';
            this._curPos._chPrev = '\0';
            this._curPos._size = 0L;
            return true;
        }

        /// <summary>
        /// Answers from _curPos._chPrev rather than reading the buffer, and fails only at file
        /// position 0. CR and LF come back as a non-character entity with pnChar 0; a '\0' left by
        /// an insert or SetText is reported as a character.
        /// </summary>
        public override bool GetPrevEntity(out bool pbIsChar, out int pnChar)
        {
            bool succeeded;
            pbIsChar = false;
            pnChar = 0;
            if (this._pVF.GetTCharPos() != 0L)
            {
                pbIsChar = this._curPos._chPrev != '\r' && this._curPos._chPrev != '\n';
                if (pbIsChar)
                    pnChar = this._curPos._chPrev;
                succeeded = true;
            }
            else
                succeeded = false;
            return succeeded;
        }

        /// <summary>
        /// Peeks forward through ReadNextChar and then puts the file position back, though _curPos
        /// is left describing the peeked character and forced caps may already have rewritten it.
        /// With bSkipSpace, CR and LF count as white space, so "  \r\n" before the end gives false;
        /// without it, "\r" is returned as a non-character entity.
        /// </summary>
        public override bool GetNextEntity(out bool pbIsChar, out int pChar, bool bSkipSpace)
        {
            bool succeeded;
            pbIsChar = false;
            pChar = 0;
            if (this._pVF.Eof())
                succeeded = false;
            else
            {
                long lPos = this._pVF.GetTCharPos();
                do
                {
                    int pc;
                    BoundaryType pBoundaryType;
                    if (!this.ReadNextChar(out pc, DestDepthOption.CurDestOnly, out pBoundaryType))
                    {
                        // Restores the start position on failure too, so the file position is
                        // unchanged either way.
                        this._pVF.SetTCharPos(lPos);
                        return false;
                    }
                }
                while (bSkipSpace && char.IsWhiteSpace((char)this._curPos._ch));
                pbIsChar = this._curPos._ch != '\r' && this._curPos._ch != '\n';
                if (pbIsChar)
                    pChar = this._curPos._ch;
                this._pVF.SetTCharPos(lPos);
                succeeded = true;
            }
            return succeeded;
        }

        /// <summary>
        /// Overwrites the character just before the file position, which after a read is the one
        /// _curPos describes.
        /// </summary>
        public override bool SetEntityChar(int c)
        {
            bool succeeded;
            this._pVF.ReplaceTChar(this._pVF.GetTCharPos() - 1L, (char)c);
            this._curPos._ch = c;
            if (this._pVF.LastResult != 0)
            {
                this.SetError("Error replacing text.");
                succeeded = false;
            }
            else
                succeeded = true;
            return succeeded;
        }

        /// <summary>
        /// Each property keeps its own depth counter, so nested Begin calls stack. The switch
        /// matches single flag values only: a combined value such as CP_BOLD | CP_ITALICS matches
        /// no case and changes nothing, yet true is returned.
        /// </summary>
        public override bool BeginCharProp(CharProp prop)
        {
            switch (prop)
            {
                case CharProp.CP_CAPS:
                    this._curPos.GetState().IncForcedCapsDepth();
                    break;
                case CharProp.CP_BOLD:
                    this._curPos.GetState().IncForcedBoldDepth();
                    break;
                case CharProp.CP_HIDDEN:
                    this._curPos.GetState().IncForcedHiddenDepth();
                    break;
                case CharProp.CP_ITALICS:
                    this._curPos.GetState().IncForcedItalicsDepth();
                    break;
                case CharProp.CP_SMALL_CAPS:
                    this._curPos.GetState().IncForcedSmallCapsDepth();
                    break;
                case CharProp.CP_UNDERLINE:
                    this._curPos.GetState().IncForcedUnderlineDepth();
                    break;
                case CharProp.CP_STRIKE:
                    this._curPos.GetState().IncForcedStrikeDepth();
                    break;
                case CharProp.CP_LCAPS:
                    this._curPos.GetState().IncForcedLeadingCapsDepth();
                    break;
                case CharProp.CP_TCAPS:
                    this._curPos.GetState().IncForcedTitleCapsDepth();
                    break;
            }
            return true;
        }

        /// <summary>
        /// Decrements only above zero, so an End without a matching Begin leaves the depth at 0
        /// instead of going negative. Like BeginCharProp, it ignores combined flags and always
        /// returns true.
        /// </summary>
        public override bool EndCharProp(CharProp prop)
        {
            switch (prop)
            {
                case CharProp.CP_CAPS:
                    if (this._curPos.GetState().GetForcedCapsDepth() > 0)
                    {
                        this._curPos.GetState().DecForcedCapsDepth();
                        break;
                    }
                    break;
                case CharProp.CP_BOLD:
                    if (this._curPos.GetState().GetForcedBoldDepth() > 0)
                    {
                        this._curPos.GetState().DecForcedBoldDepth();
                        break;
                    }
                    break;
                case CharProp.CP_HIDDEN:
                    if (this._curPos.GetState().GetForcedHiddenDepth() > 0)
                    {
                        this._curPos.GetState().DecForcedHiddenDepth();
                        break;
                    }
                    break;
                case CharProp.CP_ITALICS:
                    if (this._curPos.GetState().GetForcedItalicsDepth() > 0)
                    {
                        this._curPos.GetState().DecForcedItalicsDepth();
                        break;
                    }
                    break;
                case CharProp.CP_SMALL_CAPS:
                    if (this._curPos.GetState().GetForcedSmallCapsDepth() > 0)
                    {
                        this._curPos.GetState().DecForcedSmallCapsDepth();
                        break;
                    }
                    break;
                case CharProp.CP_UNDERLINE:
                    if (this._curPos.GetState().GetForcedUnderlineDepth() > 0)
                    {
                        this._curPos.GetState().DecForcedUnderlineDepth();
                        break;
                    }
                    break;
                case CharProp.CP_STRIKE:
                    if (this._curPos.GetState().GetForcedStrikeDepth() > 0)
                    {
                        this._curPos.GetState().DecForcedStrikeDepth();
                        break;
                    }
                    break;
                case CharProp.CP_LCAPS:
                    if (this._curPos.GetState().GetForcedLeadingCapsDepth() > 0)
                    {
                        this._curPos.GetState().DecForcedLeadingCapsDepth();
                        break;
                    }
                    break;
                case CharProp.CP_TCAPS:
                    if (this._curPos.GetState().GetForcedTitleCapsDepth() > 0)
                    {
                        this._curPos.GetState().DecForcedTitleCapsDepth();
                        break;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Font, zoom and link markup is accepted and discarded; returning true lets callers carry
        /// on.
        /// </summary>
        public override bool BeginFontName(string szFontName)
        {
            return true;
        }

        public override bool EndFontName()
        {
            return true;
        }

        public override bool BeginFontZoom(int percent)
        {
            return true;
        }

        public override bool EndFontZoom()
        {
            return true;
        }

        public override bool BeginLink(string szTarget)
        {
            return true;
        }

        public override bool EndLink()
        {
            return true;
        }

        /// <summary>
        /// The marker must be a CTXTDotCmdMkr or the cast throws; the properties come from that
        /// marker's state, not from _curPos.
        /// </summary>
        public override SDotCmdCharProps GetCharProps(IDotCmdMkr pPos)
        {
            return ((CTXTDotCmdMkr)pPos).GetState();
        }

        /// <summary>
        /// Inserts at the buffer's file position. On success, _curPos moves to the file position
        /// the buffer then reports and is emptied, so the next ReadCode records '\0' as _chPrev.
        /// </summary>
        public override bool Insert(string szText)
        {
            bool succeeded;
            this._pVF.InsertTStr(szText);
            if (this._pVF.LastResult != 0)
            {
                this.SetError("Text insertion error.");
                succeeded = false;
            }
            else
            {
                this._curPos.SetPos(this._pVF.GetTCharPos());
                this._curPos._ch = '\0';
                this._curPos._chPrev = '\0';
                this._curPos._size = 0L;
                succeeded = true;
            }
            return succeeded;
        }

        /// <summary>
        /// Maps each symbol to plain-text characters: SC_LB and SC_PM both become CR LF, SC_NH and
        /// SC_OH both become a hyphen, and SC_NS becomes an ordinary space. SC_PB has no case and
        /// inserts nothing, but the method still checks LastResult and moves _curPos.
        /// </summary>
        public override bool Insert(SymbolCode sc)
        {
            switch (sc)
            {
                case SymbolCode.SC_LA:
                    this._pVF.InsertTChar('\x2018');
                    break;
                case SymbolCode.SC_LB:
                    this._pVF.InsertTStr("\r\n");
                    break;
                case SymbolCode.SC_LQ:
                    this._pVF.InsertTChar('\x201C');
                    break;
                case SymbolCode.SC_NH:
                    this._pVF.InsertTChar('-');
                    break;
                case SymbolCode.SC_NS:
                    this._pVF.InsertTChar(' ');
                    break;
                case SymbolCode.SC_OH:
                    this._pVF.InsertTChar('-');
                    break;
                case SymbolCode.SC_PC:
                    this._pVF.InsertTChar('¶');
                    break;
                case SymbolCode.SC_PM:
                    this._pVF.InsertTStr("\r\n");
                    break;
                case SymbolCode.SC_RA:
                    this._pVF.InsertTChar('’');
                    break;
                case SymbolCode.SC_RQ:
                    this._pVF.InsertTChar('”');
                    break;
                case SymbolCode.SC_SC:
                    this._pVF.InsertTChar('§');
                    break;
                case SymbolCode.SC_TC:
                    this._pVF.InsertTChar('\t');
                    break;
            }
            // One check after the switch covers every branch, since each branch makes a single
            // buffer insert.
            if (this._pVF.LastResult != 0)
            {
                this.SetError("Text insertion error.");
                return false;
            }

            this._curPos.SetPos(this._pVF.GetTCharPos());
            this._curPos._ch = '\0';
            this._curPos._chPrev = '\0';
            this._curPos._size = 0L;
            return true;
        }

        /// <summary>
        /// The marker starts empty; GetPos fills it from _curPos.
        /// </summary>
        public override IDotCmdMkr AllocMarker()
        {
            CTXTDotCmdMkr pTXTMkr = new CTXTDotCmdMkr();
            if (pTXTMkr == null)
                this.SetError("Out of memory.");
            return pTXTMkr;
        }

        /// <summary>
        /// Nothing is released; the cast only enforces the marker type and throws for any other.
        /// </summary>
        public override void FreeMarker(IDotCmdMkr pMkr)
        {
            CTXTDotCmdMkr pTXTMkr = (CTXTDotCmdMkr)pMkr;
        }

        public override bool GetPos(IDotCmdMkr pMkr)
        {
            ((CTXTDotCmdMkr)pMkr).Assign(this._curPos);
            return true;
        }

        /// <summary>
        /// Moves the file to the marker's position plus its _size, just past the marked character,
        /// so the next read continues after it. Example: a marker at 5 with _size 1 puts the file
        /// at 6, while one at 5 with _size 0, as left by Insert or DeleteField, puts it at 5.
        /// </summary>
        public override bool SetPos(IDotCmdMkr pMkr)
        {
            CTXTDotCmdMkr pTXTMkr = (CTXTDotCmdMkr)pMkr;
            this._pVF.SetTCharPos(pTXTMkr.GetPos() + pTXTMkr._size);
            this._curPos.Assign(pTXTMkr);
            return true;
        }

        /// <summary>
        /// On a failed read, DestEnd is reported only when no error was set, which is the
        /// end-of-buffer case; destDepthOption is not consulted.
        /// </summary>
        protected override bool ReadNextChar(out int pc, DestDepthOption destDepthOption, out BoundaryType pBoundaryType)
        {
            pc = 0;
            pBoundaryType = BoundaryType.NoBoundary;
            if (!this.ReadCode())
            {
                if (!this.HasError())
                    pBoundaryType = BoundaryType.DestEnd;
                return false;
            }
            // While any forced-caps depth is open and the processor is writable, a lowercase
            // character is upper-cased both in the returned value and in the buffer. With depth 1,
            // reading 'a' returns 'A' and stores 'A' in its place.
            if (!this.IsReadOnly())
            {
                bool bForceCaps = false;
                if (this._curPos.GetState().GetForcedCapsDepth() > 0 && char.IsLower((char)this._curPos._ch))
                    bForceCaps = true;
                if (bForceCaps)
                {
                    this._curPos._ch = char.ToUpper((char)this._curPos._ch);
                    // Steps back onto the character just read, so the replacement lands on it.
                    this._pVF.SetTCharPos(this._pVF.GetTCharPos() - 1L);
                    this._pVF.ReplaceTChar(this._pVF.GetTCharPos(), (char)this._curPos._ch);
                }
            }
            pc = this._curPos._ch;
            // Either chevron is flagged as a field boundary but is still returned as a normal
            // character.
            if (pc == Util.TEXT_LEFT_CHEV || pc == Util.TEXT_RIGHT_CHEV)
                pBoundaryType = BoundaryType.FieldBoundary;
            return true;
        }

        public override long GetTextLength()
        {
            return this._pVF.TCharLength();
        }

        /// <summary>
        /// A .NET string cannot exceed int.MaxValue characters, so longer text fails with an empty
        /// buffer.
        /// </summary>
        public override bool GetText(out string pBuff)
        {
            bool succeeded;
            if (this._pVF.TCharLength() > int.MaxValue)
            {
                pBuff = string.Empty;
                succeeded = false;
            }
            else
            {
                this._pVF.Reset();
                pBuff = this._pVF.ToString();
                succeeded = this._pVF.LastResult == 0;
            }
            return succeeded;
        }

        /// <summary>
        /// Deleting with length long.MaxValue clears the buffer whatever its size. Success reflects
        /// the insert, read before Reset runs; _curPos is then emptied at the resulting file
        /// position.
        /// </summary>
        public override bool SetText(string pData)
        {
            this._pVF.DeleteTChars(0L, long.MaxValue);
            this._pVF.InsertTStr(pData);
            bool succeeded = this._pVF.LastResult == 0;
            this._pVF.Reset();
            this._curPos.SetPos(this._pVF.GetTCharPos());
            this._curPos._ch = '\0';
            this._curPos._chPrev = '\0';
            this._curPos._size = 0L;
            return succeeded;
        }

        public override bool ProcessAmpersandsForDisplay(uint af)
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Removes a paragraph end only when it is exactly CR followed by LF at the file position;
        /// a lone CR or LF is left alone. Either way the file position returns to where it started,
        /// and _curPos is not touched.
        /// </summary>
        protected override void DeleteEOP()
        {
            if (this.GetVFile().Eof())
                return;
            long here = this.GetVFile().GetTCharPos();
            char pc;
            this.GetVFile().ReadTChar(out pc);
            if (pc == '\r' && !this.GetVFile().Eof())
            {
                this.GetVFile().ReadTChar(out pc);
                if (pc == '\n')
                    this.GetVFile().DeleteTChars(here, 2L);
            }
            this.GetVFile().SetTCharPos(here);
        }

        /// <summary>
        /// Merges the paragraph at the file position with the next one by deleting the CR LF there,
        /// if there is one.
        /// </summary>
        public override void ReverseMergeParagraphs()
        {
            DeleteEOP();
        }

        private long GetXmlCharEntityRefSize()
        {
            Util.NotImplemented();
            return 0L;
        }

        /// <summary>
        /// End of buffer returns false without an error; a read failure sets one. The new position
        /// is the file position minus one, the index of the character just read, and the old _ch
        /// moves to _chPrev. Example: with the file at 3 and _ch 'q', reading 'x' gives position 3,
        /// _chPrev 'q', _ch 'x', _size 1, and the file then at 4.
        /// </summary>
        private bool ReadCode()
        {
            if (this._pVF.Eof())
                return false;
            this._pVF.ReadTChar(out char c);
            if (this._pVF.LastResult != 0)
            {
                this.SetError("Buffer read error.");
                return false;
            }

            this._curPos.SetPos(this._pVF.GetTCharPos() - 1L);
            this._curPos._chPrev = this._curPos._ch;
            this._curPos._ch = c;
            this._curPos._size = 1L;
            return true;
        }

        /// <summary>
        /// Passes a null CharRef when the caller does not need the character.
        /// </summary>
        public TEXT_CODE PeekAtNextCode()
        {            
            return this.PeekAtNextCode(null);
        }

        /// <summary>
        /// Wraps the out character in a CharRef for the overload that fills it, then copies its
        /// Value out.
        /// </summary>
        public TEXT_CODE PeekAtNextCode(out char pc)
        {
            CharRef cRef = new CharRef();
            var peekAtNextCode = this.PeekAtNextCode(cRef);
            pc = cRef.Value;
            return peekAtNextCode;
        }
    }
}
