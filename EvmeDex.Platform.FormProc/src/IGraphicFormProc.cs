/*
 * Graphic form processor that adds the underlying document, field location, field type and auto
 * status, spell-check state, and setters for filtered and unfiltered row counts and current
 * indexes.
 */
using EvmeDex.Platform.Utility;
using System;

namespace EvmeDex.Platform.FormProc
{
    public interface IGraphicFormProc : IFormProc, IDisposable
    {
        void GetFieldLocation(out string location);

        IHotFormsDocument GetDoc();

        bool SpellCheckOn();

        short GetFieldType();

        bool IsAutoField();

        bool SetFilteredRowCount(int rows);

        bool SetUnfilteredRowCount(int rows);

        bool SetCurrentRowIndex(int row);

        bool SetCurrentManualIndex(int row);
    }
}
