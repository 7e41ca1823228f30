using System;
using System.Collections;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// Implementation of IComparer that can be used to determine or modify the sort order of a list or
	/// collection of objects.
	/// </summary>
	public sealed class ComponentDescriptorExComparer : ICheckableListItemComparer
	{
		#region SortOrder, SortOption, Default Values

		public const SortOrder DefaultSortOrder = SortOrder.Ascending;
		public const SortOption DefaultSortOption = SortOption.Name;

		public SortOrder SortOrder { get; set; }
		public SortOption SortOption { get; set; } = DefaultSortOption;

		#endregion

		/// <summary>
		/// Descending order only negates the inner result, so ties stay ties.
		/// </summary>
		public int Compare(object x, object y)
		{
			var result = InnerCompare(x, y);

			// Lastly, if the user wants this reversed, do it.
			return SortOrder == SortOrder.Ascending ? result : 0 - result;
		}

		/// <summary>
		/// Both items must be IComponentDescriptorEx or the cast throws.
		/// </summary>
		private int InnerCompare(object x, object y)
		{
			var cx = (IComponentDescriptorEx)x;
			var cy = (IComponentDescriptorEx)y;

			int result;
			// The secondary key breaks ties so the order is stable between name and type sorts.
			switch (SortOption)
			{
				case SortOption.Type:
					result = cx.Type.CompareTo(cy.Type);
					return result == 0 ? cx.Name.CompareTo(cy.Name) : result;

				case SortOption.Name:
					result = cx.Name.CompareTo(cy.Name);
					return result == 0 ? cx.Type.CompareTo(cy.Type) : result;

				// Any SortOption without a case throws instead of leaving the list unsorted.
				default:
					throw new Exception("There is no component list sort order '" + SortOption.ToString() + "'");
			}
		}
	}
}
