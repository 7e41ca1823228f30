/*
 * Is a non-generic IComparer that also carries a settable SortOrder and SortOption.
 */
using System.Collections;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface ICheckableListItemComparer : IComparer
	{
		SortOrder SortOrder { get; set; }
		SortOption SortOption { get; set; }
	}
}
