using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Content {
	/// <summary>
	/// Provides access to the context of a template.
	/// </summary>
	public class TemplateRepositoryContext : ITemplateRepositoryContext {
		private readonly IContentRepository _contentRepository;
		private readonly string _templateFilePath;
		private readonly AccessMode _accessMode;
		private readonly TemplateProperties _templateProperties;
		private readonly string _configFilePath;
		private DateTime? _configTimeStamp;
		private IComponentRepositoryContext _componentRepositoryContext;
		private TemplateContext _snapshot;
		private bool _disposed;

		public TemplateRepositoryContext(IContentRepository contentRepository, string templateFilePath, AccessMode accessMode, TemplateProperties templateProperties, IComponentRepository repository, IEnumerable<IComponentRepository> sharedRepositories) : 
				this(contentRepository, templateFilePath, accessMode, templateProperties, new ComponentRepositoryContext(contentRepository, repository, accessMode, sharedRepositories)) {
		}

		/// <summary>
		/// Throws ArgumentNullException for an empty path as well as a null one. When
		/// templateProperties is null, they are built from the component collection instead.
		/// </summary>
		public TemplateRepositoryContext(IContentRepository contentRepository, string templateFilePath, AccessMode accessMode, TemplateProperties templateProperties, IComponentRepositoryContext componentRepositoryContext) {
			if (String.IsNullOrEmpty(templateFilePath)) {
				throw new ArgumentNullException(nameof(templateFilePath));
			}

			_contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
			_templateFilePath = templateFilePath;
			_accessMode = accessMode;
			_templateProperties = templateProperties;
			_configFilePath = Util.GetTemplateConfigFilePath(_templateFilePath);
			// The config file time stamp is captured here. RefreshProperties compares against it
			// to decide whether to reload.
			_configTimeStamp = Util.GetFileTimeStamp(_configFilePath);
			_componentRepositoryContext = componentRepositoryContext ?? throw new ArgumentNullException(nameof(componentRepositoryContext));
			
			// If there were no template properties, synthesize them from the (probably) HD11-format Template.cmp file.
			if (_templateProperties == null) {
				TemplateProperties tmpProperties = TemplateProperties.FromHD11(componentRepositoryContext.Repository.ComponentCollection, null);
				// PointedToCmp gets the bare file name, so "X\Template.cmp"
				// gives "Template".
				tmpProperties.PointedToCmp = Path.GetFileNameWithoutExtension(_componentRepositoryContext.FilePath);

				// When accessing a template in read-only mode, any attempt to save changes ("save as",
				// "extract to dir", etc.) will make a deep copy anyway, so we make a deep copy in advance to
				// preserve the HD11 version information in the read-only template properties.
				if (accessMode == AccessMode.ReadOnly) {
					tmpProperties = tmpProperties.Snapshot();
				}

				_templateProperties = tmpProperties;
			}
			
			// Subscriptions are made only for a read-write repository and non-read-only
			// properties. RemoveEventHandlers checks the same conditions, so the two methods must
			// stay in step or handlers will leak or be removed twice.
			AddEventHandlers(_componentRepositoryContext);
		}

		private void AddEventHandlers(IComponentRepositoryContext componentRepositoryContext) {
			IComponentRepository repository = componentRepositoryContext.Repository;
			if (repository != null && repository.AccessMode == AccessMode.ReadWrite) {
				repository.UndoItemAdded += Repository_UndoItemAdded;
				repository.ComponentsUndone += Repository_Undone;
				repository.ComponentCollectionChanged += Repository_ComponentCollectionChanged;
				repository.Changed += Repository_Changed;
			}

			if (_templateProperties != null && !_templateProperties.IsReadOnly) {
				_templateProperties.UndoItemAdded += TemplateProperties_UndoItemAdded;
				_templateProperties.TemplatePropertiesUndone += TemplateProperties_TemplatePropertiesUndone;
				_templateProperties.Changed += TemplateProperties_Changed;
			}
		}

		private void RemoveEventHandlers(IComponentRepositoryContext componentRepositoryContext) {
			IComponentRepository repository = componentRepositoryContext.Repository;
			if (repository != null && repository.AccessMode == AccessMode.ReadWrite) {
				repository.UndoItemAdded -= Repository_UndoItemAdded;
				repository.ComponentsUndone -= Repository_Undone;
				repository.ComponentCollectionChanged -= Repository_ComponentCollectionChanged;
				repository.Changed -= Repository_Changed;
			}

			if (_templateProperties != null && !_templateProperties.IsReadOnly) {
				_templateProperties.UndoItemAdded -= TemplateProperties_UndoItemAdded;
				_templateProperties.TemplatePropertiesUndone -= TemplateProperties_TemplatePropertiesUndone;
				_templateProperties.Changed -= TemplateProperties_Changed;
			}
		}
		
		/// <summary>
		/// Both barriers are held together for the length of one notification and released when the
		/// aggregate is disposed.
		/// </summary>
		private IDisposable UndoChangeBarrier() {
			return new Aggregate(
				_componentRepositoryContext.Repository.ComponentCollection.UndoChangeBarrier(),
				_templateProperties.UndoChangeBarrier());
		}

		/// <summary>
		/// A subscriber's exception goes to UndoHandler instead of propagating back into the
		/// repository or properties event that triggered this call.
		/// </summary>
		private void OnComponentCollectionChanged(ComponentCollectionChangedEventArgs e) {
			if (ComponentCollectionChanged != null) {
				using (UndoChangeBarrier()) {
					try {
						ComponentCollectionChanged(this, e);
					} catch (Exception ex) {
						UndoHandler.HandleNotificationException(GetType().Name, "ComponentCollectionChanged", ex);
					}
				}
			}
		}
		
		private void OnComponentCollectionReset() {
			OnComponentCollectionChanged(new ComponentCollectionChangedEventArgs(ComponentCollectionChangedAction.Reset, null));
		}

		private void OnChanged() {
			if (Changed != null) {
				using (UndoChangeBarrier()) {
					try {
						Changed(this, EventArgs.Empty);
					} catch (Exception ex) {
						UndoHandler.HandleNotificationException(GetType().Name, "Changed", ex);
					}
				}
			}
		}
		
		private void InvalidateSnapshot() {
			_snapshot = null;
		}

		/// <summary>
		/// A new undo item only drops the cached snapshot; Changed is raised by the separate
		/// Changed handlers.
		/// </summary>
		private void TemplateProperties_UndoItemAdded(object sender, EventArgs e) {
			InvalidateSnapshot();
		}

		/// <summary>
		/// The undo notice is forwarded with this context as the sender.
		/// </summary>
		private void TemplateProperties_TemplatePropertiesUndone(object sender, TemplatePropertiesUndoneEventArgs e) {
			TemplatePropertiesUndone?.Invoke(this, e);
		}

		private void TemplateProperties_Changed(object sender, EventArgs e) {
			InvalidateSnapshot();
			OnChanged();
		}

		private void Repository_UndoItemAdded(object sender, EventArgs e) {
			InvalidateSnapshot();
		}

		private void Repository_Undone(object sender, ComponentUndoneEventArgs e) {
			ComponentsUndone?.Invoke(this, e);
		}

		private void Repository_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e) {
			InvalidateSnapshot();
			OnComponentCollectionChanged(e);
		}

		private void Repository_Changed(object sender, EventArgs e) {
			InvalidateSnapshot();
			OnChanged();
		}
		
		
		#region Interface ITemplateRepositoryContext

		/// <summary>
		/// Gets the mode used to access the template.
		/// </summary>
		public AccessMode AccessMode {
			get {
				ThrowIfDisposed();
				return _accessMode;
			}
		}

		/// <summary>
		/// Gets and sets the context of the component repository associated with this template repository context.
		/// This can only be done to replace a Basic Component Repository with one containing "fat" Assembly
		/// Components created by using the EvmeDex.Platform.Assembly namespace.
		/// </summary>
		public IComponentRepositoryContext ComponentRepositoryContext {
			get {
				ThrowIfDisposed();
				return _componentRepositoryContext;
			}
			set {
				ThrowIfDisposed();
				if (value == null) {
					throw new ArgumentNullException(nameof(ComponentRepositoryContext));
				}
				// Assigning the same instance raises nothing. Otherwise the order is: drop the
				// snapshot, unhook the old context, hook the new one, then raise
				// ComponentCollectionChanged (Reset) before Changed, as the event docs promise.
				if (_componentRepositoryContext != value) {
					InvalidateSnapshot();
					RemoveEventHandlers(_componentRepositoryContext);
					_componentRepositoryContext = value;
					AddEventHandlers(_componentRepositoryContext);
					
					OnComponentCollectionReset();
					OnChanged();
				}
			}
		}

		IComponentContext ITemplateContext.ComponentContext {
			get {
				ThrowIfDisposed();
				return _componentRepositoryContext;
			}
		}
		
		/// <summary>
		/// Event raised when template properties undo item is redone or undone.
		/// </summary>
		public event EventHandler<TemplatePropertiesUndoneEventArgs> TemplatePropertiesUndone;
				
		/// <summary>
		/// Event raised when component collection undo items are redone or undone.
		/// </summary>
		public event EventHandler<ComponentUndoneEventArgs> ComponentsUndone;

		/// <summary>
		/// Event raised when a change is made to the undo list or anything else outside of the undo list that would
		/// cause a call to IsModified to return a different value than before the change.
		/// </summary>
		/// <remarks>
		/// This event will also be raised after changes are undone or redone, and after calls to
		/// SavePropertyChanges/SaveChanges/RefreshProperties.
		/// </remarks>
		public event EventHandler Changed;

		/// <summary>
		/// Event raised when a component collection has been reset, dramatically changed, or changed with complete undo,
		/// such that all information about the components should be refreshed. This Changed event will also
		/// be raised immediately after this event.
		/// </summary>
		public event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged;
		
		/// <summary>
		/// Returns an immutable snapshot of the TemplateContext.
		/// </summary>
		/// <returns>
		/// Snapshot of the TemplateRepository.
		/// </returns>
		public ITemplateContext Snapshot() {
			ThrowIfDisposed();
			// The snapshot is cached until a change handler or a context swap clears it, so
			// repeated calls return the same instance.
			if (_snapshot == null) {
				Stopwatch sw = new Stopwatch();
				sw.Start();

				// No need to use undo change barrier because snapshot does not allow undo changes.
				TemplateProperties tmpProperties = _templateProperties?.Snapshot();
				if (tmpProperties != null) {
					IComponentContext componentSnapshot = _componentRepositoryContext.Snapshot();
					_snapshot = new TemplateContext(_templateFilePath, new TemplatePropertiesDescriptor(_configFilePath, tmpProperties, _configTimeStamp), componentSnapshot);
				} else {
					ComponentCollection tmpCollection = _componentRepositoryContext.Repository.Snapshot();
					_snapshot = new TemplateContext(_templateFilePath,
						tmpProperties != null ? new TemplatePropertiesDescriptor(_configFilePath, tmpProperties, _configTimeStamp) : null,
						null,
						tmpCollection != null ? new ComponentCollectionDescriptor(_componentRepositoryContext.Repository.FilePath, tmpCollection, _componentRepositoryContext.Repository.ComponentCollectionMode, _componentRepositoryContext.Repository.TimeStamp) : null,
						_componentRepositoryContext.SharedRepositories.Select(r => new ComponentCollectionDescriptor(r.FilePath, r.Snapshot(), r.ComponentCollectionMode, r.TimeStamp)));
				}

				sw.Stop();
				// Elapsed time is in milliseconds. For example, 12,345,000 ticks at 10,000,000 per
				// second gives 1234.5, written as "1,234.50" with the current culture's
				// separators.
				Logger.Log.CreateContextSnapshot(_templateFilePath, string.Format("{0:0,0.00}", ((sw.ElapsedTicks / (double)Stopwatch.Frequency) * 1000)));
			}
			return _snapshot;
		}
		
		/// <summary>
		/// Gets whether the template repository context will have changes to save.
		/// </summary>
		public bool IsModified {
			get {
				ThrowIfDisposed();
				// A null properties object counts as unmodified, so only the component context
				// decides.
				return (_templateProperties != null && _templateProperties.IsModified) || _componentRepositoryContext.IsModified;
			}
		}

		/// <summary>
		/// Saves property changes.
		/// </summary>
		public void SavePropertyChanges() {
			ThrowIfDisposed();
			if (_templateProperties != null) {
				_contentRepository.SaveTemplateProperties(_templateFilePath, _templateProperties);
				_templateProperties.IsModified = false;
				// The stored time stamp is updated after writing, so RefreshProperties does not
				// reload the file this context just saved.
				ConfigTimeStamp = Util.GetFileTimeStamp(_configFilePath);
			}
		}

		/// <summary>
		/// Saves property changes asynchronously.
		/// </summary>
		/// <param name="cancellationToken">
		/// Cancels the save operation.
		/// </param>
		public async Task SavePropertyChangesAsync(CancellationToken cancellationToken = default) {
			ThrowIfDisposed();
			if (_templateProperties != null) {
				await _contentRepository.SaveTemplatePropertiesAsync(_templateFilePath, _templateProperties);
				_templateProperties.IsModified = false;
				ConfigTimeStamp = Util.GetFileTimeStamp(_configFilePath);
			}
		}
		
		/// <summary>
		/// Saves all changes.
		/// </summary>
		public void SaveChanges() {
			// Properties are saved before components. If the properties save throws, components
			// are not saved.
			SavePropertyChanges();
			_componentRepositoryContext.SaveChanges();
		}
		
		/// <summary>
		/// Saves all changes asynchronously.
		/// <param name="cancellationToken">
		/// Cancels the save operation.
		/// </param>
		/// </summary>
		public async Task SaveChangesAsync(CancellationToken cancellationToken = default) {
			await SavePropertyChangesAsync(cancellationToken);
			await _componentRepositoryContext.SaveChangesAsync(cancellationToken);
		}

		/// <summary>
		/// Refreshes properties from Config.xml file on disk.
		/// </summary>
		public void RefreshProperties() {
			// Read-only properties are never refreshed. An unchanged time stamp skips the reload.
			ThrowIfDisposed();
			if (_templateProperties != null && !_templateProperties.IsReadOnly) {
				string path = _configFilePath;
				DateTime? newTimeStamp = Util.GetFileTimeStamp(path);
				if (newTimeStamp != null) {
					if (newTimeStamp != _configTimeStamp) {
						_templateProperties.Assign(TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(path));
						// Loaded values match the file, so the modified flag is cleared after
						// Assign.
						_templateProperties.IsModified = false;
						ConfigTimeStamp = newTimeStamp;
					}
				} else {
					// A missing config file marks the properties modified rather than resetting
					// them.
					_templateProperties.IsModified = true;
				}
			}
		}

		/// <summary>
		/// Closes the context.
		/// </summary>
		public void Close() {
			Dispose();
		}

		/// <summary>
		/// Gets whether the template repository context is read-only.
		/// </summary>
		public bool IsReadOnly {
			get {
				ThrowIfDisposed();
				// The context is read-only only when both the properties and the component context
				// are.
				return _templateProperties.IsReadOnly && _componentRepositoryContext.IsReadOnly;
			}
		}
		
		#endregion

		#region Interface ITemplateContext

		/// <summary>
		/// Gets the file path corresponding to the context.
		/// </summary>
		public string FilePath => _templateFilePath;

		/// <summary>
		/// Gets the config file path corresponding to the context.
		/// </summary>
		public string ConfigFilePath {
			get {
				ThrowIfDisposed();
				return _configFilePath;
			}
		}

		/// <summary>
		/// Gets the config file time stamp.
		/// </summary>
		public DateTime? ConfigTimeStamp {
			get {
				ThrowIfDisposed();
				return _configTimeStamp;
			}
			// Updates only the stored value; no event is raised.
			private set {
				ThrowIfDisposed();
				if (_configTimeStamp != value) {
					_configTimeStamp = value;
				}
			}
		}

		/// <summary>
		/// Gets the TemplateProperties.
		/// </summary>
		public TemplateProperties TemplateProperties {
			get {
				ThrowIfDisposed();
				return _templateProperties;
			}
		}
		
		#endregion

		#region Interface IDisposable

		/// <summary>
		/// Returns true if this object has been disposed.
		/// </summary>
		public bool IsDisposed => _disposed;

		/// <summary>
		/// Log a message.
		/// </summary>
		/// <param name="msg">Message to be logged.</param>
		[Conditional("DEBUG")]
		private void Log(string msg) {
		}

		/// <summary>
		/// Releases unused resources.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Handlers are removed before the component context is released, so its events no longer
		/// reach this object. A context the content repository still counts references for is
		/// handed back to it; otherwise it is disposed here. Later calls do nothing, and with
		/// disposing false the object is only marked disposed.
		/// </summary>
		protected void Dispose(bool disposing) {
			if (!_disposed) {
				if (disposing) {
					RemoveEventHandlers(_componentRepositoryContext);
					if (_contentRepository.GetComponentRepositoryContextReferenceCount(_componentRepositoryContext) > 0) {
						_contentRepository.ReleaseComponentRepositoryContext(_componentRepositoryContext);
					} else {
						_componentRepositoryContext.Dispose();
					}
				}

				_disposed = true;
			}
		}

		/// <summary>
		/// Throw ObjectDisposedException if the object has been disposed.
		/// </summary>
		private void ThrowIfDisposed() {
			if (_disposed) {
				// The message includes the template path to show which context was used after
				// disposal.
				throw new ObjectDisposedException($"Attempt to use a Disposed() '{GetType().FullName}' for the item path '{_templateFilePath}'.");
			}
		}
		#endregion
	}
}
