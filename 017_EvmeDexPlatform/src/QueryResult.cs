using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EvmeDex.Platform
{
	/// <summary>
	/// The result of a query: the items of the requested page, in the requested order, and the count before paging.
	/// </summary>
	public class QueryResult<T> : IQueryResult<T> where T : class
	{
		public QueryResult(IEnumerable<T> items, int? totalCount)
		{
			Items = items;
			TotalCount = totalCount;
		}

		public int? TotalCount { get; }
		public IEnumerable<T> Items { get; }
	}

	public static class QueryResultExtensions
	{
		/// <summary>
		/// Applies the constraints' sort properties and page to the query; no constraints gives every item.
		/// </summary>
		public static IQueryResult<T> ToQueryResult<T>(this IQueryable<T> query, IQueryConstraints<T> constraints) where T : class
		{
			List<T> all = query.ToList();
			if (constraints == null)
				return new QueryResult<T>(all, all.Count);
			IEnumerable<T> items = all;
			if (!string.IsNullOrEmpty(constraints.PrimarySortProperty)) {
				IOrderedEnumerable<T> ordered = Order(items, constraints.PrimarySortProperty, constraints.PrimarySortOrder);
				if (!string.IsNullOrEmpty(constraints.SecondarySortProperty))
					ordered = constraints.SecondarySortOrder == SortOrder.Descending
						? ordered.ThenByDescending(Key<T>(constraints.SecondarySortProperty))
						: ordered.ThenBy(Key<T>(constraints.SecondarySortProperty));
				items = ordered;
			}
			if (constraints.PageSize > 0)
				items = items.Skip(Math.Max(constraints.PageNumber - 1, 0) * constraints.PageSize).Take(constraints.PageSize);
			return new QueryResult<T>(items.ToList(), all.Count);
		}

		private static IOrderedEnumerable<T> Order<T>(IEnumerable<T> items, string property, SortOrder order)
		{
			return order == SortOrder.Descending ? items.OrderByDescending(Key<T>(property)) : items.OrderBy(Key<T>(property));
		}

		private static Func<T, object> Key<T>(string property)
		{
			var prop = typeof(T).GetProperty(property);
			if (prop == null)
				throw new ArgumentException($"'{typeof(T).Name}' has no property '{property}'.", nameof(property));
			return item => prop.GetValue(item);
		}
	}
}
