/*
 * Wraps one component file's ComponentCollection as an IComponentRepository. Loading reads the
 * file, or builds a default collection when the file is missing or empty, and most members then
 * delegate to the collection held in _collection. The collection's own change events are re-raised
 * with the repository as sender. Attach moves the handlers for those events whenever Refresh swaps
 * in a freshly read collection. Saving writes the collection back through ComponentXmlSerializer
 * only when the repository was opened ReadWrite, then clears the modified flag and records the
 * file's new write time in TimeStamp. Queries and dialog lookups turn matching components into
 * FileSystemComponentDescriptor objects that carry only names and types and point back to this
 * repository.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using Component = EvmeDex.Platform.Components.Component;
using ComponentCollection = EvmeDex.Platform.Components.ComponentCollection;

namespace EvmeDex.Platform.FileSystemContent
{
	/// <summary>
	/// An <see cref="IComponentRepository"/> over one component (.cmp) file: the file's <see cref="ComponentCollection"/>,
	/// read with <see cref="ComponentXmlSerializer"/> and written back on <see cref="SaveChanges"/>.
	/// </summary>
	internal sealed class FileSystemComponentRepository : IComponentRepository
	{
		/// <summary>
		/// The collection that every delegating member reads. Only Attach replaces it, and the
		/// constructor and Refresh call Attach, so a reference obtained earlier (for example
		/// through ComponentCollection) is no longer the one in use after Refresh.
		/// </summary>
		private ComponentCollection _collection;
		/// <summary>
		/// Guards Dispose so its body runs once.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Private: instances come from Load, which reads the collection first. Attach runs before
		/// the time stamp is taken so the forwarding handlers are in place. TimeStamp is the file's
		/// UTC last write time, or null when the file does not exist.
		/// </summary>
		private FileSystemComponentRepository(string filePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode, ComponentCollection collection)
		{
			FilePath = filePath;
			AccessMode = accessMode;
			ComponentCollectionMode = componentCollectionMode;
			Attach(collection);
			TimeStamp = File.Exists(filePath) ? File.GetLastWriteTimeUtc(filePath) : null;
		}

		internal static FileSystemComponentRepository Load(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
		{
			return new FileSystemComponentRepository(componentFilePath, accessMode, componentCollectionMode, ReadCollection(componentFilePath));
		}

		internal static Task<FileSystemComponentRepository> LoadAsync(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
		{
			// Runs the whole synchronous load, including the file read and XML parse, on a
			// thread-pool thread; exceptions from Load surface when the task is awaited.
			return Task.Run(() => Load(componentFilePath, accessMode, componentCollectionMode));
		}

		private static ComponentCollection ReadCollection(string componentFilePath)
		{
			// An empty or missing file gives a new collection with the built-in components, as ComponentContext does.
			if (!File.Exists(componentFilePath) || new FileInfo(componentFilePath).Length == 0) {
				var comps = new ComponentCollection();
				comps.SetBuiltInComponents(FileType.ComponentFile);
				comps.SetInitialTemplatePrefs(FileType.ComponentFile);
				return comps;
			}
			// Errors from the deserializer are not caught here, so they reach the caller of Load,
			// LoadAsync or Refresh.
			return ComponentXmlSerializer.DeserializeComponentCollection(componentFilePath);
		}

		/// <summary>
		/// Moves the five forwarding handlers from the previous collection, if any, to the new one.
		/// A collection replaced by Refresh then no longer raises events through this repository,
		/// and no handler is subscribed twice.
		/// </summary>
		private void Attach(ComponentCollection collection)
		{
			if (_collection != null) {
				_collection.IsModifiedChanged -= Collection_IsModifiedChanged;
				_collection.ComponentCollectionChanged -= Collection_ComponentCollectionChanged;
				_collection.Changed -= Collection_Changed;
				_collection.ComponentsUndone -= Collection_ComponentsUndone;
				_collection.PropertyChanged -= Collection_PropertyChanged;
			}
			_collection = collection;
			_collection.IsModifiedChanged += Collection_IsModifiedChanged;
			_collection.ComponentCollectionChanged += Collection_ComponentCollectionChanged;
			_collection.Changed += Collection_Changed;
			_collection.ComponentsUndone += Collection_ComponentsUndone;
			_collection.PropertyChanged += Collection_PropertyChanged;
		}

		/// <summary>
		/// Each forwarder re-raises the collection's event with the repository, not the collection,
		/// as sender, and passes the original event args through.
		/// </summary>
		private void Collection_IsModifiedChanged(object sender, EventArgs e) => IsModifiedChanged?.Invoke(this, e);
		private void Collection_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e) => ComponentCollectionChanged?.Invoke(this, e);
		private void Collection_Changed(object sender, EventArgs e) => Changed?.Invoke(this, e);
		private void Collection_ComponentsUndone(object sender, ComponentUndoneEventArgs e) => ComponentsUndone?.Invoke(this, e);
		private void Collection_PropertyChanged(object sender, PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);

		#region Informational Properties

		public string FilePath { get; }
		public AccessMode AccessMode { get; }
		public ComponentCollectionMode ComponentCollectionMode { get; }
		/// <summary>
		/// Set only by the constructor, SaveChanges, SaveChangesAsync and Refresh.
		/// </summary>
		public DateTime? TimeStamp { get; private set; }

		public bool IsLocked {
			get { return _collection.IsLocked; }
			set { _collection.IsLocked = value; }
		}

		public bool IsRegistered() => _collection.IsRegistered();
		public bool Contains(Component component) => _collection.ContainsComponent(component);

		#endregion

		#region IComponentCollection

		/// <summary>
		/// True when the repository was opened with any mode other than ReadWrite, even if the
		/// collection itself allows edits, or when the collection reports itself read-only.
		/// </summary>
		public bool IsReadOnly => AccessMode != AccessMode.ReadWrite || _collection.IsReadOnly;
		public SecurityOption SecurityFlags => _collection.SecurityFlags;
		public DateTime? ExpirationDate => _collection.ExpirationDate;
		public int WarningDays => _collection.WarningDays;
		public int ExtensionDays => _collection.ExtensionDays;
		public Preferences Preferences => _collection.Preferences;
		public Component FindComponent(string name) => _collection.FindComponent(name);
		public Component FindComponentOrThrow(string name) => _collection.FindComponentOrThrow(name);
		public Component FindComponent(string name, CompMask componentTypes) => _collection.FindComponent(name, componentTypes);
		public Component FindComponent(string name, CompType componentType) => _collection.FindComponent(name, componentType);
		public Component FindComponent(string name, DialogItemType dialogItemType) => _collection.FindComponent(name, dialogItemType);
		public Dialog FindLinkedDialog(Component component) => _collection.FindLinkedDialog(component);
		public DataBase FindLinkedDataBase(Component component) => _collection.FindLinkedDataBase(component);
		public IEnumerator<Component> GetEnumerator() => _collection.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		#endregion

		#region Preferences

		public string GetStringPreference(string preferenceName, string defaultValue = null) => _collection.GetPrefString(preferenceName, defaultValue);
		public void SetStringPreference(string preferenceName, string value) => _collection.SetPrefString(preferenceName, value);
		public bool GetBoolPreference(string preferenceName, bool defaultValue = false) => _collection.GetPrefBool(preferenceName, defaultValue);
		public void SetBoolPreference(string preferenceName, bool value) => _collection.SetPrefBool(preferenceName, value);
		public int GetIntPreference(string preferenceName, int defaultValue = 0) => _collection.GetPrefInt(preferenceName, defaultValue);
		public void SetIntPreference(string preferenceName, int value) => _collection.SetPrefInt(preferenceName, value);
		public bool ContainsPreference(string preferenceName) => _collection.ContainsPref(preferenceName);
		public bool RemovePreference(string preferenceName) => _collection.RemovePref(preferenceName);

		#endregion

		#region Repository IO

		public SaveAsVersion SaveAsVersion {
			get { return _collection.SaveAsVersion; }
			set { _collection.SaveAsVersion = value; }
		}

		public bool IsModified {
			get { return _collection.IsModified; }
			set { _collection.IsModified = value; }
		}

		public void SaveChanges()
		{
			// A read-only repository has no changes to save (Automator saves its template's settings through a
			// read-only template context, which saves its component context after them).
			if (AccessMode != AccessMode.ReadWrite && !IsModified)
				return;
			// Reached by a ReadWrite repository, or by a read-only one whose collection is
			// modified, which then throws here instead of writing. Example: opened ReadOnly with
			// IsModified true gives InvalidOperationException; with IsModified false the method
			// has already returned above.
			ThrowIfNotWritable();
			// Writes using the format version held in the collection's own SaveAsVersion.
			ComponentXmlSerializer.SerializeComponentCollection(FilePath, _collection, _collection.SaveAsVersion);
			// Cleared only after the write returns, so a write that throws leaves the collection
			// marked modified.
			_collection.IsModified = false;
			// Read after writing so TimeStamp matches the file just saved.
			TimeStamp = File.GetLastWriteTimeUtc(FilePath);
		}

		public async Task SaveChangesAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			// Same gate and order of steps as SaveChanges; the cancellation token is passed only
			// to the asynchronous serializer.
			if (AccessMode != AccessMode.ReadWrite && !IsModified)
				return;
			ThrowIfNotWritable();
			// ConfigureAwait(false) means the flag reset and time stamp below, and anything they
			// trigger, may run on a thread-pool thread rather than in the caller's context.
			await ComponentXmlSerializer.SerializeComponentCollectionAsync(FilePath, _collection, _collection.SaveAsVersion, cancellationToken).ConfigureAwait(false);
			_collection.IsModified = false;
			TimeStamp = File.GetLastWriteTimeUtc(FilePath);
		}

		/// <summary>
		/// Discards the in-memory collection, including any unsaved edits, by reading the file
		/// again, or by building a default collection if the file is gone or empty.
		/// </summary>
		public void Refresh()
		{
			Attach(ReadCollection(FilePath));
			TimeStamp = File.Exists(FilePath) ? File.GetLastWriteTimeUtc(FilePath) : null;
			// Raised directly, with empty args, to tell listeners that the whole collection was
			// replaced.
			Changed?.Invoke(this, EventArgs.Empty);
		}

		public void Close()
		{
			// Close only calls Dispose.
			Dispose();
		}

		private void ThrowIfNotWritable()
		{
			// Any AccessMode other than ReadWrite throws, and the message names the file.
			if (AccessMode != AccessMode.ReadWrite)
				throw new InvalidOperationException($"The component repository '{FilePath}' was opened read-only.");
		}

		#endregion

		#region Component Management

		public string GetDefaultName(CompType compType) => _collection.GetDefaultName(compType);
		public void Add(Component component) => _collection.AddComponent(component);
		public void AddComponentRange(IEnumerable<Component> components) => _collection.AddComponentRange(components);
		public void Remove(Component component) => _collection.RemoveComponent(component);
		public void Remove(string componentName) => _collection.RemoveComponent(componentName);
		public Component Create(string componentName, DialogItemType compType) => _collection.CreateComponent(componentName, compType);
		public Component Create(string componentName, CompType compType) => _collection.CreateComponent(componentName, compType);
		public bool Contains(string componentName) => _collection.ContainsComponent(componentName);
		/// <summary>
		/// Exposes the live collection, so edits made through it bypass this wrapper but still
		/// raise the forwarded events; after Refresh it is a different object.
		/// </summary>
		public ComponentCollection ComponentCollection => _collection;
		public ComponentCollection Snapshot() => _collection.Snapshot();

		/// <summary>
		/// Built anew on every get from the file path, not from the in-memory collection.
		/// </summary>
		public IEnumerable<VariableDictionaryEntry> VariableDictionary => new VariableDictionaryParser().LoadDictionary(FilePath);

		#endregion

		#region Undo

		public IDisposable ChangedGroup() => _collection.ChangedGroup();

		public bool UndoEnabled {
			get { return _collection.UndoEnabled; }
			set { _collection.UndoEnabled = value; }
		}

		public UndoStatus GetUndoStatus() => _collection.GetUndoStatus();
		public IDisposable UndoGroup(string msg = null) => _collection.UndoGroup(msg);
		public bool CanUndo => _collection.CanUndo;
		public void Undo(int count = 1) => _collection.Undo(count);
		public void UndoAll() => _collection.UndoAll();
		public bool CanRedo => _collection.CanRedo;
		public void Redo(int count = 1) => _collection.Redo(count);
		public void RedoAll() => _collection.RedoAll();
		public void ClearUndo() => _collection.ClearUndo();

		/// <summary>
		/// Attach does not forward these three undo events: each subscriber is added to whichever
		/// collection is current at the moment it subscribes.
		/// </summary>
		public event EventHandler CanUndoChanged {
			add { _collection.CanUndoChanged += value; }
			remove { _collection.CanUndoChanged -= value; }
		}

		public event EventHandler CanRedoChanged {
			add { _collection.CanRedoChanged += value; }
			remove { _collection.CanRedoChanged -= value; }
		}

		public event EventHandler UndoItemAdded {
			add { _collection.UndoItemAdded += value; }
			remove { _collection.UndoItemAdded -= value; }
		}

		/// <summary>
		/// Unlike the three undo events above, this one is raised through
		/// Collection_ComponentsUndone with the repository as sender.
		/// </summary>
		public event EventHandler<ComponentUndoneEventArgs> ComponentsUndone;

		#endregion

		#region Events

		public event EventHandler IsModifiedChanged;
		public event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged;
		public event EventHandler Changed;
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Descriptors and queries

		public IComponentDescriptor GetDescriptor(Component component)
		{
			// A descriptor holds only the name, component type and value type plus this
			// repository. A null component gives null, which also covers a missing linked dialog.
			return component == null ? null : new FileSystemComponentDescriptor(this, component.Name, component.CompType, component.ValType);
		}

		/// <summary>
		/// Shared by all six QueryComponents overloads; a null filter is skipped. Filters apply in
		/// this order: type mask (through the collection), case-insensitive name substring, then
		/// value mask.
		/// </summary>
		private IQueryResult<IComponentDescriptor> Query(string matchString, CompMask? componentTypes, ValueMask? valueTypes, IQueryConstraints<IComponentDescriptor> constraints)
		{
			IEnumerable<Component> comps = componentTypes.HasValue ? _collection.GetComponents(componentTypes.Value) : _collection;
			// Substring match that ignores case: "name" matches "ClientName" and "NAMES". A null
			// or empty match string keeps every component.
			if (!string.IsNullOrEmpty(matchString))
				comps = comps.Where(c => c.Name.IndexOf(matchString, StringComparison.OrdinalIgnoreCase) >= 0);
			// Each value type is a bit position in the mask. Example: a component whose ValType
			// has numeric value 3 passes only if bit 8 (1 << 3) is set in valueTypes.
			if (valueTypes.HasValue)
				comps = comps.Where(c => ((uint)valueTypes.Value & (1u << (int)c.ValType)) != 0);
			// Results are copied into a list before the constraints run, so ToQueryResult works on
			// a fixed set rather than re-running the filters.
			return comps.Select(GetDescriptor).ToList().AsQueryable().ToQueryResult(constraints);
		}

		public IQueryResult<IComponentDescriptor> QueryComponents(string matchString, IQueryConstraints<IComponentDescriptor> constraints = null) => Query(matchString, null, null, constraints);
		public IQueryResult<IComponentDescriptor> QueryComponents(CompMask componentTypes, IQueryConstraints<IComponentDescriptor> constraints = null) => Query(null, componentTypes, null, constraints);
		public IQueryResult<IComponentDescriptor> QueryComponents(string matchString, CompMask componentTypes, IQueryConstraints<IComponentDescriptor> constraints = null) => Query(matchString, componentTypes, null, constraints);
		public IQueryResult<IComponentDescriptor> QueryComponents(ValueMask valueTypes, IQueryConstraints<IComponentDescriptor> constraints = null) => Query(null, null, valueTypes, constraints);
		public IQueryResult<IComponentDescriptor> QueryComponents(CompMask componentTypes, ValueMask valueTypes, IQueryConstraints<IComponentDescriptor> constraints = null) => Query(null, componentTypes, valueTypes, constraints);
		public IQueryResult<IComponentDescriptor> QueryComponents(string matchString, CompMask componentTypes, ValueMask valueTypes, IQueryConstraints<IComponentDescriptor> constraints = null) => Query(matchString, componentTypes, valueTypes, constraints);

		#endregion

		#region IDialogManagement

		public Task<IQueryResult<IComponentDescriptor>> GetRepeatedDialogsAsync(IQueryConstraints<IComponentDescriptor> constraints)
		{
			// Cast<Dialog> needs every variableListType component to be a Dialog, or enumeration
			// throws InvalidCastException. The work is done synchronously and wrapped with
			// Task.FromResult.
			var dialogs = _collection.GetComponents(CompType.variableListType).Cast<Dialog>().Where(d => d.IsRepeated);
			return Task.FromResult(dialogs.Select(d => GetDescriptor(d)).ToList().AsQueryable().ToQueryResult(constraints));
		}

		public Task<IQueryResult<IComponentDescriptor>> GetLinkableDialogsAsync(IQueryConstraints<IComponentDescriptor> constraints)
		{
			// Same as GetRepeatedDialogsAsync, but keeps the dialogs with LinkVariables set.
			var dialogs = _collection.GetComponents(CompType.variableListType).Cast<Dialog>().Where(d => d.LinkVariables);
			return Task.FromResult(dialogs.Select(d => GetDescriptor(d)).ToList().AsQueryable().ToQueryResult(constraints));
		}

		public IComponentDescriptor GetVariableLinkedDialog(string dialogItemName)
		{
			Component item = _collection.FindComponent(dialogItemName);
			// An unknown item name gives null. A known item with no linked dialog also gives null,
			// because GetDescriptor passes null through.
			return item == null ? null : GetDescriptor(_collection.FindLinkedDialog(item));
		}

		public Task<IComponentDescriptor> GetVariableLinkedDialogAsync(string dialogItemName)
		{
			return Task.FromResult(GetVariableLinkedDialog(dialogItemName));
		}

		public Task<bool> SetVariableLinkedDialogAsync(string dialogItemName, string dialogName)
		{
			// The variable is linked by becoming an item of the dialog; false when this repository does not hold the dialog.
			var dialog = _collection.FindComponent(dialogName, CompType.variableListType) as Dialog;
			if (dialog == null)
				return Task.FromResult(false);
			// Names are compared with ==, an ordinal case-sensitive match. If the item is already
			// present nothing is added, and the result is still true.
			if (!dialog.Items.Any(i => i.Name == dialogItemName))
				dialog.Items.Add(new DialogItemInfo(dialogItemName));
			return Task.FromResult(true);
		}

		#endregion

		/// <summary>
		/// Only marks the repository disposed; later calls find the flag set and do nothing.
		/// </summary>
		public void Dispose()
		{
			if (!_disposed) {
				_disposed = true;
			}
		}
	}
}
