/*
 * Holds a fixed table's column definitions and its rows of string cells, and keeps the two in
 * step: each column edit also inserts, moves or removes the matching cell in every row. Both steps
 * sit in one outer undo group so they can be undone together. Read-only copies reuse snapshots,
 * and the property getters create empty collections on first use. A name-to-column map is built
 * lazily by IsLocalName and dropped through InvalidateLocalMap whenever the owned fields
 * collection invalidates. Cell reads past the stored size return empty text, and only non-empty
 * writes grow the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Linq = System.Linq.Enumerable;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components {
	/// <summary>
	/// Component for the EvmeDex Fixed Table variable type.
	/// </summary>
	public class FixedTable : Component, IRecordComponent, IOptionSourceComponent {
		private RecordFieldsDef _fields;
		private UndoableCollection<FixedTableRow> _rows;
		/// <summary>
		/// Cache from field name to column index; null means CreateLocalMap must rebuild it on the
		/// next lookup.
		/// </summary>
		private Dictionary<string, int> _localMap;

		#region Constructors/disposer
		public FixedTable() { }

		public FixedTable(string name) : base(name) { }

		/// <summary>
		/// A read-only copy takes the other object's snapshots. A writable copy builds new
		/// collections and becomes their Owner, so that the fields collection's Invalidate reaches
		/// this table.
		/// </summary>
		public FixedTable(FixedTable other, bool readOnly = false) : base(other, readOnly) {
			if(other._fields != null) {
				_fields = readOnly ? other._fields.Snapshot() : new RecordFieldsDef(other._fields, readOnly);
				if (!readOnly)
					_fields.Owner = this;
			}

			if(other._rows != null) {
				_rows = readOnly ? other._rows.Snapshot() : new UndoableCollection<FixedTableRow>(other._rows, readOnly);
				if (!readOnly)
					_rows.Owner = this;
			}

			if (other._localMap != null)
				_localMap = new Dictionary<string, int>(other._localMap);
		}
		#endregion

		#region Component overrides
		public override Component DeepCopy(bool readOnly = false) {
			return new FixedTable(this, readOnly);
		}

		public override CompType CompType {
			get { return CompType.fixedTableType; }
		}
		#endregion

		#region Properties
		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("FixedTable_Fields_DisplayName")]
		[LocalizedDescription("FixedTable_Fields_Description")]
		public RecordFieldsDef Fields {
			get {
				if(_fields == null) {
					// A read-only table gets the shared Empty instance and never becomes its
					// owner.
					_fields = _isReadOnly ? RecordFieldsDef.Empty : new RecordFieldsDef();
					if (!_isReadOnly)
						_fields.Owner = this;
				}
				return _fields;
			}
			set {
				// Passes the new items to AssignItems on the existing collection instead of
				// replacing the reference, which keeps the Owner link set in the getter.
				Fields.AssignItems(value);
			}
		}

		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("FixedTable_Rows_DisplayName")]
		[LocalizedDescription("FixedTable_Rows_Description")]
		public UndoableCollection<FixedTableRow> Rows {
			get {
				if(_rows == null) {
					_rows = _isReadOnly ? UndoableCollection<FixedTableRow>.Empty : new UndoableCollection<FixedTableRow>();
					if (!_isReadOnly)
						_rows.Owner = this;
				}
				return _rows;
			}
			set {
				Rows.AssignItems(value);
			}
		}

		[System.ComponentModel.Browsable(false)]
		public override string Title {
			get { return base.Title; }
			set { base.Title = value; }
		}
		#endregion

		#region Fields methods
		public void SetFields(RecordFieldsDef fields) {
			Fields = fields;
		}

		public void SetFields(IEnumerable<RecordFieldDef> fields) {
			Fields = (fields != null) ? new RecordFieldsDef(fields) : null;
		}

		public void ClearFields() {
			if(HasFields)
				_fields.Clear();
		}

		public void AddField(RecordFieldDef field) {
			Fields.Add(field);
		}

		public void AddField(string name, ValType varType) {
			// Validate name
			if(String.IsNullOrWhiteSpace(name))
				throw new ArgumentException("name");

			// Only Undefined, TrueFalse, Number and Text columns are accepted here.
			if(varType != ValType.Undefined && varType != ValType.TrueFalse && varType != ValType.Number && varType != ValType.Text)
				throw new ArgumentException("varType");

			// The outer group spans the new field and the padding, and each existing row gets one
			// empty cell so its width matches the field count.
			using (UndoGroup(null)) {
				AddField(new RecordFieldDef(name, varType, false, false));

				using(UndoGroup()) {
					foreach(var r in Rows)
						r.Cells.Add(String.Empty);
				}
			}
		}

		/// <summary>
		/// Indices are checked against _fields directly, so this needs at least one field to exist.
		/// </summary>
		public void MoveField(int oldIndex, int newIndex) {
			// validate indices
			if(oldIndex < 0 || oldIndex >= _fields.Count)
				throw new ArgumentException("oldIndex");

			if(newIndex < 0 || newIndex >= _fields.Count)
				throw new ArgumentException("newIndex");

			if(oldIndex == newIndex)
				return;

			// Every row's cells are moved before the field itself, and both steps fall within one
			// outer group.
			using (UndoGroup(null)) {
				using(UndoGroup()) {
					foreach(var r in Rows)
						r.Cells.Move(oldIndex, newIndex);
				}
				_fields.Move(oldIndex, newIndex);
			}
		}

		public void InsertField(int index, string name, ValType type) {
			// The index must name an existing column, so this cannot append at the end; AddField
			// does that.
			if(index < 0 || index >= Fields.Count)
				throw new ArgumentException("index");

			// An empty name is allowed, but a whitespace-only one is rejected.
			if(name != String.Empty && String.IsNullOrWhiteSpace(name))
				throw new ArgumentException("name");

			if(Fields.Any(
				delegate(RecordFieldDef fd) {
					// String.Compare here is culture-sensitive and case-sensitive, so "Qty" and
					// "qty" count as different names.
					return String.Compare(fd.Name, name) == 0;
				}))
					throw new ArgumentException("name");

			if(type != ValType.Undefined && type != ValType.TrueFalse && type != ValType.Number && type != ValType.Text)
				throw new ArgumentException("type");

			using (UndoGroup(null)) {
				Fields.Insert(index, new RecordFieldDef(name, type, false, false));
				using(UndoGroup()) {
					foreach(var r in Rows)
						r.Cells.Insert(index, String.Empty);
				}
			}
		}

		/// <summary>
		/// Cells are removed from every row first, then the field, inside one outer undo group.
		/// </summary>
		public void RemoveField(int index) {
			if(index < 0 || index >= Fields.Count)
				throw new ArgumentException("index");

			using (UndoGroup(null)) {
				using(UndoGroup()) {
					foreach(var r in Rows)
						r.Cells.RemoveAt(index);
				}
				Fields.RemoveAt(index);
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool HasFields {
			get { return _fields != null && _fields.Count > 0; }
		}

		[System.ComponentModel.Browsable(false)]
		public int FieldsCount {
			get { return (_fields != null) ? _fields.Count : 0; }
		}
		#endregion

		#region Non-key columns methods
		public static bool CanColumnHaveFields(RecordFieldDef column) {
			// True only for Number columns that are not keys.
			return column.Type == ValType.Number && !column.IsKey;
		}
		#endregion

		#region Row methods
		[System.ComponentModel.Browsable(false)]
		public int ActualRowCount {
			get {
				int n = (_rows == null) ? 0 : _rows.Count;
				// Trailing rows judged blank by FixedTableRow.IsNullOrWhiteSpace are not counted,
				// but blank rows in the middle are. For example, 5 rows whose last two are blank
				// gives 3.
				while(n > 0 && FixedTableRow.IsNullOrWhiteSpace(_rows[n - 1]))
					--n;

				return n;
			}
		}
		#endregion

		#region Keys methods
		[System.ComponentModel.Browsable(false)]
		public bool HasAnyKey {
			get { return HasFields && Fields.HasAnyKey; }
		}

		[System.ComponentModel.Browsable(false)]
		public bool HasSingleKey {
			get { return HasFields && Fields.HasSingleKey; }
		}

		[System.ComponentModel.Browsable(false)]
		public int KeyCount {
			get {
				if(!HasFields)
					return 0;

				return Fields.KeyCount;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public int FirstKeyIndex {
			get {
				if(!HasFields)
					return -1;

				return Fields.FirstKeyIndex;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public int LastKeyIndex {
			get {
				if (!HasFields)
					return -1;

				return Fields.LastKeyIndex;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public IEnumerable<int> KeyIndices {
			get {
				if(!HasFields)
					return Enumerable.Empty<int>();

				return Fields.KeyIndices;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public ValType KeysValType {
			get {
				if(!HasFields)
					return ValType.None;
			
				return Fields.KeysValType;
			}
		}

		public RecordValue KeysDummyRecordValue() {
			if(!HasFields)
				return new RecordValue();

			return Fields.KeysDummyRecordValue();
		}
		#endregion

		public string GetCell(int row, int col) {
			if(row < 0)
				throw new ArgumentOutOfRangeException("row");

			if(col < 0)
				throw new ArgumentOutOfRangeException("col");

			// Positions beyond the stored rows or cells read as empty rather than throwing, and a
			// null cell also reads as empty.
			if(row >= Rows.Count)
				return String.Empty;

			var r = Rows[row];
			if(col >= r.Cells.Count)
				return String.Empty;

			return r.Cells[col] ?? String.Empty;
		}

		public void SetCell(int row, int col, string s) {
			if(row < 0)
				throw new ArgumentOutOfRangeException("row");

			if(col < 0)
				throw new ArgumentOutOfRangeException("col");

			// A null value is treated as an empty string.
			s = s ?? String.Empty;

			// For example, with 2 rows, SetCell(4, 1, "x") adds rows 2 through 4, then pads row 4
			// to two cells before storing "x". An empty value never grows the table; it only
			// overwrites a cell that already exists.
			using (UndoGroup(null)) {

				// Add rows until we have at least row+1 rows. Do nothing if s is empty
				while(row >= Rows.Count && s.Length > 0)
					Rows.Add(new FixedTableRow());

				if(row < Rows.Count) {
					FixedTableRow ftr = Rows[row];

					// Add columns to row until we have at least col+1 columns. Do nothing if s is empty
					while(col >= ftr.Cells.Count && s.Length > 0)
						ftr.Cells.Add(String.Empty);

					if(col < ftr.Cells.Count)
						ftr.Cells[col] = s;
				}
			}
		}

		internal void InvalidateLocalMap() {
			_localMap = null;
		}

		#region Internal methods
		public bool IsLocalName(string name, out int index) {
			// The map is rebuilt on the first lookup after an invalidation.
			var localMap = _localMap ?? CreateLocalMap();

			if(localMap.Count > 0 && localMap.TryGetValue(name, out index))
				return true;

			// A name that is not found still sets index to 0, so callers must check the return
			// value.
			index = 0;
			return false;
		}

		public string GetLocalName(int index) {
			return Fields[index].Name;
		}

		public ValType GetLocalType(int index) {
			return Fields[index].Type;
		}

		public bool GetLocalIsKey(int index) {
			return Fields[index].IsKey;
		}

		public bool GetLocalIsOptional(int index) {
			return Fields[index].IsOptional;
		}

		/// <summary>
		/// The map is rebuilt from _fields, not Fields, so no empty collection is created when
		/// there are no fields.
		/// </summary>
		private Dictionary<string, int> CreateLocalMap() {
			var count = (_fields != null) ? _fields.Count : 0;
			var localMap = new Dictionary<string, int>(count);

			for(var i = 0; i < count; ++i)
				localMap[_fields[i].Name] = i;

			_localMap = localMap;
			return localMap;
		}
		#endregion
	}
}
