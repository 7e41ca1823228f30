using System;
using System.Collections.Generic;
using System.Linq;
using Linq = System.Linq.Enumerable;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components {
	/// <summary>
	/// Fixed Table component fields definition.
	/// </summary>
	public class RecordFieldsDef : UndoableCollection<RecordFieldDef> {
		#region Constructors/disposer
		public RecordFieldsDef() { }

		public RecordFieldsDef(bool readOnly) : base(readOnly) { }

		public RecordFieldsDef(IEnumerable<RecordFieldDef> fields) : base(fields) { }

		public RecordFieldsDef(List<RecordFieldDef> fields) : base(fields) { }

		public RecordFieldsDef(RecordFieldsDef other, bool readOnly = false) : base(other, readOnly) { }
		#endregion

		#region Copy methods
		/// <summary>
		/// Create a deep copy of this object.
		/// </summary>
		/// <param name="readOnly">Specifies whether to make it read-only</param>
		/// <returns>Deep-copied new object</returns>
		public RecordFieldsDef DeepCopy(bool readOnly = false) {
			return new RecordFieldsDef(this, readOnly);
		}

		public override IUndoable DeepCopyIUndoable(bool readOnly = false) {
			return DeepCopy(readOnly);
		}

		/// <summary>
		/// If read-only, returns this object. Otherwise, returns a persistent, read-only internal snapshot of this object. 
		/// </summary>
		/// <returns></returns>
		public new RecordFieldsDef Snapshot() {
			// A read-only instance is its own snapshot, since it cannot change.
			if(_isReadOnly)
				return this;

			// The snapshot is cached and reused until it is cleared, so repeated read-only copies
			// all share one object.
			if(_snapshot == null)
				_snapshot = DeepCopy(true);

			return (RecordFieldsDef)_snapshot;
		}
		#endregion

		/// <summary>
		/// This is a shared read-only instance that is handed to read-only owners that have no
		/// columns.
		/// </summary>
		public static readonly RecordFieldsDef Empty = new RecordFieldsDef(true);

		public RecordFieldDef GetField(int i) {
			return this[i];
		}

		#region Key methods
		public bool HasAnyKey {
			get { return this.Any(f => f.IsKey); }
		}

		public bool HasSingleKey {
			get { return(KeyCount == 1); }
		}

		public int KeyCount {
			get { return this.Count(f => f.IsKey); }
		}

		public int FirstKeyIndex {
			get {
				// This returns the first key column's index, or -1 when there are no keys.
				for(int j = 0, m = Count; j < m; ++j) {
					if(this[j].IsKey)
						return j;
				}

				return -1;
			}
		}

		public int LastKeyIndex {
			get {
				int n = Count;
				for(int j = n - 1; j >= 0; --j) {
					if(this[j].IsKey)
						return j;
				}

				return -1;
			}
		}

		public IEnumerable<int> KeyIndices {
			get {
				for(int j = 0, m = Count; j < m; ++j) {
					if(this[j].IsKey)
						yield return j;
				}
			}
		}
		#endregion

		public ValType KeysValType {
			get {
				// With one key the result is that column's own type, with several it is Multi, and
				// with none it is Retired_Record.
				switch(KeyCount) {
					case 0:
						return ValType.None;
					case 1:
						return this[FirstKeyIndex].Type;
					default:
						return ValType.Record;
				}
			}
		}

		public RecordValue KeysDummyRecordValue() {
			// Only key columns are included, in column order, each with a dummy value of its own
			// type.
			var nameTypes = new List<Tuple<string, Value>>();
			foreach(var fieldDef in this) {
				if(fieldDef.IsKey)
					nameTypes.Add(Tuple.Create(fieldDef.Name, Value.DummyValue(fieldDef.Type)));
			}

			return new RecordValue(nameTypes);
		}


		#region Event handlers
		/// <summary>
		/// Call this method whenever this object, or any API-accessible object that contains this object, is edited.
		/// </summary>
		/// <param name="obj">Null or a reference to the thing that changed</param>
		/// <param name="isPropChange">Specifies whether the change was to the property referred to in obj</param>
		public override void Invalidate(object obj, bool isPropChange) {
			// clear owners' key maps whenever anything has been done to this collection
			var v = Owner as Variable;
			// The owner may be a Variable or a FixedTable, and each one caches a name-to-index map
			// that has to be dropped after any edit.
			var ft = Owner as FixedTable;
			if(v != null)
				v.InvalidateLocalMap();

			if(ft != null)
				ft.InvalidateLocalMap();

			// The owners' maps are cleared before the base invalidation runs.
			base.Invalidate(obj, isPropChange);
		}
		#endregion
	}
}
