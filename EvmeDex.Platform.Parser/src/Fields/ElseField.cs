/*
 * Declares an Else field, which adds no settings to Field.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class ElseField : Field {

        public ElseField(string fieldId) : base(fieldId, FieldType.Else) { }
    }
}
