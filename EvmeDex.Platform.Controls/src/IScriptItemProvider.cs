/*
 * Supplies script items as an observable collection whose changes consumers can watch.
 */
using EvmeDex.Platform.Content;
using System.Collections.ObjectModel;

namespace EvmeDex.Platform.Controls
{
	public interface IScriptItemProvider
	{
		ObservableCollection<IScriptItem> ScriptItemCollection { get; }
	}
}
