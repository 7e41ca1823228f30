using System;

namespace EvmeDex.Platform.Utility
{
	/// <summary>
	/// What the undo handler's state was and what a StoreUndo call did (UndoHandler.GetUndoStatus combines the flags).
	/// </summary>
	[Flags]
	public enum UndoStatus
	{
		None = 0,
		HandlerExists = 1,
		Enabled = 2,
		InCallback = 4,
		IsUndoing = 8,
		ItemAdded = 16
	}
}
