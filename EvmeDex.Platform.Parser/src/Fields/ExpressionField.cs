/*
 * Adds a statement string, empty by default, to a textual Expression field; Duplicate copies it
 * after the textual settings such as format and width, and changing it clears the cached text.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class ExpressionField : TextualField {

        // Private Members
        private string _statement = "";

        // Methods
        public ExpressionField(string fieldID) : base(fieldID, FieldType.Expression) { }

        protected override void Duplicate(Field src) {
            base.Duplicate(src);
            ExpressionField f = (ExpressionField)src;
            Statement = f.Statement;
        }

        // Properties
        public string Statement {
            get => _statement;
            set {
                if (_statement != value) {
                    _statement = value;
                    MakeDirty();
                }
            }
        }
    }
}
