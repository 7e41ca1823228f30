using System;
using System.Diagnostics.CodeAnalysis;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    /// <summary>
    /// Value-based, supports read-only instances and undo grouping.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DataBaseColumn : UndoableObject<DataBaseColumn>, IEquatable<DataBaseColumn>
    {
        /// <summary>
        /// Every field below is copied by the copy constructor, set by Assign and compared by
        /// Equals. A new field needs all three, or copies and equality will drift apart.
        /// </summary>
        private string _name;
        private ValType _type;
        private bool _isKey;
        private bool _isWriteBack;
        private bool _isConfirmWrite;
        private bool _isReadOnlyColumn;
        private int _width;                 // Width in characters
        private string _linkedVariable;

        public DataBaseColumn()
        {
            this._name = String.Empty;
            this._type = ValType.Text;
            this._isKey = false;
            this._isWriteBack = false;
            this._isConfirmWrite = false;
            this._isReadOnlyColumn = false;
            this._width = 0;
            this._linkedVariable = String.Empty;
        }

        public DataBaseColumn(bool readOnly)
            : base(readOnly)
        {
            this._name = String.Empty;
            this._type = ValType.Text;
            this._isKey = false;
            this._isWriteBack = false;
            this._isConfirmWrite = false;
            this._isReadOnlyColumn = false;
            this._width = 0;
            this._linkedVariable = String.Empty;
        }

        /// <summary>
        /// A null name or linked variable is stored as an empty string, so a column built with
        /// nulls compares equal to one built with empty strings.
        /// </summary>
        public DataBaseColumn(string name, ValType type = ValType.Text, string linkedVariable = null)
        {
            this._name = name ?? String.Empty;
            this._type = type;
            this._isKey = false;    
            this._isWriteBack = false;
            this._isConfirmWrite = false;
            this._isReadOnlyColumn = false;
            this._width = 0;
            this._linkedVariable = linkedVariable ?? String.Empty;
        }

        public DataBaseColumn(DataBaseColumn other, bool readOnly = false)
            : base(other, readOnly)
        {
            this._name = other._name;
            this._type = other._type;
            this._isKey = other._isKey;
            this._isWriteBack = other._isWriteBack;
            this._isConfirmWrite = other._isConfirmWrite;
            this._isReadOnlyColumn = other._isReadOnlyColumn;
            this._width = other._width;
            this._linkedVariable = other._linkedVariable;
        }

        public override DataBaseColumn DeepCopy(bool readOnly = false)
            => new DataBaseColumn(this, readOnly);

        /// <summary>
        /// This property returns the name of this column.
        /// </summary>
        /// <returns>The name of this column.</returns>
        public string Name
        {
            get { return _name; }
            set { this.SetValue(ref this._name, value); }
        }

        /// <summary>
        /// This property returns the data type of this column.
        /// </summary>
        /// <returns>The data type of this column.</returns>
        public ValType Type
        {
            get { return _type; }
            set { this.SetValue(ref this._type, value); }
        }

        /// <summary>
        /// This property indicates whether or not this column is the key for the
        /// current DataBase. A DataBase includes at most one key column. All
        /// other columns are considered to be "non-key" columns.
        /// 
        /// NOTE: Only two-dimensional DataBases can have keys.
        /// </summary>
        public bool IsKey
        {
            get { return _isKey; }
            set { this.SetValue(ref this._isKey, value); }
        }

        /// <summary>
        /// This property indicates whether or not the assembly should write
        /// data back to this column. This property only effects non-key columns
        /// in two-dimensional DataBases in which a key column exists.
        /// 
        /// NOTE: Only non-key columns can be writable.
        /// </summary>
        public bool IsWriteBack
        {
            get { return _isWriteBack; }
            set { this.SetValue(ref this._isWriteBack, value); }
        }

        /// <summary>
        /// This property indicates whether or not this column is a confirmation
        /// write for the assembly. To ensure that no errors occur
        /// this property only effects non-key columns in two-dimensional
        /// DataBases in which a key column exists.
        /// 
        /// NOTE: Only non-key columns can have confirm writes.
        /// </summary>
        public bool IsConfirmWrite
        {
            get { return _isConfirmWrite; }
            set { this.SetValue(ref this._isConfirmWrite, value); }
        }

        /// <summary>
        /// This property indicates whether or not this column is read only.
        /// 
        /// NOTE: When true, the requestor must ensure that the column contains
        /// valid values before sending it to the assembly.
        /// </summary>
        public bool IsReadOnlyColumn
        {
            get { return _isReadOnlyColumn; }
            set { this.SetValue(ref this._isReadOnlyColumn, value); }
        }

        /// <summary>
        /// This property returns the column width to be used for a user interface.
        /// </summary>
        /// <returns>The column width in characters.</returns>
        public int Width
        {
            get { return _width; }
            set { this.SetValue(ref this._width, value); }
        }

        /// <summary>
        /// This property returns the name of the assembly variable that should be linked to this column.
        /// </summary>
        /// <returns>Variable name</returns>
        public string LinkedVariable
        {
            get { return _linkedVariable; }
            set { this.SetValue(ref this._linkedVariable, value); }
        }

        /// <summary>
        /// Returns true only when values were changed. A null argument resets this column to the
        /// defaults held by Empty. When the values already match, nothing is set, so even a
        /// read-only instance returns false without throwing.
        /// </summary>
        public bool Assign(DataBaseColumn other)
        {
            if (other == null)
                other = Empty;
            if (!this.Equals(other))
            {
                // Checked before the undo group opens, so a read-only instance throws before any
                // property is touched.
                this.ThrowIfReadOnly();
                // The whole assignment sits in one group, so a single undo reverts all eight
                // properties together.
                using (this.UndoGroup())
                {
                    this.Name = other.Name;
                    this.Type = other.Type;
                    this.IsKey = other.IsKey;
                    this.IsWriteBack = other.IsWriteBack;
                    this.IsConfirmWrite = other.IsConfirmWrite;
                    this.IsReadOnlyColumn = other.IsReadOnlyColumn;
                    this.Width = other.Width;
                    this.LinkedVariable = other.LinkedVariable;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Null, or an object that is not a DataBaseColumn, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
            => this.Equals(obj as DataBaseColumn);

        /// <summary>Cross-instance equality. Undo-tracking fields are ignored.</summary>
        public bool Equals(DataBaseColumn other)
            => other is not null &&
                (ReferenceEquals(this, other) || (
                this._name == other._name &&
                this._type == other._type &&
                this._isKey == other._isKey &&
                this._isWriteBack == other._isWriteBack &&
                this._isConfirmWrite == other.IsConfirmWrite &&
                this._isReadOnlyColumn == other.IsReadOnlyColumn &&
                this._width == other._width &&
                this._linkedVariable == other._linkedVariable )
            );

        /// <summary>
        /// A constant hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // A constant: the fields can change, and a read-only object must hash like an equal mutable one.
            return 0;
        }

        /// <summary>
        /// Two nulls are equal; a null and a non-null are not.
        /// </summary>
        public static bool Equals(DataBaseColumn a, DataBaseColumn b)
        {
            if (a is not null)
                return a.Equals(b);
            return b is null;
        }
        
        public static bool operator ==(DataBaseColumn a, DataBaseColumn b)
            => (a is not null) ? a.Equals(b) : b is null;
        public static bool operator !=(DataBaseColumn a, DataBaseColumn b)
            => !(a == b);

        /// <summary>
        /// Read-only, so the defaults that Assign falls back to on null cannot be edited through
        /// this instance.
        /// </summary>
        public static readonly DataBaseColumn Empty = new DataBaseColumn(true);

    }
}
