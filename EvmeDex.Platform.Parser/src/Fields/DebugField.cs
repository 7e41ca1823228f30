/*
 * Declares a Debug field, which adds no settings to the base Field.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class DebugField : Field {

        public DebugField(string fieldID) : base(fieldID, FieldType.Debug) { }
    }
}
