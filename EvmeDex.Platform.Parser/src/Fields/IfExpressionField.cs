namespace EvmeDex.Platform.Parser.Fields
{
    /// <summary>
    /// This field represents the IF hdscript keyword.
    /// </summary>
    public class IfExpressionField : BranchExpressionField
    {
        #region Construction

        /// <summary>
        /// Constructs an IfExpressionField object.
        /// </summary>
        /// <param name="fieldId">The field id.</param>
        public IfExpressionField(string fieldId)
            : base(fieldId, FieldType.IfExpression)
        {
        }

        #endregion Construction
    }
}
