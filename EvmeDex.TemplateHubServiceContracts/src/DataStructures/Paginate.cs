/*
 * Paging request and result shapes: Paginate carries page number, size, ordering and group
 * filters, and PaginateResult adds totals and the page's data.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// KnownType lets a data-contract serializer accept these two closed PaginateResult types where
	/// a Paginate is declared.
	/// </summary>
	[KnownType(typeof(PaginateResult<TemplateGroupContract>))]
	[KnownType(typeof(PaginateResult<TemplateContract>))]
	public class Paginate : IPaginate
	{
		public Paginate()
		{
			ExcludeGroupIdList = new List<Guid>();
			GroupIdList = new List<Guid>();
		}

		public int PageNumber { get; set; }
		public int PageSize { get; set; }
		public string OrderBy { get; set; }
		public string OrderDirection { get; set; }
		public List<Guid> ExcludeGroupIdList { get; set; }
		public List<Guid> GroupIdList { get; set; }
	}

	public class PaginateResult<T> : Paginate, IPaginateResult<T>
	{
		public long TotalCount { get; set; }
		public long TotalPages { get; set; }
		public IEnumerable<T> Data { get; set; }
	}
}
