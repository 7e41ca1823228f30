/*
 * Owns an observable collection of options of type T, creates new ones, is told of removals by
 * index and may be read-only.
 */
using System.Collections.ObjectModel;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IOptionCollectionOwner<T>
	{
		bool IsReadOnly { get; }
		void RemoveOptionCallBack(int index);
		ObservableCollection<T> OptionCollection { get; set; }
		T CreateNewOption();
	}
}
