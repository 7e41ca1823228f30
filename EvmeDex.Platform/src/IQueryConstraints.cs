/*
 * Describes paging and a two-level sort for queries over T. Each Page, SortBy and ThenSortBy call
 * returns an IQueryConstraints<T>, so the calls can be chained. The primary sort is set by SortBy
 * or SortByDescending and the secondary sort by the ThenSortBy variants. Each of these takes
 * either a property name or an expression that selects the property.
 */
using System;
using System.Linq.Expressions;

namespace EvmeDex.Platform
{
    public interface IQueryConstraints<T> where T : class
    {
        int PageNumber { get; }
        int PageSize { get; }
        SortOrder PrimarySortOrder { get; }
        string PrimarySortProperty { get; }
        SortOrder SecondarySortOrder { get; }
        string SecondarySortProperty { get; }

        IQueryConstraints<T> Page(int pageNumber, int pageSize);

        IQueryConstraints<T> SortBy(string propertyName);
        IQueryConstraints<T> SortByDescending(string propertyName);

        IQueryConstraints<T> SortBy(Expression<Func<T, object>> property);
        IQueryConstraints<T> SortByDescending(Expression<Func<T, object>> property);

        IQueryConstraints<T> ThenSortBy(string propertyName);
        IQueryConstraints<T> ThenSortByDescending(string propertyName);

        IQueryConstraints<T> ThenSortBy(Expression<Func<T, object>> property);
        IQueryConstraints<T> ThenSortByDescending(Expression<Func<T, object>> property);
    }
}
