/*
 * Extends an option source with an editable list of typed record fields. Fields can be replaced,
 * cleared, added, inserted, moved or removed by index, and each index also reports a value type
 * and whether the field is optional.
 */
using System.Collections.Generic;

using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Components
{
	public interface IRecordComponent : IOptionSourceComponent
	{
		RecordFieldsDef Fields { get; set; }
		ValType KeysValType { get; }
		RecordValue KeysDummyRecordValue();
		ValType GetLocalType(int index);
		bool GetLocalIsOptional(int index);
		void SetFields(RecordFieldsDef fields);
		void SetFields(IEnumerable<RecordFieldDef> fields);
		void ClearFields();
		void AddField(RecordFieldDef field);
		void AddField(string name, ValType varType);
		void MoveField(int oldIndex, int newIndex);
		void InsertField(int index, string name, ValType type);
		void RemoveField(int index);
	}
}
