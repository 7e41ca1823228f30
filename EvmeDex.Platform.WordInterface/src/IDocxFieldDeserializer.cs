using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// Reads a field from the content control that holds it and writes one back; the template model does both for
	/// the field repository.
	/// </summary>
	public interface IDocxFieldDeserializer : IFieldIDGenerator {
		Field DeserializeFieldFromControl(IWordContentControl control);
		void SerializeFieldToControl(Field field, IWordContentControl control);
	}
}
