/*
 * Declares an ElseIfExpression field holding only the inherited branch expression.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class ElseIfExpressionField : BranchExpressionField {

        public ElseIfExpressionField(string fieldID) : base(fieldID, FieldType.ElseIfExpression) { }
    }
}
