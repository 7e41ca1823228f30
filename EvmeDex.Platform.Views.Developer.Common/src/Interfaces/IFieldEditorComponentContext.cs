/*
 * Adds component lookup by name, optionally narrowed by CompType, and a collection-change event to
 * IFieldComponentCollection.
 */
using System;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IFieldEditorComponentContext : IFieldComponentCollection
	{
		Component FindComponent(string name);
		Component FindComponent(string name, CompType componentType);
		event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged;
	}
}
