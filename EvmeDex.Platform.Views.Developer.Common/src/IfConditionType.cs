/*
 * First and Last alias Variable and Expression, so a loop from First to Last visits just those two
 * and skips None.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public enum IfConditionType
	{
		None,
		First,
		Variable = First,
		Expression,
		Last = Expression
	}
}
