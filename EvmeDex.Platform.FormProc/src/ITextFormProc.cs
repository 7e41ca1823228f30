/*
 * Text form processor contract that adds to IFormProc and ITextInserter. It covers positioning by
 * marker, reading and peeking TEXT_CODE values forward and backward, and inserting text, fields,
 * files, buffers and other processors. It also covers copying and pasting table rows, deleting
 * ranges, fields and paragraph ends, document variables, span items and their marks, and creating
 * dot-command processors. Several members come in overloads that add an out character, a FileType
 * or INSERT_FILE_OPTIONS.
 */
using System;

namespace EvmeDex.Platform.FormProc
{
    public interface ITextFormProc : IFormProc, IDisposable, ITextInserter
    {
        bool SetPos(IFormMarker mkr);

        bool SetPosAtField(IFormMarker mkr);

        bool GetStartOfEmbeddedFormProcPos(IFormMarker mkr);

        bool GetDirectFormProcStartPos(IFormMarker mkr);

        bool GoToLastInsertPos();

        bool GetNextFieldInCell();

        void SetPreParseMode(bool preParseModeOn);

        bool Append(string txt);

        bool Append(TEXT_CODE code);

        TEXT_CODE ReadNextCode();

        TEXT_CODE ReadNextCode(out char pc);

        /// <summary>
        /// pc receives the character alongside the code; forceFullCodeSet is an extra switch only
        /// this overload takes.
        /// </summary>
        TEXT_CODE ReadNextCode(out char pc, bool forceFullCodeSet);

        TEXT_CODE ReadPrevCode();

        TEXT_CODE ReadPrevCode(out char pc);

        TEXT_CODE PeekAtNextCode();

        TEXT_CODE PeekAtNextCode(out char pc);

        TEXT_CODE PeekAtPrevCode();

        TEXT_CODE PeekAtPrevCode(out char pc);

        bool ReadTextFromPosToCurPos(out string text, IFormMarker mkr);

        bool AtEndOfPara();

        bool InsertFieldAtCharPos(string text);

        bool Insert(string text, bool insBefEOP, string fontName);

        /// <summary>
        /// The reason for an invalid position comes back through errorText.
        /// </summary>
        bool IsValidFileInsertPos(
          IFormMarker mkr,
          INSERT_FILE_OPTIONS options,
          out string errorText);

        bool Insert(ITextFormProc pFormProc, INSERT_FILE_OPTIONS options);

        bool Insert(TEXT_CODE code);

        /// <summary>
        /// ppStartPos returns a start marker; the second overload adds INSERT_FILE_OPTIONS flags.
        /// </summary>
        bool InsertFileBuf(byte[] pBuf, int lBufSize, out IFormMarker ppStartPos);

        bool InsertFileBuf(
          byte[] pBuf,
          int lBufSize,
          out IFormMarker ppStartPos,
          INSERT_FILE_OPTIONS options);

        bool InsertField(string field);

        bool InsertHiddenField(string field);

        bool InsertFieldAtEndOfRow(string field);

        void SetInsertTrailerField(string field);

        void InsertTableSeekingField(string fieldText);

        int StripFile(out string buffer);

        bool CopyTableRow();

        bool CopyTableRow(bool includeText);

        bool PasteTableRow();

        void Copy(IFormMarker pAt);

        bool Paste();

        bool DeleteEndOfPara();

        bool DeleteEndOfParaAfterInsert();

        void DeleteEmptyParagraph();

        bool DeleteField();

        bool HideField();

        void Delete(IFormMarker at);

        void Delete(IFormMarker at, IFormMarker end);

        bool MoveToFieldEnd();

        bool SetDocVar(string name, string val);

        void GetDocVar(string name, out string val);

        bool DeleteDocVar(string name);

        int GetMaxDocVarSize();

        bool CanCreateSpanItem();

        ISpanItem CreateSpanItem(string stmt, string fileName, STMT_TYPE type);

        void SetNextSpanID(int nSpanID);

        bool BeginMark(ISpanItem pItem);

        bool EndMark(ISpanItem pItem);

        /// <summary>
        /// Processors made by CreateDotCmdFormProc are handed back to FreeDotCmdFormProc.
        /// </summary>
        IDotCmdFormProc CreateDotCmdFormProc();

        void FreeDotCmdFormProc(IDotCmdFormProc formProc);

        bool IsField();

        bool HasEscapedFieldMkr();

        void SetIntraTableDeleteMode(bool intraTableDeleteModeOn);

        void SetContiguousDeleteMode(bool contiguousDeleteModeOn);

        bool PurgeSpanInfo(bool delModTextBkmks, bool delAnsBkmks);

        /// <summary>
        /// Appending takes the same INSERT_FILE_OPTIONS flags as file insertion; AppendFiles takes
        /// several names at once.
        /// </summary>
        bool AppendFile(string filename, INSERT_FILE_OPTIONS options);

        bool AppendFiles(string[] files, INSERT_FILE_OPTIONS options);
    }
}
