/*
 * Copies fixed-table contents to the clipboard as tab-separated Unicode text with rows joined by
 * CRLF, and pastes such text back into a table at a given cell. Pasting grows the table with empty
 * rows as needed but never adds columns, so cells past the last field are clipped. CanPaste
 * reports true only for text holding more than one cell, while Paste itself does not check that.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    internal class FixedTableClipboardManager : IFixedTableClipboardManager
    {
        private readonly IClipboardManager _clipboardManager;

        public FixedTableClipboardManager(IClipboardManager clipboardManager)
        {
            this._clipboardManager = clipboardManager;
        }


        public bool CanPaste(FixedTable target, int atRow, int atCol)
        {
            IDataObject data = _clipboardManager.GetDataObject();
            if (data == null)
                return false;
            if (!data.GetDataPresent(DataFormats.UnicodeText))
                return false;
            // A single cell with no tab or line break is rejected: "x" and "x\n" fail, while
            // "a\tb" and "a\nb" pass.
            if (!UnicodeTextContainsMultipleCells(data.GetData(DataFormats.UnicodeText) as string))
                return false;
            return true;
        }

        private bool UnicodeTextContainsMultipleCells(string data)
        {
            // Trailing newlines are dropped first, so one copied row ending in a line break still
            // counts as one row.
            string[] rows = data.TrimEnd(new char[] { '\n' }).Split(new char[] { '\n' });
            if (rows.Count() > 1)
                return true;
            if (rows.Count() == 1)
            {
                string[] row = rows[0].Split(new char[] { '\t' });
                if (row.Count() > 1)
                    return true;
            }
            return false;
        }

        public void Paste(FixedTable targetTable, int atRow, int atCol)
        {
            IDataObject data = _clipboardManager.GetDataObject();
            if (data == null || !data.GetDataPresent(DataFormats.UnicodeText))
                return;
            // All row additions and cell writes happen inside the scope that UndoGroup returns,
            // which is disposed once pasting ends.
            using (targetTable.UndoGroup())
                PasteUnicodeText(targetTable, atRow, atCol, (string)_clipboardManager.GetData(DataFormats.UnicodeText));
        }

        private void PasteUnicodeText(FixedTable targetTable, int atRow, int atCol, string data)
        {
            // Trailing CR and LF characters are trimmed before splitting on CRLF, so
            // "a\tb\r\nc\td\r\n" yields two rows and no empty last row.
            string[] rows = data.TrimEnd(new char[] { '\r', '\n' }).Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
            // Grows the table to at least atRow plus the pasted row count. For example, pasting 4
            // rows at row 2 into a 3-row table adds 3 rows.
            ExpandTable(targetTable, atRow + rows.Count());
            int destRow = atRow;
            foreach (string row in rows)
            {
                PasteUnicodeTextRow(targetTable, destRow, atCol, row);
                destRow++;
            }
        }

        private void ExpandTable(FixedTable table, int minRowCount)
        {
            for (int currentrow = table.Rows.Count; currentrow < minRowCount; currentrow++)
                table.Rows.Add(new FixedTableRow(CreateCells(table.FieldsCount)));
        }

        private List<string> CreateCells(int count)
        {
            List<string> cells = new List<string>();
            for (int ctr = 0; ctr < count; ctr++)
                cells.Add("");
            return cells;
        }

        private void PasteUnicodeTextRow(FixedTable targetTable, int atRow, int atCol, string row)
        {
            string[] cells = row.Split(new char[] { '\t' });
            int destCol = atCol;
            int maxCol = targetTable.FieldsCount;
            foreach (string cell in cells)
            {
                // Cells beyond the last field are dropped. With 4 fields, pasting 3 cells at
                // column 2 fills only columns 2 and 3.
                if (destCol == maxCol)
                    break;
                targetTable.Rows[atRow].Cells[destCol] = cell;
                destCol++;
            }
        }

        public bool CanCopy(FixedTable tbl)
        {
            if (tbl == null)
                return false;
            if (tbl.Rows.Count == 0)
                return false;
            return true;
        }

        public void Copy(FixedTable tbl)
        {
            if (tbl == null)
                return;
            StringBuilder text = new StringBuilder();
            for (int row = 0; row < tbl.Rows.Count; row++)
            {
                if (row > 0)
                    text.Append("\r\n");
                for (int col = 0; col < tbl.Rows[row].Cells.Count; col++)
                {
                    if (col > 0)
                        text.Append('\t');
                    // No separator follows the last cell or row, which matches how
                    // PasteUnicodeText splits the text.
                    text.Append(tbl.Rows[row].Cells[col]);
                }
            }
            _clipboardManager.SetData(DataFormats.UnicodeText, text.ToString());
        }
    }
}
