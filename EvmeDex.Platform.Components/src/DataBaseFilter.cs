using System;
using System.Diagnostics.CodeAnalysis;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    /// <summary>
    /// Every value field below is copied by the copy constructor, set by Assign and compared by
    /// Equals, so a new field needs all three.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DataBaseFilter : UndoableObject<DataBaseFilter>, IEquatable<DataBaseFilter>
    {

        DBLogicalOps _logicalOp;
        string _columnName;
        ValType _columnType;
        DBComparisonOps _comparisonOp;
        CondType _condType;
        string _valText;
        string _varName;

        public DataBaseFilter()
        {
            this._logicalOp = DBLogicalOps.NO_OP;
            this._columnName = String.Empty;
            this._columnType = ValType.Text;
            this._comparisonOp = DBComparisonOps.NO_OP;
            this._condType = CondType.UNDEFINED_COND;
            // ValText starts as null, not as an empty string like the other text fields. Under
            // VALUE_COND a null ValText and an empty one compare unequal.
            this._valText = null;
            this._varName = String.Empty;
        }

        public DataBaseFilter(bool readOnly)
            : base(readOnly)
        {
            this._logicalOp = DBLogicalOps.NO_OP;
            this._columnName = String.Empty;
            this._columnType = ValType.Text;
            this._comparisonOp = DBComparisonOps.NO_OP;
            this._condType = CondType.UNDEFINED_COND;
            this._valText = null;
            this._varName = String.Empty;
        }

        public DataBaseFilter(
            DBLogicalOps logicalOp, 
            string columnName, 
            ValType columnType = ValType.Text, 
            DBComparisonOps comparisonOp = DBComparisonOps.NO_OP)
        {
            this._logicalOp = logicalOp;
            this._columnName = columnName ?? String.Empty;
            this._columnType = columnType;
            this._comparisonOp = comparisonOp;
            this._condType = CondType.UNDEFINED_COND;
            this._valText = null;
            this._varName = String.Empty;
        }

        public DataBaseFilter(DataBaseFilter other, bool readOnly = false)
            : base(other, readOnly)
        {
            this._logicalOp = other._logicalOp;
            this._columnName = other._columnName;
            this._columnType = other._columnType;
            this._comparisonOp = other._comparisonOp;
            this._condType = other._condType;
            this._valText = other._valText;
            this._varName = other._varName;
        }

        public override DataBaseFilter DeepCopy(bool readOnly = false)
            => new DataBaseFilter(this, readOnly);

        /// <summary>
        /// This property specifies the logical operator used for joining the filter criteria in the query.   
        /// </summary>
        /// <returns>The logical operator</returns>
        public DBLogicalOps LogicalOp {
            get { return this._logicalOp; }
            set { this.SetValue(ref this._logicalOp, value); }
        }

        /// <summary>
        /// This property returns the name of the column to be compared.
        /// </summary>
        /// <returns>The name of the column to be compared.</returns>
        public string ColumnName {
            get { return this._columnName; }
            set { this.SetValue(ref this._columnName, value); }
        }

        /// <summary>
        /// This property returns the data type of the column.
        /// </summary>
        /// <returns>The data type of the column</returns>
        public ValType ColumnType {
            get { return this._columnType; }
            set { this.SetValue(ref this._columnType, value); }
        }

        /// <summary>
        /// This property specifies the type of comparison to perform between this column's
        /// value and the comparison value.
        /// </summary>
        /// <returns>The comparison operator</returns>
        public DBComparisonOps ComparisonOp {
            get { return this._comparisonOp; }
            set { this.SetValue(ref this._comparisonOp, value); }
        }


        /// <summary>
        /// This property specifies the source of the comparison value.
        /// </summary>
        /// <returns>Cond type</returns>
        public CondType CondType {
            get { return this._condType; }
            set { this.SetValue(ref this._condType, value); }
        }

        /// <summary>
        /// This property specifies the literal value to compare.
        /// </summary>
        /// <returns>Value</returns>
        public string ValText
        {
            get { return this._valText; }
            set { this.SetValue(ref this._valText, value); }
        }

        /// <summary>
        /// Mirrors ColumnType and has no field of its own. It changes whenever ColumnType does and
        /// cannot be set directly.
        /// </summary>
        public ValType ValType { 
            get { return this._columnType; } 
        }

        /// <summary>
        /// This property specifies the variable containing the comparison value.
        /// </summary>
        /// <returns>The variable name of the comparison value.</returns>
        public string VarName {
            get { return this._varName; }
            set { this.SetValue(ref this._varName, value); }
        }

        /// <summary>
        /// The kind of variable being compared, derived from the ColumnType property.
        /// </summary>
        /// <returns>The type of variable being compared (e.g. date, text, number).</returns>
        public CompType VarType { 

            get {
                // DATE_VAL, NUMBER_VAL and BOOL_VAL each map to their own kind. Every other column
                // type, including SINGLE_TEXT_VAL, is compared as text.
                switch (this._columnType)
                {
                    case ValType.Date:
                        return CompType.dateVarType;

                    case ValType.Number:
                        return CompType.numberVarType;

                    case ValType.TrueFalse:
                        return CompType.trueFalseVarType;

                    default:
                        return CompType.textVarType;
                }
            }
        }

        /// <summary>
        /// A null argument resets this filter to the defaults of Empty. Returns false, with no
        /// read-only check, when Equals already holds. Equals skips ValText and VarName outside
        /// their condition types, so that early return can leave the inactive field differing from
        /// the source's.
        /// </summary>
        public bool Assign(DataBaseFilter other)
        {
            if (other == null)
                other = Empty;
            if (!this.Equals(other))
            {
                // Thrown before the undo group opens, so a read-only filter is left unchanged.
                this.ThrowIfReadOnly();
                // One group, so a single undo restores all seven properties.
                using (this.UndoGroup())
                {
                    this.LogicalOp = other.LogicalOp;
                    this.ColumnName = other.ColumnName;
                    this.ColumnType = other.ColumnType;
                    this.ComparisonOp = other.ComparisonOp;
                    this.CondType = other.CondType;
                    this.ValText = other.ValText;
                    this.VarName = other.VarName;
                }
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
            => this.Equals(obj as DataBaseFilter);

        /// <summary>Cross-instance equality. Undo-tracking fields are ignored.</summary>
        public bool Equals(DataBaseFilter other)
        {
            if (other is null) 
                return false;
            if (ReferenceEquals(this, other)) 
                return true;
            if (this._logicalOp != other._logicalOp ||
                this._columnName != other._columnName ||
                this._columnType != other._columnType ||
                this._comparisonOp != other._comparisonOp ||
                this._condType != other._condType)
                return false;

            // Only the value source that CondType selects is compared. VALUE_COND compares ValText
            // and VARIABLE_COND compares VarName. Any other type ignores both, so two
            // UNDEFINED_COND filters with different ValText are equal.
            switch (_condType)
            {
                case CondType.VALUE_COND:
                    return _valText == other._valText;

                case CondType.VARIABLE_COND:
                    return _varName == other._varName;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Hash codes are only available for read-only instances.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes on the column name only. Equals always compares that name, so equal read-only
            // filters share a hash. Mutable filters return 0, so edits never move them between
            // buckets.
            if (!this._isReadOnly)
                return 0;
            return _columnName.GetHashCode();
        }

        public static bool Equals(DataBaseFilter a, DataBaseFilter b)
        {
            if (a is not null)
                return a.Equals(b);
            return b is null;
        }
        
        public static bool operator ==(DataBaseFilter a, DataBaseFilter b)
            => (a is not null) ? a.Equals(b) : b is null;
        public static bool operator !=(DataBaseFilter a, DataBaseFilter b)
            => !(a == b);

        /// <summary>
        /// Read-only source of the defaults used when Assign receives null.
        /// </summary>
        public static readonly DataBaseFilter Empty = new DataBaseFilter(true);
    }
}
