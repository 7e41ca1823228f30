/*
 * Describes one column in a database sort: the column's name, its value type and the sort
 * direction, held as an undoable object whose property setters route through the base SetValue.
 * Equality compares all three fields by value. The == and != operators, the static Equals and both
 * instance Equals overloads reach the same field comparison, so two separate items with identical
 * settings count as equal. Assign copies another item's settings in one undo group and reports
 * whether anything differed.
 */
using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    public class DataBaseSortItem : UndoableObject<DataBaseSortItem>, IEquatable<DataBaseSortItem>
    {
        /// <summary>
        /// Shared read-only instance holding the defaults; Assign substitutes it for a null
        /// argument, so Assign(null) resets an item to an empty ascending text column.
        /// </summary>
        public static readonly DataBaseSortItem Empty = new DataBaseSortItem(true);

        private string _columnName;
        private ValType _columnType;
        private SortOrder _sortOrder;

        public DataBaseSortItem()
        {
            _columnName = String.Empty;
            _columnType = ValType.Text;
            _sortOrder = SortOrder.Ascending;
        }

        public DataBaseSortItem(bool readOnly)
            : base(readOnly)
        {
            _columnName = String.Empty;
            _columnType = ValType.Text;
            _sortOrder = SortOrder.Ascending;
        }

        public DataBaseSortItem(string columnName, ValType type = ValType.Text, SortOrder sortOrder = SortOrder.Ascending)
        {
            // A null name is stored as empty, so new DataBaseSortItem(null) compares equal to
            // Empty.
            _columnName = columnName ?? String.Empty;
            _columnType = type;
            _sortOrder = sortOrder;
        }

        public DataBaseSortItem(DataBaseSortItem other, bool readOnly = false)
            : base(other, readOnly)
        {
            _columnName = other._columnName;
            _columnType = other._columnType;
            _sortOrder = other._sortOrder;
        }

        public override DataBaseSortItem DeepCopy(bool readOnly = false)
        {
            return new DataBaseSortItem(this, readOnly);
        }


        public string ColumnName
        {
            get { return _columnName; }
            set { base.SetValue(ref _columnName, value, "ColumnName"); }
        }

        public ValType ColumnType
        {
            get { return _columnType; }
            set { base.SetValue(ref _columnType, value, "ColumnType"); }
        }

        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { base.SetValue(ref _sortOrder, value, "SortOrder"); }
        }

        public bool Assign(DataBaseSortItem other)
        {
            if (other == null) other = Empty;
            // The read-only check only runs when the values differ, so assigning equal settings to
            // a read-only item returns false instead of throwing; Empty.Assign(new
            // DataBaseSortItem()) is such a case.
            if (!Equals(other))
            {
                ThrowIfReadOnly();
                using (UndoGroup())
                {
                    ColumnName = other.ColumnName;
                    ColumnType = other.ColumnType;
                    SortOrder = other.SortOrder;
                }
                return true;
            }
            return false;
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as DataBaseSortItem);
        }

        public bool Equals(DataBaseSortItem other)
        {
            // The casts to object make these reference comparisons; using == on the typed values
            // would call the overloaded operator and recurse back here.
            if (((object)other) == null) return false;
            if (((Object)this) == ((Object)other)) return true;

            return (_columnName == other._columnName)
                && (_columnType == other._columnType)
                && (_sortOrder == other._sortOrder);
        }

        public override int GetHashCode()
        {
            // A constant: the fields can change, and a read-only object must hash like an equal mutable one.
            return 0;
        }

        public static bool Equals(DataBaseSortItem a, DataBaseSortItem b)
        {
            return (((object)a) != null) ? a.Equals(b) : ((object)b) == null;
        }

        public static bool operator ==(DataBaseSortItem a, DataBaseSortItem b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(DataBaseSortItem a, DataBaseSortItem b)
        {
            return !Equals(a, b);
        }
    }
}
