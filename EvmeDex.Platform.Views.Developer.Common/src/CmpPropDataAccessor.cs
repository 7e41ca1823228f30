/*
 * Carries a fixed display name, description and sort importance for one entry of an Actipro
 * property grid. All three are set by the constructor and not changed afterwards.
 */
using ActiproSoftware.Windows.Controls.PropertyGrid;
using ActiproSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class CmpPropDataAccessor : IDataAccessor
	{
		public CmpPropDataAccessor(string displayName, string description, PropertyGridSortImportance sortImportance)
		{
			DisplayName = displayName;
			Description = description;
			SortImportance = sortImportance;
		}

		public string DisplayName { get; private set; }

		public PropertyGridSortImportance SortImportance { get; }

		public string Description { get; }
	}
}
