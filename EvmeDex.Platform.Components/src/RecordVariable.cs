/*
 * Holds a variable whose value is a record, made of an ordered list of field definitions that is
 * created lazily the first time Fields is read. A copy takes a snapshot of the other variable's
 * fields when read-only, or a new list owned by itself otherwise. Key queries pass through to the
 * field list and return neutral values when there are no fields. Name lookups go through a cached
 * name-to-index map. The edit methods check their arguments before changing the list inside an
 * UndoGroup scope.
 */
namespace EvmeDex.Platform.Components
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using EvmeDex.Platform.Answers;
  using EvmeDex.Platform.Utility;

  public class RecordVariable : Variable, IRecordComponent
  {
    private RecordFieldsDef _fields;
    /// <summary>
    /// Cache for IsLocalName. It is built on the first lookup and dropped by InvalidateLocalMap;
    /// null means it must be rebuilt from the current fields.
    /// </summary>
    private Dictionary<string, int> _localMap;

    public RecordVariable()
    { }

    public RecordVariable(string name) : base(name) { }

    public RecordVariable(RecordVariable other, bool readOnly = false) : base(other, readOnly)
    {
      if (other._fields != null)
      {
        // A read-only copy takes a snapshot and gets no owner; a writable copy is a new list owned
        // by this variable.
        _fields = readOnly ? other._fields.Snapshot() : new(other._fields, readOnly);
        if (!readOnly)
          _fields.Owner = this;
      }
      if (other._localMap != null)
        _localMap = new(other._localMap);
    }

    public override Component DeepCopy(bool readOnly = false)
    {
      return new RecordVariable(this, readOnly);
    }

    public override CompType CompType
    {
      get { return CompType.recordVarType; }
    }

    public override DialogItemType Type
    {
      get { return DialogItemType.RecordVariable; }
    }

    public override ValType ValType
    {
      get { return ValType.Record; }
    }

    public RecordFieldsDef Fields
    {
      get
      {
        if (_fields == null)
        {
          // A read-only variable gets the Empty instance instead of a list it owns, so no owner is
          // set.
          _fields = _isReadOnly ? RecordFieldsDef.Empty : new();
          if (!_isReadOnly)
            _fields.Owner = this;
        }
        return _fields;
      }
      set
      {
        // Copies the items into the existing list instead of replacing it, so the owner link set
        // by the getter is kept.
        Fields.AssignItems(value);
      }
    }
    public void SetFields(RecordFieldsDef fields)
    {
      Fields = fields;
    }
    public void SetFields(IEnumerable<RecordFieldDef> fields)
    {
      Fields = fields == null ? null : new(fields);
    }
    public void ClearFields()
    {
      if (HasFields)
        _fields.Clear();
    }
    public void AddField(RecordFieldDef field)
    {
      Fields.Add(field);
    }
    public void AddField(string name, ValType varType)
    {
      AddField(new RecordFieldDef(name, varType, false, false));
    }

    #region IRecordComponent Members
    [Browsable(false)]
    public bool HasFields
    {
      get { return _fields != null && _fields.Count > 0; }
    }

    [Browsable(false)]
    public int FieldsCount
    {
      get { return _fields == null ? 0 : _fields.Count; }
    }

    public RecordFieldDef GetField(int i)
    {
      // Reads _fields directly, without the lazy creation in Fields, so fields must already exist
      // and i must be in 0..FieldsCount-1.
      return (_fields[i]);
    }

    /// <summary>
    /// HasFields reads _fields directly, so these checks never create an empty list. With no fields
    /// they return false, 0, -1, an empty sequence or None.
    /// </summary>
    [Browsable(false)]
    public bool HasAnyKey => HasFields && Fields.HasAnyKey;

    [Browsable(false)]
    public bool HasSingleKey => HasFields && Fields.HasSingleKey;

    [Browsable(false)]
    public int KeyCount => !HasFields ? 0 : Fields.KeyCount;

    [Browsable(false)]
    public int FirstKeyIndex => !HasFields ? -1 : Fields.FirstKeyIndex;

    [Browsable(false)]
    public int LastKeyIndex => !HasFields ? -1 : Fields.LastKeyIndex;

    [Browsable(false)]
    public IEnumerable<int> KeyIndices => !HasFields ? Enumerable.Empty<int>() : Fields.KeyIndices;

    [Browsable(false)]
    public ValType KeysValType => !HasFields ? ValType.None : Fields.KeysValType;

    public RecordValue KeysDummyRecordValue() => !HasFields ? new() : Fields.KeysDummyRecordValue();
    #endregion

    #region IRecordComponent Members
    internal override void InvalidateLocalMap()
    {
      _localMap = null;
    }
    public bool IsLocalName(string name, out int index)
    {
      // Build a map of field names to indices once, the first call.
      Dictionary<string, int> map = _localMap;
      if (map == null)
      {
        // If two fields share a name, the later index overwrites the earlier one, so the lookup
        // returns the last match. A record with no fields gives an empty map, and every lookup
        // then fails.
        int count = _fields == null ? 0 : _fields.Count;
        map = new Dictionary<string, int>(count);
        for (int i = 0; i < count; i++)
          map[_fields[i].Name] = i;
        _localMap = map;
      }

      // Look for the name in the map
      if (map.Count > 0 && map.TryGetValue(name, out int indexValue))
      {
        index = indexValue;
        return true;
      }

      // Didn't find it
      index = 0;
      // On a miss index is 0, which is also a valid index, so callers must check the return value.
      return false;
    }
    public string GetLocalName(int index)
    {
      return (Fields[index].Name);
    }
    public ValType GetLocalType(int index)
    {
      return (Fields[index].Type);
    }
    public bool GetLocalIsKey(int index)
    {
      return (Fields[index].IsKey);
    }
    public bool GetLocalIsOptional(int index)
    {
      return (Fields[index].IsOptional);
    }
    #endregion

    #region IDummyValue Members


    public Value DummyValue()
    {
      var fields = new List<Tuple<string, Value>>();

      int length = FieldsCount;
      for (int i = 0; i < length; i++)
      {
        RecordFieldDef rf = _fields[i];
        // Each field adds its name and a placeholder value of its type, in field order. For
        // example, fields Id (Number) and Name (Text) give a two-entry record; no fields give an
        // empty record.
        fields.Add(new(rf.Name, Value.DummyValue(rf.Type)));
      }

      return (new RecordValue(fields));
    }
    #endregion

    #region change fields
    public void MoveField(int oldIndex, int newIndex)
    {
      if (oldIndex < 0 || oldIndex >= Fields.Count)
        throw new ArgumentException(nameof(oldIndex));
      if (newIndex < 0 || newIndex >= Fields.Count)
        throw new ArgumentException(nameof(newIndex));

      // Equal indices return before UndoGroup is called, so nothing is opened for a move that
      // changes nothing.
      if (oldIndex == newIndex)
        return;

      using (UndoGroup())
      {
        Fields.Move(oldIndex, newIndex);
      }
    }

    public void InsertField(int index, string name, ValType type)
    {
      // index may equal Count, which appends the new field at the end.
      if (index < 0 || index > Fields.Count)
        throw new ArgumentException(nameof(index));

      // An empty name is allowed. A non-empty name that is only whitespace is rejected, and so is
      // one that exactly matches an existing field name (the comparison is case-sensitive).
      if (name != string.Empty && string.IsNullOrWhiteSpace(name))
        throw new ArgumentException(nameof(name));

      if (name != string.Empty && Fields.Any(fd => string.Compare(fd.Name, name, false) == 0))
        throw new ArgumentException(nameof(name));

      // Only Number, Text, Date and TrueFalse fields can be inserted, and the new field has both
      // flags false.
      if (type != ValType.Number && type != ValType.Text && type != ValType.Date && type != ValType.TrueFalse)
        throw new ArgumentException(nameof(type));

      using (UndoGroup())
      {
        Fields.Insert(index, new RecordFieldDef(name, type, false, false));
      }
    }

    public void RemoveField(int index)
    {
      if (index < 0 || index >= Fields.Count)
        throw new ArgumentException(nameof(index));

      using (UndoGroup())
      {
        Fields.RemoveAt(index);
      }
    }
    #endregion
  }
}
