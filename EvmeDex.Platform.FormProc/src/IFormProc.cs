/*
 * Shared contract for text and graphic form processors, whose kind GetClass reports. It covers
 * error queries, markers, field navigation and field text, insertion of text and files, insert
 * mode, and saving under a name and file type.
 */
using EvmeDex.Platform.Utility;
using System;

namespace EvmeDex.Platform.FormProc
{
    public interface IFormProc : IDisposable
    {
        bool HasError();

        string GetErrorText();

        IFormMarker AllocMarker();

        void FreeMarker(IFormMarker mkr);

        bool GetPos(IFormMarker mkr);

        FORMPROC_CLASS GetClass();

        bool Reset();

        bool InTable();

        void AssociateDataWithField(string data);

        bool Insert(string text);

        bool InsertFile(
          string logicalFilename,
          string physicalFilename,
          IFormMarker mkr);

        /// <summary>
        /// This overload adds INSERT_FILE_OPTIONS flags, such as keeping headers and footers.
        /// </summary>
        bool InsertFile(
          string logicalFilename,
          string physicalFilename,
          IFormMarker mkr,
          INSERT_FILE_OPTIONS options);

        /// <summary>
        /// insertedContent reports back whether the insertion placed anything.
        /// </summary>
        bool EndInsertFile(bool forceExcludeLastEop, out bool insertedContent);

        bool Save();

        bool SaveAs(string filename);

        bool SaveAs(string filename, FileType fileType);

        /// <summary>
        /// The SaveAs overloads add first a file type and then a JSON options string.
        /// </summary>
        bool SaveAs(string filename, FileType fileType, string optionsJSON);

        string GetFileName();

        bool GetNextField();

        bool GetNextField(bool notPreparse);

        bool GetFieldText(out string fldText);

        bool GetFieldText(out string fldText, bool notPreparse);

        bool SetFieldText(string text);

        FORMPROC_SPECIFIC_TYPE GetSpecificType();

        bool AtField();

        bool SetInsertMode(bool insertModeOn);

        bool GetInsertMode();

    }
}
