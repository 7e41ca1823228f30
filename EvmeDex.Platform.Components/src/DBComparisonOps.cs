/*
 * Lists database query comparison operators. NO_OP is 0 and each later member counts up by one
 * from it, so EQUAL is 1.
 */
namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Database query compare operations.
	/// </summary>
    public enum DBComparisonOps
    {
        NO_OP = 0,
        EQUAL,
        NOT_EQUAL,
        LESS_THAN,
        LESS_THAN_OR_EQUAL,
        GREATER_THAN,
        GREATER_THAN_OR_EQUAL,
        IS_EMPTY,
        IS_NOT_EMPTY,
        LIKE,
        NOT_LIKE
    }
}
