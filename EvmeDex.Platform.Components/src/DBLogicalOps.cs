namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Database query logic operations.
	/// </summary>
    public enum DBLogicalOps
    {
        /// <summary>
        /// NO_OP is the default value.
        /// </summary>
        NO_OP = 0,
        AND = 1,
        OR = 2
    }
}
