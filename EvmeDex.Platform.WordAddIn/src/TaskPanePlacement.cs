using System;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using EvmeDex.Platform.Utility;


namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// Converts the dock position and size of a custom task pane to and from a "position,width,height" string.
	/// </summary>
	public static class TaskPanePlacement
	{
		/// <summary>
		/// Ignores null, empty or malformed input, leaving the pane as it is. Example:
		/// "msoCTPDockPositionRight,350,600" docks right at width 350; the height part must parse
		/// but is never applied.
		/// </summary>
		public static void SetPlacement( CustomTaskPane pane, string placement )
		{
			if ( string.IsNullOrEmpty( placement ) )
				return;

			string[] parts = placement.Split( ',' );
			if ( parts.Length != 3 )
				return;

			if ( Enum.TryParse( parts[0], out MsoCTPDockPosition dockPosition )
				&& int.TryParse( parts[1], out int width )
				&& int.TryParse( parts[2], out _ ) )
			{
				// Only panes docked left or right have a width that can be restored.
				if ( dockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft
					|| dockPosition == MsoCTPDockPosition.msoCTPDockPositionRight )
				{
					pane.DockPosition = dockPosition;
					pane.Width = width;
				}
			}
		} // SetPlacement

		/// <summary>
		/// Produces the string SetPlacement reads back, using the enum name for the dock position,
		/// e.g. "msoCTPDockPositionLeft,350,600".
		/// </summary>
		public static string GetPlacement( CustomTaskPane pane )
		{
			return $"{pane.DockPosition},{pane.Width},{pane.Height}";
		} // GetPlacement
	} // class TaskPanePlacement

	public static class TaskPanePlacementExtensions
	{
		private const int DefaultTaskPaneWidth = 350;

		/// <summary>
		/// Restores the placement of the pane from the registry, falling back to the given dock position
		/// and the default width.
		/// </summary>
		public static void RestorePlacement( this CustomTaskPane pane, string key, MsoCTPDockPosition dockPosition )
		{
			// The fallback is used only when nothing is stored under the key; a stored value that
			// does not parse leaves the pane unchanged rather than falling back.
			string placement = Util.GetHDRegString( "Window", key, $"{dockPosition},{DefaultTaskPaneWidth},{pane.Height}" );
			TaskPanePlacement.SetPlacement( pane, placement );
		} // RestorePlacement

		/// <summary>
		/// Saves the placement of the pane to the registry.
		/// </summary>
		public static void SavePlacement( this CustomTaskPane pane, string key )
		{
			string placement = TaskPanePlacement.GetPlacement( pane );
			Util.WriteHDRegString( "Window", key, placement );
		} // SavePlacement
	} // class TaskPanePlacementExtensions
} // namespace EvmeDex.Platform.WordAddIn
