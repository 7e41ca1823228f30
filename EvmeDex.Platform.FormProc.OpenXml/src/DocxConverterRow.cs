/*
 * Wraps a Word TableRow as an IConverterRow; Equals compares the wrapped rows with ==.
 */
using System;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    public class DocxConverterRow : IConverterRow, IEquatable<IConverterRow>
    {
        public DocxConverterRow(TableRow tableRow)
        {
            TableRow = tableRow;
        }

        public TableRow TableRow { get; }

        public bool Equals(IConverterRow other)
        {
            // A null argument or any other IConverterRow type fails this check and throws
            // ArgumentException instead of returning false.
            if (!(other is DocxConverterRow))
                throw new ArgumentException("Expected DocxConverterRow type.", nameof(other));
            DocxConverterRow otherRow = (DocxConverterRow)other;
            return TableRow == otherRow.TableRow;
        }
    }
}
