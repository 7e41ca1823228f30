using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Given a collection of strings, returns fixed table formatted clipboard data that can be placed
	/// on the clipboard for copy/paste operations. Also handles setting a collection of string values
	/// from fixed table formatted clipboard data.
	/// </summary>
	public interface IFixedTableClipboardManager
	{
		#region methods
		/// <summary>
		/// Pastes clipboard text into a fixed table.
		/// </summary>
		void Paste(FixedTable fixedTable, int atRow, int atCol);

		/// <summary>
		/// Determine if clipboard text is valid for a fixed table.
		/// </summary>
		bool CanPaste(FixedTable fixedTable, int atRow, int atCol);

		/// <summary>
		/// Copies the fixed table data in clipboard text format.
		/// </summary>
		void Copy(FixedTable fixedTable);

		/// <summary>
		/// Determine if fixed table is valid for placing on clipboard.
		/// </summary>
		bool CanCopy(FixedTable fixedTable);
		#endregion methods
	}
}
