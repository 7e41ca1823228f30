/*
 * Declares an EndSpan field, which adds no settings to Field.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class EndSpanField : Field {

        public EndSpanField(string fieldId) : base(fieldId, FieldType.EndSpan) { }
    }
}
