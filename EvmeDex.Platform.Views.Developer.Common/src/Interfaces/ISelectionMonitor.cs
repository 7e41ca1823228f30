using System;
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// Tracks the editor selection: its start and end, whether it is empty or inside a field, the
	/// selected Field and the current navigation type, with change events for the two flags.
	/// EnterUpdatingFieldProperties and ExitUpdatingFieldProperties are named as a pair bracketing
	/// field property updates.
	/// </summary>
	public interface ISelectionMonitor
	{
		int SelectionStart { get; }
		int SelectionEnd { get; }
		void OnNavigation();
		void UpdateSelectionProperties();
		bool IsSelectionInField { get; set; }
		event EventHandler IsSelectionInFieldChanged;
		Field SelectedField { get; }
		void ReplaceField(Field oldField, Field newField);
		bool IsSelectionEmpty { get; set; }
		event EventHandler IsSelectionEmptyChanged;
		void EnterUpdatingFieldProperties();
		void ExitUpdatingFieldProperties();
		NavigationType CurrentNavigationType { get; }
	}
}
