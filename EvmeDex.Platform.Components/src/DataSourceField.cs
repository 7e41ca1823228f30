/*
 * Describes one field of a data source: its name, value type, backfill setting and whether it is a
 * key, as an undoable object whose setters pass each property name to the base SetValue. DeepCopy
 * and the copy constructor duplicate all four values, optionally marking the copy read-only.
 * Equality compares all four values. The static Equals and the == and != operators route to it,
 * treating two nulls as equal and a null and a non-null as unequal. Assign copies another field's
 * four values inside one undo group and returns whether any of them differed.
 */
using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    public class DataSourceField : UndoableObject<DataSourceField>,
        IEquatable<DataSourceField>
    {
        /// <summary>
        /// Read-only defaults: an unnamed, non-key text field that never backfills; Assign uses it
        /// in place of a null argument.
        /// </summary>
        public static readonly DataSourceField Empty = new DataSourceField(true);

        private string _name;
        private ValType _valType;
        private BackfillType _backfillType;
        private bool _isKey;

        public DataSourceField()
        {
            _name = String.Empty;
            _valType = ValType.Text;
            _backfillType = BackfillType.BackfillNever;
            _isKey = false;
        }

        public DataSourceField(bool readOnly)
            : base(readOnly)
        {
            _name = String.Empty;
            _valType = ValType.Text;
            _backfillType = BackfillType.BackfillNever;
            _isKey = false;
        }

        public DataSourceField(string sourceFieldName, ValType sourceFieldType, BackfillType sourceFieldBackfillType, bool sourceFieldIsKey)
        {
            // The name is stored as given, so a null name stays null and such a field does not
            // equal Empty, whose name is empty.
            _name = sourceFieldName;
            _valType = sourceFieldType;
            _backfillType = sourceFieldBackfillType;
            _isKey = sourceFieldIsKey;
        }

        public DataSourceField(DataSourceField other, bool readOnly = false)
            : base(other, readOnly)
        {
            _name = other._name;
            _valType = other._valType;
            _backfillType = other._backfillType;
            _isKey = other._isKey;
        }

        public override DataSourceField DeepCopy(bool readOnly = false)
        {
            return new DataSourceField(this, readOnly);
        }


        public string Name
        {
            get { return _name; }
            set { base.SetValue(ref _name, value, "Name"); }
        }

        public ValType ValType
        {
            get { return _valType; }
            set { base.SetValue(ref _valType, value, "ValType"); }
        }

        public BackfillType BackfillType
        {
            get { return _backfillType; }
            set { base.SetValue(ref _backfillType, value, "BackfillType"); }
        }

        public bool IsKey
        {
            get { return _isKey; }
            set { base.SetValue(ref _isKey, value, "IsKey"); }
        }

        public bool Assign(DataSourceField other)
        {
            if (other == null) other = Empty;
            // The early false return for equal values comes before the read-only check, so only a
            // real change to a read-only field throws.
            if (!Equals(other))
            {
                ThrowIfReadOnly();
                using (UndoGroup())
                {
                    Name = other.Name;
                    ValType = other.ValType;
                    BackfillType = other.BackfillType;
                    IsKey = other.IsKey;
                }
                return true;
            }
            return false;
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as DataSourceField);
        }

        public bool Equals(DataSourceField other)
        {
            if (((object)other) == null) return false;
            // Casting to object keeps both checks as reference comparisons instead of calling the
            // overloaded == on this type, which would recurse into Equals.
            if (((Object)this) == ((Object)other)) return true;

            return (_name == other._name)
                && (_valType == other._valType)
                && (_backfillType == other._backfillType)
                && (_isKey == other._isKey);
        }

        public override int GetHashCode()
        {
            // A constant: the fields can change, and a read-only object must hash like an equal mutable one.
            return 0;
        }

        public static bool Equals(DataSourceField a, DataSourceField b)
        {
            return (((object)a) != null) ? a.Equals(b) : ((object)b) == null;
        }

        public static bool operator ==(DataSourceField a, DataSourceField b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(DataSourceField a, DataSourceField b)
        {
            return !Equals(a, b);
        }
    }
}
