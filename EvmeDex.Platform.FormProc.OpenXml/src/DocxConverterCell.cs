/*
 * Wraps a Word TableCell as an IConverterCell; two wrappers are equal when their TableCell objects
 * compare equal with ==, and the hash code comes from the wrapped cell.
 */
using System;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    public class DocxConverterCell : IConverterCell, IEquatable<IConverterCell>
    {
        public DocxConverterCell(TableCell tableCell)
        {
            TableCell = tableCell;
        }

        public TableCell TableCell { get; }

        public bool Equals(IConverterCell other) => IsEqual(other);
        public override bool Equals(object other) => IsEqual(other);
        public override int GetHashCode() => TableCell.GetHashCode();

        private bool IsEqual(object other)
        {
            // Any argument that is not a DocxConverterCell, null included, throws
            // ArgumentException instead of returning false.
            if (!(other is DocxConverterCell))
                throw new ArgumentException("Expected DocxConverterCell type.", nameof(other));
            DocxConverterCell otherCell = (DocxConverterCell)other;
            return TableCell == otherCell.TableCell;
        }
    }
}
