/*
 * Closes the generic EnumValues base over the ColumnWidth enum, adding nothing.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public class ColumnWidthValues : EnumValues<Components.ColumnWidth>
	{
	}
}
