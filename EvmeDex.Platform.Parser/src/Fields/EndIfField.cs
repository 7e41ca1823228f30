/*
 * Declares an EndIf field, which adds no settings to Field.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class EndIfField : Field {

        public EndIfField(string fieldId) : base(fieldId, FieldType.EndIf) { }
    }
}
