namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System.Collections.Generic;

	/// <summary>
	/// Paged reply that repeats the request's paging fields. TotalPages is stored, not worked out
	/// here from TotalCount and PageSize.
	/// </summary>
	public interface IPaginateResult<T> : IPaginate
	{
		/// <summary>
		/// Gets or sets the total count.
		/// </summary>
		/// <value>
		/// The total count.
		/// </value>
		long TotalCount { get; set; }

		/// <summary>
		/// Gets or sets the total pages.
		/// </summary>
		/// <value>
		/// The total pages.
		/// </value>
		long TotalPages { get; set; }

		/// <summary>
		/// Gets or sets the list of data.
		/// </summary>
		/// <value>
		/// The list of data.
		/// </value>
		IEnumerable<T> Data { get; set; }
	}
}
