/*
 * Adapts an editor component context to the field-editor component interfaces. Each component
 * lookup goes to the context's repository, read fresh on every call, and collection-change
 * subscriptions pass straight through to the wrapped context.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;

namespace EvmeDex.Platform.Views.Developer
{
	public class FieldEditorComponentContext : IFieldEditorComponentContext, IFieldComponentCollection
	{
		#region Fields

		IEditorComponentContext _context;

		#endregion

		#region Construction

		public FieldEditorComponentContext(IEditorComponentContext context)
		{
			_context = context;
		}

		#endregion

		#region IFieldEditorComponentContext

		public Component FindComponent(string name)
		{
			return ComponentRepositoryContext.FindComponent(name);
		}

		public Component FindComponent(string name, CompType componentType)
		{
			return ComponentRepositoryContext.FindComponent(name, componentType);
		}

		public Component FindComponent(string name, CompMask componentTypes)
		{
			return ComponentRepositoryContext.FindComponent(name, componentTypes);
		}

		/// <summary>
		/// Handlers attach to the wrapped context itself, so they must be removed through this
		/// event or the wrapped one to stop receiving notifications.
		/// </summary>
		public event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged
		{
			add { _context.ComponentCollectionChanged += value; }
			remove { _context.ComponentCollectionChanged -= value; }
		}

		#endregion

		protected IComponentRepositoryContext ComponentRepositoryContext { get { return _context.ComponentRepositoryContext; } }
	}
}
