/*
 * Presents one primary component repository and an ordered list of shared repositories as a single
 * component context. Lookups, queries and enumeration search the primary first and then each
 * shared repository in order, and overlapping names are resolved in the primary's favour. Events
 * from a read-write primary clear the cached snapshot and linked-dialog map, then are re-raised
 * from this object inside an undo barrier. Refresh rebuilds the shared list from the primary's
 * preferences, and it and Dispose balance the reference counts held through the content
 * repository.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using Component = EvmeDex.Platform.Components.Component;
using ComponentCollection = EvmeDex.Platform.Components.ComponentCollection;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Content
{

  /// <summary>
  /// The context owns one reference to the primary and to each shared repository, taken through the
  /// content repository and given back on Refresh or Dispose.
  /// </summary>
  public class ComponentRepositoryContext
    : IComponentRepositoryContext
  {

    #region Private/Protected Fields
    private readonly IContentRepository _contentRepository;
    /// <summary>
    /// The primary repository: it is edited, saved, and supplies preferences, properties and
    /// forwarded events.
    /// </summary>
    private readonly IComponentRepository _repository;
    private readonly AccessMode _accessMode;
    /// <summary>
    /// Shared repositories in search order. Refresh replaces this list only when its contents
    /// change.
    /// </summary>
    private List<IComponentRepository> _sharedRepositories;
    /// <summary>
    /// Invariant: index 0 is always _repository, followed by _sharedRepositories in the same order;
    /// Refresh keeps this by trimming from index 1 only.
    /// </summary>
    private List<IComponentRepository> _allRepositories;
    private readonly Preferences _preferences;
    /// <summary>
    /// Cached result of Snapshot(); null means it must be rebuilt on next request.
    /// </summary>
    private IComponentContext _snapshot;
    /// <summary>
    /// Lazily built map from dialog-item name to the dialog that links it; null until
    /// FindLinkedDialog first needs it.
    /// </summary>
    private Dictionary<string, Dialog> _linkedDialogs;
    private bool _disposed;
    #endregion Private/Protected Fields

    #region Constructors
    /// <summary>
    /// The access mode is taken from the repository; a null repository still reaches the main
    /// constructor, which throws ArgumentNullException.
    /// </summary>
    public ComponentRepositoryContext(IContentRepository contentRepository, IComponentRepository repository)
      : this(contentRepository, repository, repository != null ? repository.AccessMode : AccessMode.ReadOnly, Enumerable.Empty<IComponentRepository>())
    { }

    public ComponentRepositoryContext(IContentRepository contentRepository, IComponentRepository repository, AccessMode accessMode)
      : this(contentRepository, repository, accessMode, Enumerable.Empty<IComponentRepository>())
    { }

    public ComponentRepositoryContext(IContentRepository contentRepository, IComponentRepository repository,
      AccessMode accessMode, IEnumerable<IComponentRepository> sharedRepositories)
    {
      // Checked before the other arguments, so a null sharedRepositories is reported even when the
      // other arguments are also null.
      if (sharedRepositories == null)
        throw new ArgumentNullException("sharedRepositories");

      _contentRepository = contentRepository ?? throw new ArgumentNullException("contentRepository");
      _repository = repository ?? throw new ArgumentNullException("repository");
      _accessMode = accessMode;
      // ToList takes a private copy, so later changes to the caller's sequence do not alter the
      // search order.
      _sharedRepositories = sharedRepositories.ToList();
      _allRepositories = new List<IComponentRepository>(1 + _sharedRepositories.Count())
      {
        _repository
      };
      _allRepositories.AddRange(_sharedRepositories);
      // Preferences come from the primary only; shared repositories contribute no preferences
      // here.
      _preferences = new ComponentRepositoryPreferences(_repository);
      // Handlers are attached only when the primary is read-write, so a read-only primary never
      // invalidates the caches or raises events through this context.
      AddEventHandlers(_repository);
    }
    #endregion Constructors

    public AccessMode AccessMode
    {
      get
      {
        ThrowIfDisposed();
        return _accessMode;
      }
    }

    public IComponentRepository Repository
    {
      get
      {
        ThrowIfDisposed();
        return _repository;
      }
    }

    /// <summary>
    /// Both caches are derived from repository content, so they are always dropped together.
    /// </summary>
    private void InvalidateSnapshot()
    {
      _snapshot = null;
      _linkedDialogs = null;
    }

    public IEnumerable<IComponentRepository> SharedRepositories
    {
      get
      {
        ThrowIfDisposed();
        return _sharedRepositories;
      }
    }

    public bool IsModified
    {
      get
      {
        ThrowIfDisposed();
        return _repository.IsModified;
      }
    }

    /// <summary>
    /// Returns the cached context while it stays valid; the primary's undo, change and collection
    /// events clear it through InvalidateSnapshot.
    /// </summary>
    public IComponentContext Snapshot()
    {
      ThrowIfDisposed();

      if (_snapshot != null)
        return _snapshot;

      // If the primary yields no snapshot, a null descriptor is passed in its place rather than
      // skipping it; shared descriptors follow in search order.
      var s = _repository.Snapshot();
      _snapshot = new ComponentContext(null,
        s == null ? null : new ComponentCollectionDescriptor(_repository.FilePath, s, _repository.ComponentCollectionMode, _repository.TimeStamp),
        SharedRepositories.Select(r => new ComponentCollectionDescriptor(r.FilePath, r.Snapshot(), r.ComponentCollectionMode, r.TimeStamp)));
      return _snapshot;
    }

    public void SaveChanges()
    {
      ThrowIfDisposed();
      _repository.SaveChanges();
    }

    public Task SaveChangesAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
      ThrowIfDisposed();
      return _repository.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Compares by reference and position, so [A, B] against [B, A] is unequal and causes a full
    /// reset in Refresh.
    /// </summary>
    private static bool EqualList(List<IComponentRepository> a, List<IComponentRepository> b)
    {
      if (a.Count != b.Count)
        return false;
      for (var i = 0; i < a.Count; ++i)
        if (a[i] != b[i])
          return false;
      return true;
    }

    public void Refresh()
    {
      ThrowIfDisposed();
      // The primary is refreshed first so the builder reads its current file version and
      // shared-file preferences.
      _repository.Refresh();
      // Shared file names come from the primary's SharedCmp preference; a collection with
      // FileVersion below 12 yields no names, so for version 11 the shared list becomes empty.
      var b = new SharedComponentCollectionsBuilder<IComponentRepository>(_repository,
        _repository.FilePath,
        r => r.ComponentCollection.FileVersion < 12 ? new string[] { } : r.Preferences.SharedCmp,
        fn =>
        {
          // Each repository obtained here carries a new reference; if its Refresh throws, that
          // reference is released before the exception continues.
          var r = _contentRepository.GetComponentRepository(fn, AccessMode.ReadOnly, ComponentCollectionMode.Primary);
          try { r.Refresh(); }
          catch { _contentRepository.ReleaseComponentRepository(r); throw; }
          return r;
        });
      // The builder is enumerated into a list here, and HasErrors is read only afterwards.
      var sharedRepositories = b.ToList();
      if (b.HasErrors)
      {
        // release the repositories we just got from the builder
        foreach (var sr in sharedRepositories)
          _contentRepository.ReleaseComponentRepository(sr);
        // On error the newly acquired references are returned and the current shared list, caches
        // and events are left untouched.
        throw new Exception(b.AllErrors);
      }

      var prevSharedRepositories = _sharedRepositories;
      var currentSharedRepositories = sharedRepositories;
      // An unchanged list keeps the old references and releases the duplicates just acquired, so
      // each repository's count is back to what it was; e.g. holding [A] and getting [A] again
      // drops the second reference to A.
      if (!EqualList(prevSharedRepositories, currentSharedRepositories))
      {
        InvalidateSnapshot();

        _sharedRepositories = currentSharedRepositories;
        // With only the primary present this removes a range of zero items; index 0 is never
        // touched.
        _allRepositories.RemoveRange(1, _allRepositories.Count - 1);
        _allRepositories.AddRange(currentSharedRepositories);

        // For consistency with the plain ComponentRepository sharing approach and with 
        // the ComponentContext-type Refresh(), setting SharedRepositories via Refresh() 
        // is treated as though we're changing the entire ComponentCollection.
        OnComponentCollectionReset();
        // Notifications go out in the order Reset, PropertyChanged, Changed, all after the new
        // list is installed, and the old references are released only after them.
        OnPropertyChanged("SharedRepositories");
        OnChanged();

        // release any repositories we had reference to that are no longer in use
        foreach (var r in prevSharedRepositories)
          _contentRepository.ReleaseComponentRepository(r);
      }
      else
      {
        // release any repositories we just got that we no longer need reference to.
        foreach (var r in currentSharedRepositories)
          _contentRepository.ReleaseComponentRepository(r);
      }
    }

    /// <summary>
    /// Writes only the primary collection to the temp directory under the primary's file name;
    /// shared components are not included.
    /// </summary>
    public string WriteRecoveryComponentFile()
    {
      ThrowIfDisposed();
      var tempPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(_repository.FilePath));
      // An existing file of that name is deleted first, so the same path is reused on every call.
      if (File.Exists(tempPath))
        File.Delete(tempPath);
      ComponentXmlSerializer.SerializeComponentCollection(tempPath, _repository.ComponentCollection);
      return tempPath;
    }

    public void Close()
    {
      Dispose();
    }

    /// <summary>
    /// Marks the descriptor as an override only when the component lives in the primary and some
    /// shared repository has a component of the same name; components found in a shared repository
    /// are returned unmarked.
    /// </summary>
    public IComponentDescriptor GetDescriptor(Component component)
    {
      var r = GetContainingRepository(component);
      var dscr = r.GetDescriptor(component);
      // With no shared repositories, or for a component from a shared one, there is nothing to
      // override.
      if (_allRepositories.Count == 1 || r != _repository)
        return dscr;
      foreach (var sr in _sharedRepositories)
      {
        if (sr.FindComponent(component.Name) != null)
        {
          dscr.IsOverride = true;
          return dscr;
        }
      }
      return dscr;
    }

    public event EventHandler<ComponentUndoneEventArgs> ComponentsUndone;
    public event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged;
    public event EventHandler Changed;

    /// <summary>
    /// Every outgoing notification below runs inside this barrier on the primary collection, which
    /// is disposed when the handlers return.
    /// </summary>
    private IDisposable UndoChangeBarrier()
    {
      return _repository.ComponentCollection.UndoChangeBarrier();
    }

    private void OnComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
    {
      // Handler exceptions are caught and passed to UndoHandler.HandleNotificationException with
      // the event name, so they do not reach the repository that raised the source event.
      if (ComponentCollectionChanged != null)
        using (UndoChangeBarrier())
        {
          try { ComponentCollectionChanged(this, e); }
          catch (Exception ex) { UndoHandler.HandleNotificationException(GetType().Name, "ComponentCollectionChanged", ex); }
        }
    }

    private void OnComponentCollectionReset()
    {
      OnComponentCollectionChanged(new ComponentCollectionChangedEventArgs(ComponentCollectionChangedAction.Reset, null));
    }

    private void OnChanged()
    {
      if (Changed != null)
        using (UndoChangeBarrier())
        {
          try { Changed(this, EventArgs.Empty); }
          catch (Exception ex) { UndoHandler.HandleNotificationException(GetType().Name, "Changed", ex); }
        }
    }

    /// <summary>
    /// A new undo item means content changed, so the cached snapshot is stale; no event is
    /// forwarded for it.
    /// </summary>
    private void Repository_UndoItemAdded(object sender, EventArgs e)
    {
      InvalidateSnapshot();
    }

    /// <summary>
    /// Forwarded with the original arguments, outside any barrier and without catching handler
    /// exceptions.
    /// </summary>
    private void Repository_Undone(object sender, ComponentUndoneEventArgs e)
    {
      ComponentsUndone?.Invoke(this, e);
    }

    private void Repository_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e)
    {
      // Caches are cleared before handlers run, so handlers that call Snapshot or FindLinkedDialog
      // see rebuilt data.
      InvalidateSnapshot();
      OnComponentCollectionChanged(e);
    }

    private void Repository_Changed(object sender, EventArgs e)
    {
      InvalidateSnapshot();
      OnChanged();
    }

    /// <summary>
    /// Only the listed property names are re-raised with this context as sender; any other name
    /// from the repository is dropped.
    /// </summary>
    private void Repository_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      string propertyName = null;
      switch (e.PropertyName)
      {
        case "IsModified":
          propertyName = "IsModified";
          break;
        case "IsReadOnly":
          propertyName = "IsReadOnly";
          break;
        case "SecurityFlags":
          propertyName = "SecurityFlags";
          break;
        case "ExpirationDate":
          propertyName = "ExpirationDate";
          break;
        case "WarningDays":
          propertyName = "WarningDays";
          break;
        case "ExtensionDays":
          propertyName = "ExtensionDays";
          break;
      }
      if (propertyName != null)
        OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// RemoveEventHandlers checks the same condition, so the handlers attached here are the ones
    /// detached at disposal; the cast requires a read-write repository to implement
    /// INotifyPropertyChanged.
    /// </summary>
    private void AddEventHandlers(IComponentRepository repository)
    {
      if (repository != null && repository.AccessMode == AccessMode.ReadWrite)
      {
        repository.UndoItemAdded += Repository_UndoItemAdded;
        repository.ComponentsUndone += Repository_Undone;
        repository.ComponentCollectionChanged += Repository_ComponentCollectionChanged;

        repository.Changed += Repository_Changed;
        ((INotifyPropertyChanged)repository).PropertyChanged += Repository_PropertyChanged;
      }
    }

    private void RemoveEventHandlers(IComponentRepository repository)
    {
      if (repository != null && repository.AccessMode == AccessMode.ReadWrite)
      {
        repository.UndoItemAdded -= Repository_UndoItemAdded;
        repository.ComponentsUndone -= Repository_Undone;
        repository.ComponentCollectionChanged -= Repository_ComponentCollectionChanged;

        repository.Changed -= Repository_Changed;
        ((INotifyPropertyChanged)repository).PropertyChanged -= Repository_PropertyChanged;
      }
    }

    /// <summary>
    /// Always string.Empty here; the primary's path is exposed through PointedToFilePath and
    /// FilePath.
    /// </summary>
    public string PrimaryFilePath
    {
      get
      {
        ThrowIfDisposed();
        return string.Empty;
      }
    }

    public string PointedToFilePath
    {
      get
      {
        ThrowIfDisposed();
        return _repository.FilePath;
      }
    }

    /// <summary>
    /// Has no disposal check, so the error messages in FindComponentOrThrow and
    /// GetContainingRepository can still include the path.
    /// </summary>
    public string FilePath
    {
      get { return _repository.FilePath; }
    }

    public DateTime? TimeStamp
    {
      get
      {
        ThrowIfDisposed();
        return _repository.TimeStamp;
      }
    }

    public string GetFilePath(Component component)
    {
      ThrowIfDisposed();
      return GetContainingRepository(component).FilePath;
    }

    public ComponentCollectionMode GetCollectionMode(Component component)
    {
      ThrowIfDisposed();
      return GetContainingRepository(component).ComponentCollectionMode;
    }

    /// <summary>
    /// Only the primary's collection; components that exist only in shared repositories are not in
    /// it.
    /// </summary>
    public ComponentCollection GetEffectiveCollection()
    {
      ThrowIfDisposed();
      return _repository.ComponentCollection;
    }

    public bool IsDisposed => _disposed;

    public bool IsReadOnly
    {
      get
      {
        ThrowIfDisposed();
        return _repository.IsReadOnly;
      }
    }

    public SecurityOption SecurityFlags
    {
      get
      {
        ThrowIfDisposed();
        return _repository.SecurityFlags;
      }
    }

    public DateTime? ExpirationDate
    {
      get
      {
        ThrowIfDisposed();
        return _repository.ExpirationDate;
      }
    }

    public int WarningDays
    {
      get
      {
        ThrowIfDisposed();
        return _repository.WarningDays;
      }
    }

    public int ExtensionDays
    {
      get
      {
        ThrowIfDisposed();
        return _repository.ExtensionDays;
      }
    }

    public Preferences Preferences
    {
      get
      {
        ThrowIfDisposed();
        return _preferences;
      }
    }

    public Component FindComponent(string name)
    {
      return FindComponent(name, CompMask.M_ALL_COMPONENTS);
    }

    public Component FindComponentOrThrow(string name)
    {
      var c = FindComponent(name);
      if (c == null)
        throw new ArgumentException($"A component with the name '{name}' was not found in the component context of '{FilePath}'.", "name");
      return c;
    }

    /// <summary>
    /// Select and FirstOrDefault run lazily, so the search stops at the first repository that finds
    /// the name; if "Total" exists in the primary and a shared repository, the primary's is
    /// returned.
    /// </summary>
    public Component FindComponent(string name, CompMask componentTypes)
    {
      ThrowIfDisposed();
      return _allRepositories.Select(cr => cr.FindComponent(name, componentTypes)).FirstOrDefault(c => c != null);
    }

    public Component FindComponent(string name, CompType componentType)
    {
      return FindComponent(name, Component.CompTypeToMask(componentType));
    }

    public Component FindComponent(string name, DialogItemType dialogItemType)
    {
      ThrowIfDisposed();
      return _allRepositories.Select(cr => cr.FindComponent(name, dialogItemType)).FirstOrDefault(c => c != null);
    }

    /// <summary>
    /// Returns null for components that are not dialog items, and for items no variable-linking
    /// dialog refers to.
    /// </summary>
    public Dialog FindLinkedDialog(Component component)
    {
      ThrowIfDisposed();
      if (component == null)
        throw new ArgumentNullException("component");
      if (!(component is IDialogItem))
        return null;
      if (_linkedDialogs == null)
      {
        // Double-checked locking: the map is built at most once between invalidations, and the
        // second null test stops a waiting thread from rebuilding it.
        lock (this)
        {
          if (_linkedDialogs == null)
          {
            var newDict = new Dictionary<string, Dialog>();
            // Enumerating this context includes shared dialogs after the primary's, and the first
            // dialog found for an item name keeps it.
            foreach (var c in this)
            {
              if (c.CompType != CompType.variableListType)
                continue;
              var dlg = (Dialog)c;
              if (!dlg.LinkVariables)
                continue;
              foreach (var dii in dlg.Items)
              {
                // An item is mapped only when its name resolves to a dialog item somewhere in the
                // context.
                if (!string.IsNullOrEmpty(dii.Name) && !newDict.ContainsKey(dii.Name) && FindComponent(dii.Name, CompMask.M_ALL_DLGITEMS) != null)
                  newDict[dii.Name] = dlg;
              }
            }
            // The map is published only after it is complete, so readers outside the lock never
            // see a partial dictionary.
            _linkedDialogs = newDict;
          }
        }
      }
      Dialog linkedDlg;
      if (!_linkedDialogs.TryGetValue(component.Name, out linkedDlg))
        return null;
      return linkedDlg;
    }

    /// <summary>
    /// Not cached: every call scans all databases with columns and returns the first whose column's
    /// LinkedVariable equals the component's name.
    /// </summary>
    public DataBase FindLinkedDataBase(Component component)
    {
      ThrowIfDisposed();
      if (component == null)
        throw new ArgumentNullException("component");
      return this.Where(c => c.CompType == CompType.dataBaseType).Cast<DataBase>()
        .Where(d => d.ColumnsCount > 0).FirstOrDefault(d => d.Columns.FirstOrDefault(c => c.LinkedVariable == component.Name) != null);
    }

    public IEnumerator<Component> GetEnumerator()
    {
      // Without shared repositories the primary's enumerator is used directly and no name
      // filtering takes place.
      return _sharedRepositories.Count > 0 ? GetSharedEnumerator() : _repository.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// With shared repositories, all primary components are yielded. A shared component is skipped
    /// if its name was already yielded or if it is a dialog element.
    /// </summary>
    private IEnumerator<Component> GetSharedEnumerator()
    {
      // yield dup'd names only once
      var dict = new Dictionary<string, Component>(_repository.ComponentCollection.Count);
      // Indexer assignment instead of Add means duplicate names inside the primary do not throw;
      // every primary component is still yielded.
      foreach (var c in _repository)
      {
        dict[c.Name] = c;
        yield return c;
      }
      foreach (var cr in _sharedRepositories)
      {
        foreach (var c in cr)
        {
          // Among shared repositories the earliest one wins a duplicate name, because its entry is
          // recorded before later repositories are scanned.
          if (c.CompType == CompType.staticTextType || dict.ContainsKey(c.Name))
            continue;
          dict[c.Name] = c;
          yield return c;
        }
      }
    }

    public IQueryResult<IComponentDescriptor> QueryComponents(string matchString, IQueryConstraints<IComponentDescriptor> constraints = null)
    {
      ThrowIfDisposed();
      if (matchString == null)
        throw new ArgumentNullException("matchString");
      // One result per repository in _allRepositories order; ComposeDescriptors relies on the
      // primary's result being first.
      var results = _allRepositories.Select(r => r.QueryComponents(matchString));
      return ComposeDescriptors(results, constraints);
    }

    public IQueryResult<IComponentDescriptor> QueryComponents(CompMask componentTypes, IQueryConstraints<IComponentDescriptor> constraints = null)
    {
      ThrowIfDisposed();
      var results = _allRepositories.Select(r => r.QueryComponents(componentTypes));
      return ComposeDescriptors(results, constraints);
    }

    public IQueryResult<IComponentDescriptor> QueryComponents(string matchString, CompMask componentTypes, IQueryConstraints<IComponentDescriptor> constraints = null)
    {
      ThrowIfDisposed();
      if (matchString == null)
        throw new ArgumentNullException("matchString");
      var results = _allRepositories.Select(r => r.QueryComponents(matchString, componentTypes));
      return ComposeDescriptors(results, constraints);
    }

    public IQueryResult<IComponentDescriptor> QueryComponents(ValueMask valueTypes, IQueryConstraints<IComponentDescriptor> constraints = null)
    {
      ThrowIfDisposed();
      var results = _allRepositories.Select(r => r.QueryComponents(valueTypes));
      return ComposeDescriptors(results, constraints);
    }

    public IQueryResult<IComponentDescriptor> QueryComponents(CompMask componentTypes, ValueMask valueTypes, IQueryConstraints<IComponentDescriptor> constraints = null)
    {
      ThrowIfDisposed();
      var results = _allRepositories.Select(r => r.QueryComponents(componentTypes, valueTypes));
      return ComposeDescriptors(results, constraints);
    }

    public IQueryResult<IComponentDescriptor> QueryComponents(string matchString, CompMask componentTypes, ValueMask valueTypes, IQueryConstraints<IComponentDescriptor> constraints = null)
    {
      ThrowIfDisposed();
      var results = _allRepositories.Select(r => r.QueryComponents(matchString, componentTypes, valueTypes));
      return ComposeDescriptors(results, constraints);
    }

    public async Task<IQueryResult<IComponentDescriptor>> GetRepeatedDialogsAsync(IQueryConstraints<IComponentDescriptor> constraints)
    {
      ThrowIfDisposed();
      // All repositories are queried concurrently; Task.WhenAll keeps the results in input order,
      // and constraints are applied only to the composed result.
      var results = await Task.WhenAll(_allRepositories.Select(r => r.GetRepeatedDialogsAsync(null)))
        .ConfigureAwait(false);
      return ComposeDescriptors(results, constraints);
    }

    public async Task<IQueryResult<IComponentDescriptor>> GetLinkableDialogsAsync(IQueryConstraints<IComponentDescriptor> constraints)
    {
      ThrowIfDisposed();
      var results = await Task.WhenAll(_allRepositories.Select(r => r.GetLinkableDialogsAsync(null)))
        .ConfigureAwait(false);
      return ComposeDescriptors(results, constraints);
    }

    /// <summary>
    /// Computes synchronously and wraps the result, with the same lookups as
    /// GetVariableLinkedDialog.
    /// </summary>
    public async Task<IComponentDescriptor> GetVariableLinkedDialogAsync(string dialogItemName)
    {
      ThrowIfDisposed();
      if (string.IsNullOrEmpty(dialogItemName))
        throw new ArgumentNullException("dialogItemName");
      var dlgItemCmp = FindComponent(dialogItemName, CompMask.M_ALL_DLGITEMS);
      var dlg = dlgItemCmp != null ? FindLinkedDialog(dlgItemCmp) : null;
      return await Task.FromResult(dlg != null ? GetDescriptor(dlg) : null);
    }

    public IComponentDescriptor GetVariableLinkedDialog(string dialogItemName)
    {
      ThrowIfDisposed();
      if (string.IsNullOrEmpty(dialogItemName))
        throw new ArgumentNullException("dialogItemName");
      var dlgItemCmp = FindComponent(dialogItemName, CompMask.M_ALL_DLGITEMS);
      var dlg = dlgItemCmp != null ? FindLinkedDialog(dlgItemCmp) : null;
      return dlg != null ? GetDescriptor(dlg) : null;
    }

    /// <summary>
    /// Returns false without changes when the item is already linked to dialogName; otherwise it
    /// unlinks the item from its previous dialog and asks each repository in search order, stopping
    /// at the first that reports success.
    /// </summary>
    public async Task<bool> SetVariableLinkedDialogAsync(string dialogItemName, string dialogName)
    {
      ThrowIfDisposed();
      var prevLinkedDialog = await GetVariableLinkedDialogAsync(dialogItemName).ConfigureAwait(false);
      if (prevLinkedDialog != null)
      {
        if (prevLinkedDialog.Name == dialogName)
          return false;
        // The previous dialog is fetched through its descriptor, and the item is removed from that
        // dialog's Items.
        var d = (await prevLinkedDialog.GetComponentAsync(true).ConfigureAwait(false)) as Dialog;
        if (d != null)
        {
          var toRemove = d.Items.First(i => i.Name == dialogItemName);
          d.Items.Remove(toRemove);
        }
      }
      foreach (var cr in _allRepositories)
      {
        var success = await cr.SetVariableLinkedDialogAsync(dialogItemName, dialogName).ConfigureAwait(false);
        if (success)
          return true;
      }
      return false;
    }

    [Conditional("DEBUG")]
    private void Log(string msg)
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Same barrier and exception handling as the other notifications, with this context as sender.
    /// </summary>
    protected void OnPropertyChanged(string propName)
    {
      if (PropertyChanged != null)
        using (UndoChangeBarrier())
        {
          try { PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
          catch (Exception ex) { UndoHandler.HandleNotificationException(GetType().Name, "PropertyChanged", ex); }
        }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// A repeated call does nothing because _disposed is already set; disposing false only marks
    /// the object disposed.
    /// </summary>
    protected void Dispose(bool disposing)
    {
      if(!_disposed)
      {
        if (disposing)
        {
          RemoveEventHandlers(_repository);
          // A reference is released only while the content repository still counts one; otherwise
          // the repository is disposed directly.
          if (_contentRepository.GetComponentRepositoryReferenceCount(_repository) > 0)
            _contentRepository.ReleaseComponentRepository(_repository);
          else
            _repository.Dispose();   // should never occur, but just in case.

          foreach (var cr in SharedRepositories)
          {
            if (_contentRepository.GetComponentRepositoryReferenceCount(cr) > 0)
              _contentRepository.ReleaseComponentRepository(cr);
            else
              cr.Dispose();   // should not occur when using our builder, but can if a refcount gets messed up somewhere
          }
        }
        _disposed = true;
        // Raised after _disposed is set, so handlers reading guarded properties such as IsReadOnly
        // get ObjectDisposedException.
        OnPropertyChanged("IsDisposed");
      }
    }

    /// <summary>
    /// Primary first, then shared in order; the first repository that contains the component owns
    /// it, and an ArgumentException is thrown if none does.
    /// </summary>
    private IComponentRepository GetContainingRepository(Component component)
    {
      if (component == null)
        throw new ArgumentNullException("component");
      var cr = _allRepositories.FirstOrDefault(r => r.Contains(component));
      if (cr == null)
        throw new ArgumentException($"The component '{component.Name}' is not contained in the component context of '{FilePath}'.");
      return cr;
    }

    /// <summary>
    /// _allRepositories always holds the primary, so First() has an element. With primary {A, B}
    /// and shared {B, C}, B is in both and the primary's B is marked IsOverride; the result order
    /// is B, A, C.
    /// </summary>
    private IQueryResult<IComponentDescriptor> ComposeDescriptors(IEnumerable<IQueryResult<IComponentDescriptor>> queryResults,
      IQueryConstraints<IComponentDescriptor> constraints)
    {
      // the most significant results come from the first repository
      var firstData = queryResults.First().Items;

      // accumulate all items from the remaining repositories
      var otherData = Enumerable.Empty<IComponentDescriptor>();
      // Union drops repeats, so a descriptor present in several shared repositories appears once;
      // overlap is decided by the descriptors' own equality.
      foreach (var qr in queryResults.Skip(1))
        otherData = otherData.Union(qr.Items);

      // find any overlapping components
      var intersection = firstData.Intersect(otherData).Select(cd => { cd.IsOverride = true; return cd; });

      return intersection.Union(firstData).Concat(otherData.Except(intersection)).AsQueryable().ToQueryResult(constraints);
    }

    /// <summary>
    /// _repository is set in every constructor; the null-conditional only guards the message text.
    /// </summary>
    private void ThrowIfDisposed()
    {
      if (_disposed)
        throw new ObjectDisposedException($"Attempt to use a Disposed() '{GetType().FullName}' for the component context of '{_repository?.FilePath}'.");
    }
  }
}
