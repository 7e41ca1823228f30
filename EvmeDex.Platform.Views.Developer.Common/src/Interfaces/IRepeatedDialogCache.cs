using System.Collections.Generic;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// Caches repeated dialog descriptors, raises RepeatedDialogsChanged when they change and
	/// answers whether a dialog name is non-repeated.
	/// </summary>
	public interface IRepeatedDialogCache
	{
		IEnumerable<IComponentDescriptor> RepeatedDialogs { get; }
		event System.EventHandler RepeatedDialogsChanged;
		void Initialize();
		bool isNonRepeatedDialog(string DlgName);
	}
}
