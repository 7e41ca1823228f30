/*
 * Declares the view-model contract for editing a multiple choice option list: commands add,
 * remove, reorder and copy entries of Options around SelectedIndex, and merge-text edits are
 * tracked by dirty flags until SaveMergeTextChangesAsync writes them out.
 */
using EvmeDex.Platform.Components;
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Data;

namespace EvmeDex.Platform.Views.Developer
{
	public interface IMultipleChoiceOptionsVM
	{
		#region properties
		DelegateCommand InsertOptionCommand { get; }
		DelegateCommand RemoveOptionCommand { get; }
		DelegateCommand MoveOptionDownCommand { get; }
		DelegateCommand MoveOptionUpCommand { get; }
		DelegateCommand<string> CopyOptionsCommand { get; }
		int SelectedIndex { get; set; }
		ObservableCollection<MultipleChoiceOption> Options { get; }
		OptionList OptionList { get; set; }
		bool IsCopyOptionsVisible { get; }
		bool IsReadOnly { get; set; }
		bool IsMergeTextDirty { get; }
		bool IsFallbackMergeTextDirty { get; }

		ListCollectionView AvailableMergeTextComponents { get; }
		IEnumerable<string> AvailableMultipleChoiceVariables { get; }
		
		bool HasMergeText { get; set; }
		string DefaultMergeListName { get; set; }
		string FallbackMergeListName { get; }


		#endregion properties
		event System.EventHandler OptionsChanged;

	
		Task SaveMergeTextChangesAsync();

		/// <summary>
		/// Offers a method route to the same change notification that OptionsChanged provides as an
		/// event.
		/// </summary>
		void RegisterOptionsChanged(System.EventHandler e);

		/// <summary>
		/// Reloads all editor state in one call: the variable, both merge list names, the option
		/// list and the read-only setting.
		/// </summary>
		void Reset(string variableName, string defaultMergeListName, string fallbackListName, OptionList options, bool isReadOnly);
	}
}
