namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// Pairs a ComparisonOperator with a flag marking it as a multiple-select operator.
	/// </summary>
	public struct MultChoiceOperator
	{
		public ComparisonOperator Operator;
		public bool IsMultSelectOp;
	}
}
