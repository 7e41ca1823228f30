/*
 * Sort direction for query constraints; Ascending is 0, the default value.
 */
namespace EvmeDex.Platform
{
    public enum SortOrder
    {
        Ascending = 0,
        Descending = 1
    }
}
