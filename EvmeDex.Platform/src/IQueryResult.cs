/*
 * Items returned by a query, with a total count that may be null.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform
{
    public interface IQueryResult<out T> where T : class
    {
        int? TotalCount { get; }
        IEnumerable<T> Items { get; }
    }
}
