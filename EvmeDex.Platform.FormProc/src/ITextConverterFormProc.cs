/*
 * Converter over a document opened by file name. It walks and deletes fields through the
 * 11-suffixed methods, inserts fields and finds their table cell and row, and checks where a field
 * sits in its paragraph. It also merges paragraphs, sets document variables and compatibility
 * settings, and saves under a new name.
 */
using EvmeDex.Platform.Utility;
using System;

namespace EvmeDex.Platform.FormProc
{
    public interface ITextConverterFormProc : IDisposable
    {
        bool SetEvmeDexVersion();

        bool UpdateWordCompatibility();

        bool SetDocVar(string name, string value);

        bool Open(string fileName);

        bool SaveAs(string fileName);

        void Close();

        bool GetNextField11();

        bool GetFieldText11(out string txt);

        bool DeleteField11();

        void InsertField(string fieldText, out IConverterField field);

        IConverterCell GetFieldCell(IConverterField field);

        IConverterRow GetFieldRow(IConverterField field);

        void InsertFieldAfterRow(IConverterRow row, string fieldText);

        bool IsFieldAtParagraphStart();

        bool IsFieldAtParagraphEnd();

        bool MergeWithNextParagraphReverse();

        FileType FileType { get; }
    }
}
