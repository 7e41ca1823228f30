/*
 * Pairs a repeated dialog's variables with the items shown for it; RefreshDialogItems recomputes
 * the shown items from a name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer
{
	public interface IRepeatDialogVariablesAndChildrenVM
	{
		#region properties
		ObservableCollection<IComponentDescriptor> DialogVariables { get; }
		IEnumerable<IComponentDescriptor> DisplayedDialogItems { get; }
		#endregion properties

		#region methods
		void RefreshDialogItems(string name);
		#endregion methods
	}
}
