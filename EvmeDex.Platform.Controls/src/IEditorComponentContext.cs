using System;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// Where an editor's components come from: a template's or a component file's repository context.
	/// </summary>
	public interface IEditorComponentContext
	{
		string WorkspaceFolderPath { get; }

		IComponentRepositoryContext ComponentRepositoryContext { get; }

		event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged;
	}
}
