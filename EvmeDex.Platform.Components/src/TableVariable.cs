using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Represents a table variable, which is a variable that holds a table of records.
	/// The variable defines a set of typed fields left to right.
	/// The answer holds a collection of records, one for each row in the table.
	/// Each record has the same set of fields.
	/// </summary>
	public class TableVariable : Variable, IRecordComponent, IOptionSourceComponent
	{
		RecordFieldsDef _fields;

		public TableVariable() { }

		/// <summary>
		/// Initializes a new instance of the TableVariable class.
		/// </summary>
		/// <param name="name">The name of the new variable.</param>
		public TableVariable(string name) : base(name) { }
		#region Copy constructor
		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="other">The object being copied</param>
		public TableVariable(TableVariable other, bool readOnly = false) : base(other, readOnly)
		{
			if (other._fields != null)
			{
				// A read-only copy takes a snapshot of the fields. An editable copy gets its own
				// field collection owned by this variable, so its edits never reach the source.
				_fields = readOnly ? other._fields.Snapshot() : new RecordFieldsDef(other._fields, readOnly);
				if (!readOnly)
					_fields.Owner = this;
			}
			// The name-to-index map is copied into a new dictionary, so invalidating it on one
			// variable leaves the other's cache intact.
			if (other._localMap != null)
				_localMap = new Dictionary<string, int>(other._localMap);
		}
		public override Component DeepCopy(bool readOnly = false) { return new TableVariable(this, readOnly); }
		#endregion

		#region Component overrides
		public override CompType CompType => CompType.tableVarType;
		public override DialogItemType Type => DialogItemType.TableVariable;
		/// <summary>
		/// The value type of the variable, viz. RecordList.
		/// </summary>
		[Browsable(false)]
		public override EvmeDex.Platform.Answers.ValType ValType => EvmeDex.Platform.Answers.ValType.RecordList;

		[Browsable(false)]
		public override Components.ColumnWidth ColumnWidth
		{
			get => base.ColumnWidth;
			set => base.ColumnWidth = value;
		}

		[Browsable(false)]
		public override int ColumnWidthValue
		{
			get => base.ColumnWidthValue;
			set => base.ColumnWidthValue = value;
		}

		[Browsable(false)]
		public override bool WarnIfUnanswered
		{
			get => base.WarnIfUnanswered;
			set => base.WarnIfUnanswered = value;
		}
		[Browsable(false)]
		public override AutoInterviewAction AutoInterviewAction
		{
			get => base.AutoInterviewAction;
			set => base.AutoInterviewAction = value;
		}
		[Browsable(false)]
		public override string DefUnansText
		{
			get => base.DefUnansText;
			set => base.DefUnansText = value;
		}
		[Browsable(false)]
		public override char DefFillChar
		{
			get => base.DefFillChar;
			set => base.DefFillChar = value;
		}
		[Browsable(false)]
		public override int DefFieldWidth
		{
			get => base.DefFieldWidth;
			set => base.DefFieldWidth = value;
		}
		[Browsable(false)]
		public override MergeAlignment DefAlignment
		{
			get => base.DefAlignment;
			set => base.DefAlignment = value;
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets the fields of the table.
		/// </summary>
		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("TableVariable_Fields_DisplayName")]
		[LocalizedDescription("TableVariable_Fields_Description")]
		public RecordFieldsDef Fields
		{
			get
			{
				if (_fields == null)
				{
					// Created lazily. A read-only variable gets the shared empty collection and
					// never becomes its owner.
					_fields = _isReadOnly ? RecordFieldsDef.Empty : new RecordFieldsDef();
					if (!_isReadOnly)
						_fields.Owner = this;
				}
				return _fields;
			}
			set
			{
				// Copies the items into the existing owned collection rather than replacing it, so
				// the Owner link stays in place.
				Fields.AssignItems(value);
			}
		}
		public void SetFields(RecordFieldsDef fields)
		{
			Fields = fields;
		}
		public void SetFields(IEnumerable<RecordFieldDef> fields)
		{
			// A null sequence is passed on as null rather than wrapped in an empty collection.
			Fields = fields != null ? new RecordFieldsDef(fields) : null;
		}
		/// <summary>
		/// Clears the fields collection.
		/// </summary>
		public void ClearFields()
		{
			// Checks HasFields so that clearing never creates a collection.
			if (HasFields)
				_fields.Clear();
		}
		/// <summary>
		/// Adds a field to the fields collection.
		/// </summary>
		/// <param name="field">The new field.</param>
		public void AddField(RecordFieldDef field)
		{
			Fields.Add(field);
		}
		/// <summary>
		/// Adds a non-optional field to the fields collection.
		/// </summary>
		/// <param name="name">The name of the new filed.</param>
		/// <param name="varType">The type of the new field.</param>
		public void AddField(string name, ValType varType)
		{
			AddField(new RecordFieldDef(name, varType));
		}

		[Browsable(false)]
		public bool HasFields => _fields != null && _fields.Count > 0;
		/// <summary>
		/// The number of fields in the fields array.
		/// </summary>
		[Browsable(false)]
		public int FieldsCount
		{
			get
			{
				if (_fields != null)
					return _fields.Count;
				return 0;
			}
		}
		/// <summary>
		/// Get a field from the fields array.
		/// </summary>
		/// <param name="i">The field to return.</param>
		/// <returns>The requested field.</returns>
		public RecordFieldDef GetField(int i)
		{
			// Reads _fields directly without lazy creation, so callers should check FieldsCount
			// before indexing.
			return _fields[i];
		}

		/// <summary>
		/// Convenience property that returns true if this table has any key fields.
		/// </summary>
		[Browsable(false)]
		public bool HasAnyKey => HasFields && Fields.HasAnyKey;

		/// <summary>
		/// Convenience property that returns true if this table has one and only one key field.
		/// </summary>
		[Browsable(false)]
		public bool HasSingleKey => HasFields && Fields.HasSingleKey;

		/// <summary>
		/// Convenience property that returns the number of key fields in this table.
		/// </summary>
		[Browsable(false)]
		public int KeyCount => HasFields ? Fields.KeyCount : 0;

		/// <summary>
		/// Convenience property that returns the index of the first key field if there is one.
		/// Otherwise it returns -1.
		/// </summary>
		[Browsable(false)]
		public int FirstKeyIndex => HasFields ? Fields.FirstKeyIndex : -1;

		/// <summary>
		/// Convenience property that returns the index of the last key field if there is one.
		/// Otherwise it returns -1.
		/// </summary>
		[Browsable(false)]
		public int LastKeyIndex => HasFields ? Fields.LastKeyIndex : -1;

		/// <summary>
		/// Convenience property that returns the indices of the key fields.
		/// </summary>
		[Browsable(false)]
		public IEnumerable<int> KeyIndices => HasFields ? Fields.KeyIndices : Enumerable.Empty<int>();

		/// <summary>
		/// Convenience property that returns the record value type of the table. This is useful for determining record matching during a lookup.
		/// </summary>
		[Browsable(false)]
		public ValType KeysValType => HasFields ? Fields.KeysValType : ValType.Undefined;

		/// <summary>
		/// Convenience method that returns a dummy RecordValue with just the key fields of the table.
		/// </summary>
		public RecordValue KeysDummyRecordValue()
		{
			return HasFields ? Fields.KeysDummyRecordValue() : new RecordValue();
		}

		#endregion

		#region Local methods
		/// <summary>
		/// Can be overriden by specialized classes to invalidate any private
		/// member variables that keep track of local components.
		/// </summary>
		internal override void InvalidateLocalMap()
		{
			// The map is rebuilt on the next IsLocalName call, after any change to the field names
			// or order.
			_localMap = null;
		}
		Dictionary<string, int> _localMap;
		/// <summary>
		/// Determine if a name is a local name.
		/// </summary>
		/// <param name="name">The name to test.</param>
		/// <param name="index">The index if the name is a local name.</param>
		/// <returns>True if the name is a local name.</returns>
		public bool IsLocalName(string name, out int index)
		{
			// The map is built once from the current fields, e.g. fields A,B give {A:0, B:1}. If
			// two fields share a name, the later index wins.
			var map = _localMap;
			if (map == null)
			{
				var count = _fields == null ? 0 : _fields.Count;
				map = new Dictionary<string, int>(count);
				for (var i = 0; i < count; i++)
					map[_fields[i].Name] = i;
				_localMap = map;
			}
			if (map.Count > 0 && map.TryGetValue(name, out var value))
			{
				index = value;
				return true;
			}
			else
			{
				// On a miss the index is 0, which is also a valid field index. Callers must rely
				// on the return value, not on index.
				index = 0;
				return false;
			}
		}
		/// <summary>
		/// Returns the local name at the given index.
		/// </summary>
		/// <param name="index">The requested index.</param>
		/// <returns>The local name.</returns>
		public string GetLocalName(int index)
		{
			return Fields[index].Name;
		}
		/// <summary>
		/// Return the Type of the given field.
		/// </summary>
		public ValType GetLocalType(int index)
		{
			return Fields[index].Type;
		}
		public bool GetLocalIsKey(int index)
		{
			return Fields[index].IsKey;
		}
		public bool GetLocalIsOptional(int index)
		{
			return Fields[index].IsOptional;
		}
		/// <summary>
		/// Convenience function to get a dummy value for this variable.
		/// </summary>
		/// <returns>A dummy value for this variable.</returns>
		public Value DummyValue()
		{
			// Builds one sample record holding a dummy value of each field's type. Two fields give
			// a list of one record with two values.
			var list = new List<Tuple<string, Value>>();
			for (var i = 0; i < FieldsCount; i++)
			{
				var field = _fields[i];
				list.Add(Tuple.Create(field.Name, Value.DummyValue(field.Type)));
			}
			return new RecordListValue(Enumerable.Repeat(new RecordValue(list), 1));
		}

		/// <summary>
		/// Move a field to a new index.
		/// </summary>
		/// <param name="oldIndex">The original index of the field.</param>
		/// <param name="newIndex">The new index of the field.</param>
		/// <exception cref="ArgumentException">The index is out of range.</exception>
		public void MoveField(int oldIndex, int newIndex)
		{
			// Both indices must refer to existing fields. An empty table therefore always throws.
			if (oldIndex < 0 || oldIndex >= Fields.Count)
				throw new ArgumentException("oldIndex");
			if (newIndex < 0 || newIndex >= Fields.Count)
				throw new ArgumentException("newIndex");
			// Returns before opening an undo group, so a no-op move records nothing.
			if (oldIndex == newIndex)
				return;
			// The move is wrapped in an undo group so it is recorded as a single undo step.
			using (UndoGroup())
				Fields.Move(oldIndex, newIndex);
		}
		/// <summary>
		/// Insert a new, non-optional record field.
		/// </summary>
		/// <param name="index">The index of the new field.</param>
		/// <param name="name">The name of the new field. This must be unique.</param>
		/// <param name="type">Must be one of the simple value types (string, number, boolean, date).</param>
		/// <exception cref="ArgumentException">index, name, or type is invalid.</exception>
		public void InsertField(int index, string name, ValType type)
		{
			// The index must refer to an existing field, so this inserts before one. It never
			// appends at the end, and it always throws on an empty table.
			if (index < 0 || index >= Fields.Count)
				throw new ArgumentException("index");
			// An empty name is allowed, but a name made only of whitespace is rejected.
			if (name != String.Empty && string.IsNullOrWhiteSpace(name))
				throw new ArgumentException("name");
			// Uniqueness is checked case-sensitively and is skipped for an empty name, so several
			// fields can have empty names.
			if (name != String.Empty && Fields.Any(fd => string.Compare(fd.Name, name, false) == 0))
				throw new ArgumentException("name");	// Name must be unique.
			// Only the four simple value types are accepted. Any other type throws before the
			// field list is touched.
			switch (type)
			{
				case ValType.Text:
				case ValType.Number:
				case ValType.TrueFalse:
				case ValType.Date:
					break;

				default:
					throw new ArgumentException("type");	// Field type must be a simple value type.
			}
			// The insertion is recorded as one undoable step.
			using (UndoGroup())
				Fields.Insert(index, new RecordFieldDef(name, type));
		}
		/// <summary>
		/// Remove an existing record field.
		/// </summary>
		/// <param name="index">The index of the field to remove.</param>
		/// <exception cref="ArgumentException">index is invalid.</exception>
		public void RemoveField(int index)
		{
			if (index < 0 || index >= Fields.Count)
				throw new ArgumentException("index");
			// The removal is recorded as one undoable step.
			using (UndoGroup())
				Fields.RemoveAt(index);
		}
		#endregion
	}
}
