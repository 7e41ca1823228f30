namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Paging and filtering request. No range check is made on page number or size, and the order
	/// strings are passed on as given. Either group list may be empty.
	/// </summary>
	public interface IPaginate
	{
		/// <summary>
		/// Gets or sets the page number.
		/// </summary>
		/// <value>
		/// The page number.
		/// </value>
		int PageNumber { get; set; }

		/// <summary>
		/// Gets or sets the size of the page.
		/// </summary>
		/// <value>
		/// The size of the page.
		/// </value>
		int PageSize { get; set; }

		/// <summary>
		/// Gets or sets the order by.
		/// </summary>
		/// <value>
		/// The order by.
		/// </value>
		string OrderBy { get; set; }

		/// <summary>
		/// Gets or sets the order direction.
		/// </summary>
		/// <value>
		/// The order direction.
		/// </value>
		string OrderDirection { get; set; }

		/// <summary>
		/// Gets or sets the exclude group identifier list.
		/// </summary>
		/// <value>
		/// The exclude group identifier list.
		/// </value>
		List<Guid> ExcludeGroupIdList { get; set; }

		/// <summary>
		/// Gets or sets the group identifier list.
		/// </summary>
		/// <value>
		/// The group identifier list.
		/// </value>
		List<Guid> GroupIdList { get; set; }
	}
}
