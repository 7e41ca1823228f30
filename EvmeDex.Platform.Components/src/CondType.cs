namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Formerly in CondTestDef class.
	/// What to compare against: compare to a plain value, compare to another variable,
	/// or compare to null (to check whether a variable has been answered).
	/// </summary>
    public enum CondType
    {
        /// <summary>
        /// UNDEFINED_COND is 0 and the rest count on from 1.
        /// </summary>
        UNDEFINED_COND = 0,
        VALUE_COND,
        VARIABLE_COND,
        NULL_COND,
    }
}
