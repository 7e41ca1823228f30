namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// Describes things in the Script Editor's reference list;
	/// in essence, the kind of thing is an item.
	/// </summary>
	public enum ScriptItemCategory
	{
		/// <summary>
		/// Only the first value is fixed, so the rest are numbered 1 to 11 in declaration order,
		/// and reordering them changes their numeric values.
		/// </summary>
		ComputationVariables = 0,
		DialogInstructions,
		Instructions,
		ComputationResultExpressions,
		DialogValidationExpressions,
		AnswerExpressions,
		StringExpressions,
		DateExpressions,
		LogicalExpressions,
		MathExpressions,
		FinanceExpressions,
		Operators
	}
}
