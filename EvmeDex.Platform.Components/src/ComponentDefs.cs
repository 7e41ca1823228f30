using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components {
	/// <summary>
	/// Corresponds to the &lt;EvmeDexRow&gt; or &lt;CSSERow&gt; element in an HDString XML document.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class FixedTableRow : UndoableObject<FixedTableRow>, IEquatable<FixedTableRow> {
		private UndoableCollection<string> _cells;

		// Static members
		public static readonly FixedTableRow Empty = new FixedTableRow(true);
		
		// Constructors
		public FixedTableRow() {}
		public FixedTableRow(bool readOnly) : base(readOnly) {}
		public FixedTableRow(IEnumerable<string> cells) { _cells = new UndoableCollection<string>(cells) { Owner = this }; }
		public FixedTableRow(FixedTableRow other, bool readOnly = false) : base(other, readOnly) {
			if (other._cells != null) {
				// A read-only copy shares a snapshot of the cells. A mutable copy gets its own
				// collection, owned by this row, so later edits don't touch the source row.
				_cells = readOnly ? other._cells.Snapshot() : new UndoableCollection<string>(other._cells, readOnly);
				if (!readOnly) _cells.Owner = this;
			}
		}
		public override FixedTableRow DeepCopy(bool readOnly = false) { return new FixedTableRow(this, readOnly); }

		/// <summary>
		/// Returns the contents of each of the row's cells.
		/// </summary>
		public UndoableCollection<string> Cells {
			get {
				if (_cells == null) {
					// Cells are created only when first read, so HasCells and CellsCount never
					// allocate. A read-only row with no cells is handed the shared Empty
					// collection.
					_cells = _isReadOnly ? UndoableCollection<string>.Empty : new UndoableCollection<string>();
					if (!_isReadOnly) _cells.Owner = this;
				}
				return _cells;
			}
			// The items are copied into this row's own collection rather than replacing it, so
			// that collection keeps this row as its Owner.
			set { Cells.AssignItems(value); }
		}

		/// <summary>
		/// Indicates whether this row has any cells.
		/// </summary>
		public bool HasCells { get { return _cells != null && _cells.Count > 0; } }

		/// <summary>
		/// Returns the number of cells in this row.
		/// </summary>
		public int CellsCount { get { return _cells != null ? _cells.Count : 0; } }

		public override bool Equals(object obj) { return Equals(obj as FixedTableRow); ; }
		public bool Equals(FixedTableRow other) {
			if ((object)other == null) return false;
			if ((object)this == (object)other) return true;

			int celLen = CellsCount, oCellLen = other.CellsCount;
			if (celLen != oCellLen) return false;
			// Two rows with no cells are equal whether or not either collection was ever created.
			return celLen == 0 || _cells == other._cells;
		}

		/// <summary>
		/// The hash is a constant, so it stays the same while cells are edited, but every row
		/// hashes alike.
		/// </summary>
		public override int GetHashCode() { return 0; }

		public static bool Equals(FixedTableRow a, FixedTableRow b) { return (object)a != null ? a.Equals(b) : (object)b == null; }
		public static bool operator ==(FixedTableRow a, FixedTableRow b) { return Equals(a, b); }
		public static bool operator !=(FixedTableRow a, FixedTableRow b) { return !Equals(a, b); }

		/// <summary>
		/// Returns <c>true</c> if row is <c>null</c> or has no cells with non-whitespace contents.
		/// </summary>
		/// <param name="row">this</param>
		public static bool IsNullOrWhiteSpace(FixedTableRow row) { return (object)row == null || row.Cells.All(s => String.IsNullOrWhiteSpace(s)); }
	}

	/// <summary>
	/// Represents a field within a Record type.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class RecordFieldDef : UndoableObject<RecordFieldDef>, IEquatable<RecordFieldDef>, ILocalVarDef {
		private string _name;
		private ValType _type;
		private bool _isKey;
		private bool _isOptional;

		// Static members
		public static readonly RecordFieldDef Empty = new RecordFieldDef(true);

		// Constructors
		public RecordFieldDef() { _name = String.Empty; _type = ValType.Text; _isKey = false; _isOptional = false; }
		public RecordFieldDef(bool readOnly) : base(readOnly) { _name = String.Empty; _type = ValType.Text; _isKey = false; _isOptional = false; }
		public RecordFieldDef(string name, ValType fieldType, bool isKey = false, bool isOptional = false) {
			_name = name;
			// A type that fails IsValidColumnType is stored as Text, here and in the Type setter.
			_type = GetEffectiveValType(fieldType);
			_isKey = isKey;
			_isOptional = isOptional;
		}
		public RecordFieldDef(RecordFieldDef other, bool readOnly = false) : base(other, readOnly) {
			_name = other._name;
			_type = other._type;
			_isKey = other._isKey;
			_isOptional = other._isOptional;
		}
		public override RecordFieldDef DeepCopy(bool readOnly = false) { return new RecordFieldDef(this, readOnly); }

		/// <summary>
		/// Name of the field.
		/// </summary>
		public string Name { get { return _name; } set { SetValue(ref _name, value, "Name"); } }
		
		/// <summary>
		/// Check that type is a valid column type.
		/// </summary>
		/// <param name="valType">the type to check</param>
		/// <returns>type, or <c>ValType.Text</c> if type is invalid as a column type.</returns>
		private ValType GetEffectiveValType(ValType valType) {
			if (!Value.IsValidColumnType(valType)) valType = ValType.Text;
			return valType;
		}
		
		/// <summary>
		/// Type of the field.
		/// </summary>
		public ValType Type { get { return _type; } set { SetValue(ref _type, GetEffectiveValType(value), "Type"); } }

		/// <summary>
		/// Indicates whether the field is part of the key for the list of Records.
		/// </summary>
		public bool IsKey { get { return _isKey; } set { SetValue(ref _isKey, value, "IsKey"); } }

		/// <summary>
		/// Indicates whether the field is optional in a Record assigned to this collection.
		/// </summary>
		public bool IsOptional { get { return _isOptional; } set { SetValue(ref _isOptional, value, "IsOptional"); } }

		/// <summary>
		/// Assigns all property values (including the field name) from 'other'.
		/// </summary>
		/// <param name="other"></param>
		/// <returns>Returns <c>true</c> if any property value has changed.</returns>
		public bool Assign(RecordFieldDef other) {
			// Passing null resets this def to Empty's values: an empty name, Text, and both flags
			// false.
			if ((object)other == null) other = Empty;
			// When nothing differs, nothing is recorded for undo, and a read-only def returns
			// false without throwing.
			if (!Equals(other)) {
				ThrowIfReadOnly();
				// The four assignments become a single undo step.
				using (UndoGroup()) {
					Name = other.Name;
					Type = other.Type;
					IsKey = other.IsKey;
					IsOptional = other.IsOptional;
				}
				return true;
			}
			return false;
		}

		public override bool Equals(object obj) { return Equals(obj as RecordFieldDef); }

		public bool Equals(RecordFieldDef other) {
			if ((object)other == null) return false;
			if ((object)this == (object)other) return true;

			return (_name == other._name && _type == other._type && _isKey == other._isKey && _isOptional == other._isOptional);
		}

		/// <summary>
		/// Every def returns a constant, so its hash cannot move while its name changes and
		/// equal defs always hash alike.
		/// </summary>
		public override int GetHashCode() { return 0; }

		public static bool Equals(RecordFieldDef a, RecordFieldDef b) { return (object)a != null ? a.Equals(b) : (object)b == null; }
		public static bool operator ==(RecordFieldDef a, RecordFieldDef b) { return Equals(a, b); }
		public static bool operator !=(RecordFieldDef a, RecordFieldDef b) { return !Equals(a, b); }
	}
}
