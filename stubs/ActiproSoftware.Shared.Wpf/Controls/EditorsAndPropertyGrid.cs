// Stand-in for the Actipro Editors (ActiproSoftware.Windows.Controls.Editors: MaskedTextBox) and the
// PropertyGrid data accessors (ActiproSoftware.Windows.Controls.PropertyGrid, .PropertyGrid.Primitives).
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Editors
{
	/// <summary>A text box; the mask is held but not enforced.</summary>
	public class MaskedTextBox : TextBox
	{
		public string Mask { get; set; }
	}
}

namespace ActiproSoftware.Windows.Controls.PropertyGrid
{
	/// <summary>How strongly a property grid item sorts ahead of the others.</summary>
	public enum PropertyGridSortImportance
	{
		Lowest = -2,
		Low = -1,
		Normal = 0,
		High = 1,
		Highest = 2,
	}
}

namespace ActiproSoftware.Windows.Controls.PropertyGrid.Primitives
{
	/// <summary>Gives a property grid item's display text and sort importance.</summary>
	public interface IDataAccessor
	{
		string DisplayName { get; }
		string Description { get; }
		ActiproSoftware.Windows.Controls.PropertyGrid.PropertyGridSortImportance SortImportance { get; }
	}

	public interface ICategoryDataAccessor : IDataAccessor { }

	public interface IPropertyDataAccessor : IDataAccessor
	{
		string ValueName { get; }
	}
}
