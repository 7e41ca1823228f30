/*
 * Holds a query's paging and sorting choices and applies them to an IQueryable.
 * QueryConstraints<T> records a page and up to two sort keys through chained calls, each of which
 * returns the same instance. The lambda overloads reduce to property names through
 * GetPropertyName. ToQueryResult counts the items, then applies the primary sort and then the
 * secondary one by building Queryable.OrderBy/ThenBy calls as expression trees. It then pages and
 * materializes the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EvmeDex.Platform
{
    /// <summary>
    /// Paging and sorting of a query. PageNumber counts from 1; a PageSize of 0 means no paging.
    /// </summary>
    public class QueryConstraints<T> : IQueryConstraints<T> where T : class
    {
        public int PageNumber { get; private set; } = 1;
        public int PageSize { get; private set; }
        public SortOrder PrimarySortOrder { get; private set; }
        public string PrimarySortProperty { get; private set; }
        public SortOrder SecondarySortOrder { get; private set; }
        public string SecondarySortProperty { get; private set; }

        /// <summary>
        /// Neither argument is checked here; ToQueryResult only pages when PageSize is above zero,
        /// so a negative size also turns paging off.
        /// </summary>
        public IQueryConstraints<T> Page(int pageNumber, int pageSize)
        {
            PageNumber = pageNumber;
            PageSize = pageSize;
            return this;
        }

        /// <summary>
        /// Each call replaces the earlier primary key and order, so there is at most one primary
        /// and one secondary sort.
        /// </summary>
        public IQueryConstraints<T> SortBy(string propertyName) => SetPrimary(propertyName, SortOrder.Ascending);
        public IQueryConstraints<T> SortByDescending(string propertyName) => SetPrimary(propertyName, SortOrder.Descending);
        public IQueryConstraints<T> SortBy(Expression<Func<T, object>> property) => SetPrimary(GetPropertyName(property), SortOrder.Ascending);
        public IQueryConstraints<T> SortByDescending(Expression<Func<T, object>> property) => SetPrimary(GetPropertyName(property), SortOrder.Descending);

        public IQueryConstraints<T> ThenSortBy(string propertyName) => SetSecondary(propertyName, SortOrder.Ascending);
        public IQueryConstraints<T> ThenSortByDescending(string propertyName) => SetSecondary(propertyName, SortOrder.Descending);
        public IQueryConstraints<T> ThenSortBy(Expression<Func<T, object>> property) => SetSecondary(GetPropertyName(property), SortOrder.Ascending);
        public IQueryConstraints<T> ThenSortByDescending(Expression<Func<T, object>> property) => SetSecondary(GetPropertyName(property), SortOrder.Descending);

        private IQueryConstraints<T> SetPrimary(string propertyName, SortOrder order)
        {
            PrimarySortProperty = propertyName;
            PrimarySortOrder = order;
            return this;
        }

        private IQueryConstraints<T> SetSecondary(string propertyName, SortOrder order)
        {
            SecondarySortProperty = propertyName;
            SecondarySortOrder = order;
            return this;
        }

        private static string GetPropertyName(Expression<Func<T, object>> property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            // A value-type property is boxed to object, which wraps the member access in a Convert
            // UnaryExpression; unwrapping it lets x => x.Id work like x => x.Name. For x => x.A.B
            // the result is "B", the last member's name.
            Expression body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            if (body is MemberExpression member)
                return member.Member.Name;
            throw new ArgumentException("The expression must name a property, as in x => x.Name.", nameof(property));
        }
    }

    public static class QueryConstraintsExtensions
    {
        /// <summary>
        /// Callers see only IQueryResult&lt;T&gt;, so TotalCount and Items can be set only here.
        /// </summary>
        private sealed class QueryResult<T> : IQueryResult<T> where T : class
        {
            public int? TotalCount { get; set; }
            public IEnumerable<T> Items { get; set; }
        }

        /// <summary>
        /// Sorts and pages the items as the constraints say (none: all items, unsorted). TotalCount
        /// is the number of items before paging.
        /// </summary>
        public static IQueryResult<T> ToQueryResult<T>(this IQueryable<T> items, IQueryConstraints<T> constraints) where T : class
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            // Counted before sorting and paging so TotalCount is the full size; this is a query of
            // its own against the provider.
            int total = items.Count();
            if (constraints != null)
            {
                if (!string.IsNullOrEmpty(constraints.PrimarySortProperty))
                {
                    items = OrderBy(items, constraints.PrimarySortProperty, constraints.PrimarySortOrder, false);
                    // Kept inside the primary branch because ThenBy needs an already ordered
                    // query; a secondary key without a primary one is ignored.
                    if (!string.IsNullOrEmpty(constraints.SecondarySortProperty))
                        items = OrderBy(items, constraints.SecondarySortProperty, constraints.SecondarySortOrder, true);
                }
                if (constraints.PageSize > 0)
                    items = items.Skip((constraints.PageNumber - 1) * constraints.PageSize).Take(constraints.PageSize);
            }
            // ToList runs the query now, so Items holds the materialized page.
            return new QueryResult<T> { TotalCount = total, Items = items.ToList() };
        }

        private static IQueryable<T> OrderBy<T>(IQueryable<T> items, string propertyName, SortOrder order, bool then)
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            var property = Expression.Property(parameter, FindProperty(typeof(T), propertyName));
            var keySelector = Expression.Lambda(property, parameter);
            // then = true with Descending gives "ThenByDescending"; false with Ascending gives
            // "OrderBy".
            string method = (then ? "ThenBy" : "OrderBy") + (order == SortOrder.Descending ? "Descending" : string.Empty);
            // The generic arguments are the element type and the key's type, and Quote hands the
            // key selector to the provider as an expression tree, not a delegate.
            var call = Expression.Call(typeof(Queryable), method, new[] { typeof(T), property.Type }, items.Expression, Expression.Quote(keySelector));
            return items.Provider.CreateQuery<T>(call);
        }

        /// <summary>Finds the property on the type or, for an interface, on the interfaces it extends.</summary>
        private static System.Reflection.PropertyInfo FindProperty(Type type, string propertyName)
        {
            // Type.GetProperty on an interface does not see members of the interfaces it extends,
            // hence the fallback. The first match wins, and names match case-sensitively.
            var property = type.GetProperty(propertyName)
                ?? type.GetInterfaces().Select(i => i.GetProperty(propertyName)).FirstOrDefault(p => p != null);
            if (property == null)
                throw new ArgumentException($"{type.Name} has no property {propertyName}.", nameof(propertyName));
            return property;
        }
    }
}
