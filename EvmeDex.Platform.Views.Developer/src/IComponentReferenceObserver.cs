using System.Collections.ObjectModel;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Specification for an ObservableCollection of component references to a particular variable or dialog component.
	/// </summary>
	public interface IComponentReferenceObserver
	{
		/// <summary>
		/// Identifies the component being observed, together with ComponentName and, optionally,
		/// ColumnName.
		/// </summary>
		string ComponentFilePath { get; }

		string ComponentName { get; }

        string ColumnName { get; }

		/// <summary>
		/// Changes as references are found or removed, so views can bind to it directly.
		/// </summary>
		ObservableCollection<ComponentReference> ComponentReferences { get; }
	}
}
