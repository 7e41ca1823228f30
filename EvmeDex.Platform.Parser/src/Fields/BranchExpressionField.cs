/*
 * Holds the expression text of a branch field whose field type the caller passes in, so subclasses
 * such as ElseIfExpressionField reuse it with their own type; Duplicate copies the expression, and
 * changing it clears the cached text.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class BranchExpressionField : Field {

        // Private Members
        private string _expression = "";

        // Methods
        public BranchExpressionField(string fieldId, FieldType fieldType) : base(fieldId, fieldType) { }

        protected override void Duplicate(Field src) {
            base.Duplicate(src);
            BranchExpressionField f = (BranchExpressionField)src;
            Expression = f.Expression;
        }

        // Properties
        public string Expression {
            get => _expression;
            set {
                if (_expression != value) {
                    _expression = value;
                    MakeDirty();
                }
            }
        }
    }
}
