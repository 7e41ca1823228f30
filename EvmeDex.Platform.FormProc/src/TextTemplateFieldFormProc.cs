/*
 * Exposes the current template field of an FC_TEXT template through ITextFormProc. The constructor
 * hands the file type and fields to TemplateFieldFormProc, then rejects any result whose Class is
 * not FC_TEXT. IsValidFileInsertPos is the only interface member with behaviour: it reads the
 * InsertFileAllowed flags of the field at Enumerator.Current and tests each requested
 * INSERT_FILE_OPTIONS flag against them, reporting the first mismatch. Every other member throws
 * NotImplementedException, so a caller holding this object as an ITextFormProc cannot read, move
 * or edit text through it.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
    // The TextTemplateFieldFormProc class supports the ITextFormProc interface for a template with a particular field.
    // It also supports the IFormProc; other kinds of form procs may support this interface as well, but they are not
    // classified as text form procs.
    public class TextTemplateFieldFormProc : TemplateFieldFormProc, ITextFormProc
    {

        #region Constructors and related methods - These implement IFormProc

        public TextTemplateFieldFormProc(FileType fileType, IEnumerable<TemplateField> fields)
            : base(fileType, fields)
        {
            // Class is checked only after the base constructor has finished. A mismatch throws
            // InvalidOperationException with no parameter name, whereas the graphic sibling throws
            // ArgumentOutOfRangeException for fileType, so code catching construction failures
            // must handle both types.
            if (Class != FORMPROC_CLASS.FC_TEXT)
            {
                throw new InvalidOperationException();
            }
        }

        #endregion

        #region ITextFormProc Members

        /// <summary>
        /// This class does not inherit from CTextFormProc, so none of that class's defaults (false
        /// returns, no-op style calls, the field-walking helpers) apply here; positioning calls
        /// throw instead of failing softly.
        /// </summary>
        public bool SetPos(IFormMarker mkr)
        {
            throw new NotImplementedException();
        }

        public bool SetPosAtField(IFormMarker mkr)
        {
            throw new NotImplementedException();
        }

        public bool GetStartOfEmbeddedFormProcPos(IFormMarker mkr) { throw new NotImplementedException(); }

        public bool GetDirectFormProcStartPos(IFormMarker mkr) { throw new NotImplementedException(); }

        public bool GoToLastInsertPos() { throw new NotImplementedException(); }

        public bool GetNextFieldInCell() { throw new NotImplementedException(); }

        #region PreParse Member Functions
        /// <summary>
        /// Throws rather than storing the flag, so pre-parse mode cannot be switched on for this
        /// form proc.
        /// </summary>
        public void SetPreParseMode(bool preParseModeOn) { throw new NotImplementedException(); }
        #endregion

        #region Text movement, text style setting

        #region Reading/Writing Text
        public bool Append(string txt) { throw new NotImplementedException(); }
        public bool Append(TEXT_CODE code) { throw new NotImplementedException(); }
        #endregion

        #region Reading Text Codes - getting individual codes
        /// <summary>
        /// All code-reading and peeking overloads throw, so any routine that walks codes looking
        /// for _BF or _EF, such as CTextFormProc's GetFieldText or SetPosAtField, cannot run
        /// against this object.
        /// </summary>
        public TEXT_CODE ReadNextCode() { throw new NotImplementedException(); }
        public TEXT_CODE ReadNextCode(out char pc) { throw new NotImplementedException(); }
        public TEXT_CODE ReadNextCode(out char pc, bool forceFullCodeSet) { throw new NotImplementedException(); }
        public TEXT_CODE ReadPrevCode() { throw new NotImplementedException(); }
        public TEXT_CODE ReadPrevCode(out char pc) { throw new NotImplementedException(); }
        public TEXT_CODE PeekAtNextCode() { throw new NotImplementedException(); }
        public TEXT_CODE PeekAtNextCode(out char pc) { throw new NotImplementedException(); }
        public TEXT_CODE PeekAtPrevCode() { throw new NotImplementedException(); }
        public TEXT_CODE PeekAtPrevCode(out char pc) { throw new NotImplementedException(); }
        public bool ReadTextFromPosToCurPos(out string text, IFormMarker mkr) { throw new NotImplementedException(); }
        public bool AtEndOfPara() { throw new NotImplementedException(); }

        #endregion

        #region Writing Text at point

        public bool InsertFieldAtCharPos(string text) { throw new NotImplementedException(); }

        public bool Insert(string text, bool insBefEOP, string fontName) { throw new NotImplementedException(); }

        /// <summary>
        /// errorText is empty on success and otherwise holds the message of the first check that
        /// fails. Example: options KEEP_HEADER | IMAGE_FILE with allowed TEMPLATE | KEEP_HEADER
        /// passes both header checks, then fails at IMAGE_FILE with the 'image file' message.
        /// </summary>
        public bool IsValidFileInsertPos(IFormMarker mkr, INSERT_FILE_OPTIONS options, out string errorText)
        {
            // Reading Current does not advance the enumerator, so the answer is for whichever
            // field the enumeration is positioned on.
            var at = Enumerator.Current;
            var allowed = at.InsertFileAllowed;

            errorText = string.Empty;

            // This is an exact comparison. Only a plain KEEP_NONE request, which the error message
            // treats as inserting another template, lands here, and it needs just the TEMPLATE
            // permission; any combined value falls through to the per-flag checks.
            if (options == INSERT_FILE_OPTIONS.KEEP_NONE)
            {
                if (allowed.HasFlag(INSERT_FILE_ALLOWED.TEMPLATE))
                    return true;
                errorText = "Inserting another template is not supported here";
                return false;
            }

            // Keeping a header needs both the TEMPLATE and the KEEP_HEADER permission. TEMPLATE is
            // tested first, so a field lacking both reports the template message.
            if (options.HasFlag(INSERT_FILE_OPTIONS.KEEP_HEADER))
            {
                if (!allowed.HasFlag(INSERT_FILE_ALLOWED.TEMPLATE))
                {
                    errorText = "Inserting another template is not supported here";
                    return false;
                }

                if (!allowed.HasFlag(INSERT_FILE_ALLOWED.KEEP_HEADER))
                {
                    errorText = "Insert option 'keep header' is not supported here";
                    return false;
                }
            }

            // The footer follows the same two-step rule as the header. When both KEEP_HEADER and
            // KEEP_FOOTER are requested, a header failure is reported before the footer is looked
            // at.
            if (options.HasFlag(INSERT_FILE_OPTIONS.KEEP_FOOTER))
            {
                if (!allowed.HasFlag(INSERT_FILE_ALLOWED.TEMPLATE))
                {
                    errorText = "Inserting another template is not supported here";
                    return false;
                }

                if (!allowed.HasFlag(INSERT_FILE_ALLOWED.KEEP_FOOTER))
                {
                    errorText = "Insert option 'keep footer' is not supported here";
                    return false;
                }
            }

            // Image options need only their own permission, not TEMPLATE: IMAGE_FILE alone with
            // allowed IMAGE_FILE alone returns true.
            if (options.HasFlag(INSERT_FILE_OPTIONS.IMAGE_FILE))
            {
                if (!allowed.HasFlag(INSERT_FILE_ALLOWED.IMAGE_FILE))
                {
                    errorText = "Insert option 'image file' is not supported here";
                    return false;
                }
            }

            // CTextFormProc's default rejects IMAGE_VAR outright; this class accepts it wherever
            // the field's flags include IMAGE_VAR.
            if (options.HasFlag(INSERT_FILE_OPTIONS.IMAGE_VAR))
            {
                if (!allowed.HasFlag(INSERT_FILE_ALLOWED.IMAGE_VAR))
                {
                    errorText = "Insert option 'image variable' is not supported here";
                    return false;
                }
            }

            // This is reached only when every tested flag that was requested is permitted; option
            // bits not tested above do not affect the result.
            return true;
        }

        /// <summary>
        /// Inserting another form proc or a single code throws, so a true result from
        /// IsValidFileInsertPos does not mean this object can perform the insertion itself.
        /// </summary>
        public bool Insert(ITextFormProc pFormProc, INSERT_FILE_OPTIONS options) { throw new NotImplementedException(); }

        public bool Insert(TEXT_CODE code) { throw new NotImplementedException(); }

        #endregion
        #region Adding to field arrays - text style, doc variables
        /// <summary>
        /// Both buffer overloads throw before assigning ppStartPos, whereas CTextFormProc's
        /// versions return false with a null marker.
        /// </summary>
        public bool InsertFileBuf(byte[] pBuf, int lBufSize, out IFormMarker ppStartPos)
        {
            throw new NotImplementedException();
        }

        public bool InsertFileBuf(byte[] pBuf, int lBufSize, out IFormMarker ppStartPos, INSERT_FILE_OPTIONS options)
        {
            throw new NotImplementedException();
        }

        #endregion

        #endregion

        #region Field manipulation

        /// <summary>
        /// Field insertion and hiding throw, so no field text can be written through this object.
        /// </summary>
        public bool InsertField(string field) { throw new NotImplementedException(); }

        public bool InsertHiddenField(string field) { throw new NotImplementedException(); }

        public bool InsertFieldAtEndOfRow(string field) { throw new NotImplementedException(); }

        public void SetInsertTrailerField(string field) { throw new NotImplementedException(); }

        public void InsertTableSeekingField(string fieldText) { throw new NotImplementedException(); }

        #endregion

        #region Block operations
        /// <summary>
        /// Block, delete and field-end operations throw, including MoveToFieldEnd, which
        /// CTextFormProc can satisfy from a cached end-of-field marker.
        /// </summary>
        public int StripFile(out string buffer) { throw new NotImplementedException(); }
        public bool CopyTableRow() { throw new NotImplementedException(); }
        public bool CopyTableRow(bool includeText) { throw new NotImplementedException(); }
        public bool PasteTableRow() { throw new NotImplementedException(); }
        public void Copy(IFormMarker pAt) { throw new NotImplementedException(); }
        public bool Paste() { throw new NotImplementedException(); }
        public bool DeleteEndOfPara() { throw new NotImplementedException(); }
        public bool DeleteEndOfParaAfterInsert() { throw new NotImplementedException(); }
        public void DeleteEmptyParagraph() { throw new NotImplementedException(); }
        public bool DeleteField() { throw new NotImplementedException(); }
        public bool HideField() { throw new NotImplementedException(); }
        public void Delete(IFormMarker at) { throw new NotImplementedException(); }
        public void Delete(IFormMarker at, IFormMarker end) { throw new NotImplementedException(); }
        public bool MoveToFieldEnd() { throw new NotImplementedException(); }
        #endregion

        #region Document Variables
        /// <summary>
        /// Document variable calls throw instead of reporting absence; GetMaxDocVarSize does not
        /// return 0 here as it does in CTextFormProc.
        /// </summary>
        public bool SetDocVar(string name, string val) { throw new NotImplementedException(); }
        public void GetDocVar(string name, out string val) { throw new NotImplementedException(); }
        public bool DeleteDocVar(string name) { throw new NotImplementedException(); }
        public int GetMaxDocVarSize() { throw new NotImplementedException(); }
        #endregion

        #region Span Items
        /// <summary>
        /// CanCreateSpanItem throws rather than returning false, so it cannot serve as a harmless
        /// capability probe before CreateSpanItem.
        /// </summary>
        public bool CanCreateSpanItem() { throw new NotImplementedException(); }
        public ISpanItem CreateSpanItem(string stmt, string fileName, STMT_TYPE type) { throw new NotImplementedException(); }
        public void SetNextSpanID(int nSpanID) { throw new NotImplementedException(); }
        public bool BeginMark(ISpanItem pItem) { throw new NotImplementedException(); }
        public bool EndMark(ISpanItem pItem) { throw new NotImplementedException(); }
        #endregion

        #region Dot Command FormProc
        /// <summary>
        /// Creating or freeing a dot-command form proc throws, whereas CTextFormProc returns null
        /// and does nothing.
        /// </summary>
        public IDotCmdFormProc CreateDotCmdFormProc() { throw new NotImplementedException(); }
        public void FreeDotCmdFormProc(IDotCmdFormProc formProc) { throw new NotImplementedException(); }
        #endregion

        #region Misc.

        /// <summary>
        /// IsField and HasEscapedFieldMkr throw, so the escaped-marker state tracked by
        /// CTextFormProc has no counterpart here.
        /// </summary>
        public bool IsField() { throw new NotImplementedException(); }
        public bool HasEscapedFieldMkr() { throw new NotImplementedException(); }
        public void SetIntraTableDeleteMode(bool intraTableDeleteModeOn) { throw new NotImplementedException(); }
        public void SetContiguousDeleteMode(bool contiguousDeleteModeOn) { throw new NotImplementedException(); }
        public bool PurgeSpanInfo(bool delModTextBkmks, bool delAnsBkmks) { throw new NotImplementedException(); }

        #endregion
        #endregion

        #region Append file and input operations
        /// <summary>
        /// Appending files throws even for options that IsValidFileInsertPos accepts.
        /// </summary>
        public bool AppendFile(string filename, INSERT_FILE_OPTIONS options) { throw new NotImplementedException(); }
        public bool AppendFiles(string[] files, INSERT_FILE_OPTIONS options) { throw new NotImplementedException(); }
        #endregion

        #region Text style interface
        public bool InsertTxt(string text) { throw new NotImplementedException(); }
        /// <summary>
        /// Style bracket calls throw instead of returning true, so CTextFormProc-style run
        /// bracketing around inserted text cannot be driven through this object.
        /// </summary>
        public bool BeginRun() { throw new NotImplementedException(); }
        public bool EndRun() { throw new NotImplementedException(); }
        public bool BeginEndOfRowText() { throw new NotImplementedException(); }
        public bool EndEndOfRowText() { throw new NotImplementedException(); }
        public bool BeginBold() { throw new NotImplementedException(); }
        public bool BeginItalic() { throw new NotImplementedException(); }
        public bool BeginSuper() { throw new NotImplementedException(); }
        public bool BeginFgndColor(byte red, byte green, byte blue) { throw new NotImplementedException(); }
        public bool BeginBgndColor(byte red, byte green, byte blue) { throw new NotImplementedException(); }

        public bool BeginFootnote(bool isEndnote, int id) { throw new NotImplementedException(); }

        public bool EndFootnote() { throw new NotImplementedException(); }

        public bool InsertAutoFootnoteChar() { throw new NotImplementedException(); }

        /// <summary>
        /// Throws before pnId is assigned, so callers receive no footnote id. CTextFormProc's
        /// default sets it to 0 and delegates to BeginRun.
        /// </summary>
        public bool BeginFootnoteRef(bool isEndnote, out int pnId) { throw new NotImplementedException(); }

        public bool EndFootnoteRef() { throw new NotImplementedException(); }

        #endregion
    }
}
