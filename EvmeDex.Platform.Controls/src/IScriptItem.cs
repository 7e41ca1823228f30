using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Controls
{

	/// <summary>
	/// Represent an item in the ScriptItemsDataGrid that shows a list of script items.
	/// </summary>
	public interface IScriptItem
	{
		/// <summary>
		/// Name of the script item.
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Indicates the category that this script item falls into.
		/// This should be a string that will sort alphabetically by the desired categories.
		/// </summary>
		string PrimarySort { get; }
		/// <summary>
		/// The tooltip to display when the script item is shown.
		/// </summary>
		string ToolTip { get; }
		/// <summary>
		/// The test to paste when the user selects Copy &amp; Paste.
		/// </summary>
		string PasteText { get; }
		/// <summary>
		/// The result type of the script item.
		/// </summary>
		CompType? ResultType { get; }
		/// <summary>
		/// The actual result type of the script item.
		/// </summary>
		ValType? ValueResultType { get; }
		/// <summary>
		/// The category that the script item belongs to.
		/// </summary>
		ScriptItemCategory Category { get; }
		/// <summary>
		/// Flags enum indicating restrictions placed on the script item.
		/// </summary>
		ScriptEditorListRestriction RestrictionFlags { get; }
	}
}
