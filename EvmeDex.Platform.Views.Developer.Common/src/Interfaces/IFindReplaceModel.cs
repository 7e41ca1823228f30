using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// Lets a find-and-replace feature drive the editor. It locates each replacement spot, swaps
	/// the selection for a Field, groups edits for undo and brackets programmatic selection
	/// changes, with the Begin and End members named as pairs.
	/// </summary>
	public interface IFindReplaceModel
	{
		void EnterReplaceModeImplementation();

		void GoToReplaceModeStart();

		bool FindNextReplacementLocation();
		
		void ReplaceSelectionWithField(Field field, bool atStart);
		
		void BeginUndoGroup(string undoGroupName);
		
		void EndUndoGroup();

		void BeginProgSelChange();

		void EndProgSelChange();

		string NewFieldId();

		void UpdateFieldText(Field field);

		Field SelectedField { get; }

		bool ScreenUpdating { get; set; }

		string GetReplacedFieldCountString();

		void Reset();
	}
}
