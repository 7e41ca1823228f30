using System;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Content
{
	/// <summary>
	/// Provides functionality to manage an HD4 package in a component repository. Unlike <see cref="ITemplateContext"/>,
	/// this object manages packages that are already components of the underlying repository, which means that all
	/// changes are recorded in the repository. The calling application should call one or more of the (Async) <see cref="SaveChanges"/>
	/// methods to save changes to the underlying repository, otherwise all changes will be lost when the context object
	/// is disposed.
	/// </summary>
	/// <remarks>
	/// This class is not thread-safe.
	/// </remarks>
	public interface ITemplateRepositoryContext : ITemplateContext, IDisposable
	{
		/// <summary>
		/// Gets the access mode of the package(s) managed by this object.
		/// </summary>
		AccessMode AccessMode { get; }

		/// <summary>
		/// Gets or sets an <see cref="IComponentRepositoryContext"/> object that provides access to the components referenced by this template,
		/// such as templates in the answer source tree.
		/// </summary>
		IComponentRepositoryContext ComponentRepositoryContext { get; set; }

		/// <summary>
		/// Returns a snapshot of the current state of this template. The snapshot is a copy of the current state, so changes to
		/// the snapshot will not result in changes to this object.
		/// </summary>
		ITemplateContext Snapshot();

		/// <summary>
		/// Reloads just the properties of this template from the database.
		/// </summary>
		/// <remarks>
		/// This method should be called any time that changes are made to the underlying component via the repository
		/// context that's mapped to this content context.
		/// </remarks>
		void RefreshProperties();

		/// <summary>
		/// Gets a <see cref="bool"/> value indicating whether there are any pending changes that need to be saved to the database.
		/// </summary>
		bool IsModified { get; }

		/// <summary>
		/// Saves only the properties of this template to the underlying component repository (database).
		/// </summary>
		/// <remarks>
		/// Use this method if changes are made to only the properties of this template. Use the <see cref="SaveChanges"/> method if you need to save the components as well.
		/// </remarks>
		void SavePropertyChanges();

		/// <summary>
		/// Saves only the properties of this template to the underlying component repository (database).
		/// </summary>
		/// <remarks>
		/// Use this method if changes are made to only the properties of this template. Use the <see cref="SaveChangesAsync(CancellationToken)"/> method if you need to save the components as well.
		/// </remarks>
		Task SavePropertyChangesAsync(CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Saves all pending changes to this template (properties and components) to the underlying component repository (database).
		/// </summary>
		void SaveChanges();

		/// <summary>
		/// Saves all pending changes to this template (properties and components) to the underlying component repository (database).
		/// </summary>
		Task SaveChangesAsync(CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Saves all pending changes to the database and prevents further use of this context. This should be the last call prior
		/// to calling <see cref="System.IDisposable.Dispose"/>, as it releases any database connections associated with this
		/// context.
		/// </summary>
		void Close();

		/// <summary>
		/// An event that fires just after "undoing" a properties-only change.
		/// </summary>
		event EventHandler<TemplatePropertiesUndoneEventArgs> TemplatePropertiesUndone;

		/// <summary>
		/// An event that fires just after "undoing" one or more insert/delete operations.
		/// </summary>
		event EventHandler<ComponentUndoneEventArgs> ComponentsUndone;

		/// <summary>
		/// Fires after changes are saved to the database that impact the collection of components (i.e., inserts or deletes).
		/// </summary>
		event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged;

		/// <summary>
		/// Raised after pending changes are saved to the underlying <see cref="IComponentRepositoryContext"/>.
		/// </summary>
		event EventHandler Changed;

		/// <summary>
		/// Gets a <see cref="bool"/> value indicating whether this object has been disposed already.
		/// </summary>
		bool IsDisposed { get; }
	}
}
