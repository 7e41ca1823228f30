using System;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// Flags for filtering the items that appear in the Script Editor reference list.
	/// </summary>
	[Flags]
	public enum ScriptEditorListRestriction
	{
		None = 0,
		Expression = 1,
		Computation = 2,
		Dialog = 4,
		/// <summary>
		/// Any is -1, with every bit set, so ANDing it with an item's flags is nonzero unless those
		/// flags are None.
		/// </summary>
		Any = -1
	}
}
