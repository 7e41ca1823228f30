/*
 * Lists comparison operators; none is zero, so an unset ComparisonOperator reads as none.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public enum ComparisonOperator
	{
		none,
		Equal,
		NotEqual,
		StartsWith,
		Contains,
		NotContains,
		EndsWith,
		GreaterThan,
		GreaterThanOrEqual,
		LessThan,
		LessThanOrEqual,
		IsTrue,
		IsNotTrue
	}
}
