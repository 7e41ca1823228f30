/*
 * Describes the state a component-name picker exposes. This covers the typed name, whether that
 * component exists, the selected type, editability flags, an error text and the candidate
 * components, plus a command for editing the chosen one.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IComponentNameSelector
	{
		bool DoesComponentExist { get; }
		string ComponentName { get; set; }
		CompType SelectedComponentType { get; }
		bool IsSelectionMutable { get; }
		bool HasSuggestion { get; }
		bool IsComponentNameEditable { get; }
		ObservableCollection<IComponentDescriptor> Components { get; }
		ICommand EditComponentCommand { get; }
		bool IsComponentEditable { get; }
		string EditComponent_ToolTip { get; }
		string ComponentError { get; }
	}
}
