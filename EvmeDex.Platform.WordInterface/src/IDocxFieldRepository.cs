/*
 * Declares how a field repository pairs each Field with an IWordContentControl. It looks pairs up
 * by field ID or by int index and hands out each field's FieldContext.
 */
using System.Collections.Generic;

using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// The template's fields in document order, each with the content control that holds it.
	/// </summary>
	public interface IDocxFieldRepository {
		/// <summary>
		/// The property is write-only, so the serializer is supplied from outside and cannot be
		/// read back through this interface.
		/// </summary>
		IDocxFieldDeserializer FieldSerializer { set; }
		int Add(Field field, IWordContentControl control);
		int Remove(Field field);
		int ReplaceField(Field oldField, Field newField);
		int GetFieldIndex(Field field);
		IEnumerable<Field> AllFields { get; }
		int FieldCount { get; }
		bool TryGetField(string fieldId, out Field field);
		Field GetField(int index);
		bool TryGetContentControl(string fieldId, out IWordContentControl control);
		IWordContentControl GetContentControl(int index);
		IWordContentControl GetContentControl(string fieldID);
		void Populate();
		void GetFieldContext(Field field, out FieldContext context);
	}
}
