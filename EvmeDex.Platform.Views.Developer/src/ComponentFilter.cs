namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// An entry of the components view's type filter: its display text (which the view model keeps as
	/// the selected mask), its tool tip and its indent level in the list (0, 1 or 2).
	/// </summary>
	public class ComponentFilter
	{
		public ComponentFilter(string mask, string toolTip, int indentLevel)
		{
			Mask = mask;
			ToolTip = toolTip;
			IndentLevel = indentLevel;
		}

		public string Mask { get; }

		public string ToolTip { get; }

		public int IndentLevel { get; }

		public override string ToString() => Mask;
	}
}
