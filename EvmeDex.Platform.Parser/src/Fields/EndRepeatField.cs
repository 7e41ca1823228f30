/*
 * Declares an EndRepeat field, which adds no settings to Field.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class EndRepeatField : Field {

        public EndRepeatField(string fieldId) : base(fieldId, FieldType.EndRepeat) { }
    }
}
