using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Defines the context in which a Component is accessed and how operations on that Component flow.
	/// </summary>
	/// <remarks>
	/// Within an API, all Components are owned by and implicitly passed through a ComponentContext.
	/// </remarks>
	public sealed class ComponentContext : IComponentContext
	{
		private readonly ComponentCollectionDescriptor _primaryCollectionDescriptor;
		private readonly ComponentCollectionDescriptor _pointedToCollectionDescriptor;
		private readonly ComponentCollectionDescriptor _effectiveCollectionDescriptor;
		private readonly List<ComponentCollectionDescriptor> _sharedCollectionDescriptors;
		private readonly List<ComponentCollectionDescriptor> _allCollectionDescriptors;
		private readonly Preferences _preferences;
		private Dictionary<string, Dialog> _readOnlyLinkedDialogs;

		/// <summary>
		/// Creates a component collection from a file.
		/// </summary>
		public static ComponentCollection CreateComponentCollection(string componentFilePath, AccessMode accessMode, Dictionary<string, ComponentCollection> componentCollectionCache)
		{
			FileStream fs = null;
			Logger.Log.CreatingComponentCollection(componentFilePath, accessMode.ToString(), false);
			ComponentCollection comps;
			// The cache is keyed by path alone, so a hit is only used when its read-only state
			// matches the requested accessMode; otherwise the file is loaded again.
			if (componentCollectionCache == null || !componentCollectionCache.TryGetValue(componentFilePath, out comps) ||
				comps.IsReadOnly != (accessMode == AccessMode.ReadOnly))
			{
				try
				{
					// ReadWrite creates a missing file and lets others only read while it is open.
					// ReadOnly throws if the file is missing and tolerates other writers.
					FileMode fileMode = accessMode == AccessMode.ReadWrite ? FileMode.OpenOrCreate : FileMode.Open;
					FileAccess fileAccess = accessMode == AccessMode.ReadWrite ? FileAccess.ReadWrite : FileAccess.Read;
					FileShare fileShare = accessMode == AccessMode.ReadWrite ? FileShare.Read : FileShare.ReadWrite;
					fs = new FileStream(componentFilePath, fileMode, fileAccess, fileShare, 4096, FileOptions.SequentialScan);

					// An empty file, such as one OpenOrCreate has just created, is not
					// deserialized. It gets a new collection with built-in components and initial
					// template preferences, which is not written back here.
					if (fs.Length > 0)
					{
						comps = ComponentXmlSerializer.DeserializeComponentCollection(fs);
					}
					else
					{
						comps = new ComponentCollection();
						comps.SetBuiltInComponents(FileType.ComponentFile);
						comps.SetInitialTemplatePrefs(FileType.ComponentFile);
					}

					if (accessMode == AccessMode.ReadOnly)
					{
						// Read-only callers get the snapshot, not the deserialized instance, and
						// the snapshot is what gets cached.
						comps = comps.Snapshot();
						// Both branches close the stream, so the file is never held open once
						// loading finishes.
						fs.Close();
						fs = null;
					}
					else
					{
						fs.Close();
						fs = null;
					}
					if (componentCollectionCache != null)
					{
						// The cache is only filled after a successful load, so a failed load
						// leaves no entry for the path.
						componentCollectionCache[componentFilePath] = comps;
					}
				}
				catch
				{
					// On any failure the stream is closed before the original exception is
					// rethrown.
					if (fs != null)
					{
						fs.Close();
					}
					throw; 
				}
			}
			return comps;
		}

		/// <summary>
		/// This variant has no cache, so every call opens and reads the file.
		/// </summary>
		public static async Task<ComponentCollection> CreateComponentCollectionAsync(string componentFilePath, AccessMode accessMode, CancellationToken cancellationToken)
		{
			FileStream fs = null;
			Logger.Log.CreatingComponentCollection(componentFilePath, accessMode.ToString(), true);
			ComponentCollection comps;
			try
			{
				// Cancellation is checked before the file is opened and again after
				// deserialization. A cancel that arrives after deserialization discards the loaded
				// collection.
				cancellationToken.ThrowIfCancellationRequested();

				FileMode fileMode = accessMode == AccessMode.ReadWrite ? FileMode.OpenOrCreate : FileMode.Open;
				FileAccess fileAccess = accessMode == AccessMode.ReadWrite ? FileAccess.ReadWrite : FileAccess.Read;
				FileShare fileShare = accessMode == AccessMode.ReadWrite ? FileShare.Read : FileShare.ReadWrite;
				// FileOptions.Asynchronous lets the stream do true asynchronous reads for the
				// awaited deserializer.
				fs = new FileStream(componentFilePath, fileMode, fileAccess, fileShare, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan);

				if (fs.Length > 0)
				{
					comps = await ComponentXmlSerializer.DeserializeComponentCollectionAsync(fs, cancellationToken);
					cancellationToken.ThrowIfCancellationRequested();
				}
				else
				{
					comps = new ComponentCollection();
					comps.SetBuiltInComponents(FileType.ComponentFile);
					comps.SetInitialTemplatePrefs(FileType.ComponentFile);
				}

				if (accessMode == AccessMode.ReadOnly)
				{
					comps = comps.Snapshot();
					fs.Close();
					fs = null;
				}
				else
				{
					fs.Close();
					fs = null;
				}
			}
			catch
			{
				if (fs != null)
				{
					fs.Close();
				}
				throw;
			}
			return comps;
		}

		/// <summary>
		/// Initializes a ComponentContext with a primary file and no pointed to-file.
		/// </summary>
		public ComponentContext(ComponentCollectionDescriptor primaryCollectionDescriptor)
			: this(primaryCollectionDescriptor, null)
		{
		}

		/// <summary>
		/// Initializes a ComponentContext with a primary file and a pointed-to file.
		/// </summary>
		public ComponentContext(ComponentCollectionDescriptor primaryCollectionDescriptor, ComponentCollectionDescriptor pointedToCollectionDescriptor)
			: this(primaryCollectionDescriptor, pointedToCollectionDescriptor, Enumerable.Empty<ComponentCollectionDescriptor>())
		{
		}

		/// <summary>
		/// Initializes a ComponentContext with a primary file, a pointed-to file, and a shared component collections.
		/// </summary>
		public ComponentContext(ComponentCollectionDescriptor primaryCollectionDescriptor, ComponentCollectionDescriptor pointedToCollectionDescriptor, IEnumerable<ComponentCollectionDescriptor> sharedCollectionDescriptors)
		{
			// Either the primary or the pointed-to descriptor may be null, but not both.
			if (primaryCollectionDescriptor == null && pointedToCollectionDescriptor == null)
				throw new ArgumentNullException("primaryCollectionDescriptor, pointedToCollectionDescriptor");
			if (sharedCollectionDescriptors == null)
				throw new ArgumentNullException("sharedCollectionDescriptors");

			_primaryCollectionDescriptor = primaryCollectionDescriptor;
			_pointedToCollectionDescriptor = pointedToCollectionDescriptor;
			// When a pointed-to descriptor is given it replaces the primary one for lookups,
			// enumeration and preferences.
			_effectiveCollectionDescriptor = pointedToCollectionDescriptor ?? primaryCollectionDescriptor;
			_sharedCollectionDescriptors = sharedCollectionDescriptors.ToList();

			// Search order is the effective descriptor first, then shared ones in the order given.
			// The primary collection is not searched when a pointed-to one exists.
			_allCollectionDescriptors = new List<ComponentCollectionDescriptor>(1 + _sharedCollectionDescriptors.Count()) { _effectiveCollectionDescriptor };
			_allCollectionDescriptors.AddRange(_sharedCollectionDescriptors);

			// No pointed-to collection is passed, so preference sharing never applies here and all
			// preferences go to the effective collection.
			_preferences = new ComponentCollectionPreferences(_effectiveCollectionDescriptor.Collection);
		}

		/// <summary>
		/// Gets the primary component collection in this component context.
		/// </summary>
		public ComponentCollection PrimaryCollection
		{
			get { return (_primaryCollectionDescriptor != null) ? _primaryCollectionDescriptor.Collection : null; }
		}

		/// <summary>
		/// Gets the pointed-to component collection in this component context.
		/// </summary>
		public ComponentCollection PointedToCollection
		{
			get { return (_pointedToCollectionDescriptor != null) ? _pointedToCollectionDescriptor.Collection : null; }
		}

		/// <summary>
		/// Gets the effective component collection in this component context.
		/// </summary>
		public ComponentCollection EffectiveCollection
		{
			get
			{
				return (_pointedToCollectionDescriptor == null) ? PrimaryCollection : _pointedToCollectionDescriptor.Collection;
			}
		}

		/// <summary>
		/// Gets the path to the primary collection for this component context.
		/// </summary>
		public string PrimaryFilePath
		{
			get { return (_primaryCollectionDescriptor != null) ? _primaryCollectionDescriptor.FilePath : null; }
		}

		/// <summary>
		/// Gets the path to the pointed-to collection for this component context.
		/// </summary>
		public string PointedToFilePath
		{
			get { return (_pointedToCollectionDescriptor != null) ? _pointedToCollectionDescriptor.FilePath : null; }
		}

		/// <summary>
		/// Gets the path to the effective collection for this component context.
		/// </summary>
		public string FilePath
		{
			get
			{
				return (_pointedToCollectionDescriptor == null) ? PrimaryFilePath : _pointedToCollectionDescriptor.FilePath;
			}
		}

		/// <summary>
		/// Gets the timestamp of the effective component collection for this component context.
		/// </summary>
		public DateTime? TimeStamp
		{
			get
			{
				return (_pointedToCollectionDescriptor == null) ? _primaryCollectionDescriptor?.TimeStamp : _pointedToCollectionDescriptor.TimeStamp;
			}
		}

		/// <summary>
		/// Gets the file path of the component collection containing the specified component.
		/// </summary>
		public string GetFilePath(Component component)
		{
			return GetContainingCollection(component).FilePath;
		}

		/// <summary>
		/// Gets the mode of the component collection containing the specified component.
		/// </summary>
		public ComponentCollectionMode GetCollectionMode(Component component)
		{
			return GetContainingCollection(component).Mode;
		}

		/// <summary>
		/// Gets the effective component collection for this component context.
		/// </summary>
		/// <remarks>It is preferable to specify a Component instead of a ComponentCollection whenever
		/// possible.</remarks>
		public ComponentCollection GetEffectiveCollection()
		{
			return EffectiveCollection;
		}

		/// <summary>
		/// Gets a value indicating whether the effective component collection is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return EffectiveCollection.IsReadOnly; }
		}

		/// <summary>
		/// Gets the security options of the effective component collection.
		/// </summary>
		public SecurityOption SecurityFlags
		{
			get { return EffectiveCollection.SecurityFlags; }
		}

		/// <summary>
		/// Gets the expiration date of the effective component collection.
		/// </summary>
		public DateTime? ExpirationDate
		{
			get { return EffectiveCollection.ExpirationDate; }
		}

		/// <summary>
		/// Gets the number of expiration warning days of the effect component collection.
		/// </summary>
		public int WarningDays
		{
			get { return EffectiveCollection.WarningDays; }
		}

		/// <summary>
		/// Gets the number of grace period days of the effect component collection.
		/// </summary>
		public int ExtensionDays
		{
			get { return EffectiveCollection.ExtensionDays; }
		}

		/// <summary>
		/// Gets the preferences of the effective component collection.
		/// </summary>
		/// <remarks>
		/// Note that this property is read-only, meaning its value cannot be changed, but the
		/// states within do change.
		/// </remarks>
		public Preferences Preferences
		{
			get { return _preferences; }
		}

		/// <summary>
		/// Finds the component with the given name.
		/// </summary>
		/// <param name="name">Name of the component.</param>
		/// <returns>Found component or <c>null</c>.</returns>
		public Component FindComponent(string name)
		{
			return FindComponent(name, CompMask.M_ALL_COMPONENTS);
		}

		/// <summary>
		/// Finds the component with the given name, throwing if not found.
		/// </summary>
		/// <param name="name">Name of the component.</param>
		/// <returns>Found component.</returns>
		/// <exception cref="System.ArgumentException">A component with the specified name could not be found.</exception>
		public Component FindComponentOrThrow(string name)
		{
			var comp = FindComponent(name);
			if (comp == null)
				throw new ArgumentException("A component with the name '" + name + "' was not found in the " +
					"component context with the path '" + FilePath + "'.", "name");

			return comp;
		} 

		/// <summary>
		/// Finds the primary component with the given name in any component collection of the one of the
		/// specified component types.
		/// </summary>
		/// <param name="name">Name of the component.</param>
		/// <param name="componentTypes">Component type mask.</param>
		/// <returns>Found component or <c>null</c>.</returns>
		public Component FindComponent(string name, CompMask componentTypes)
		{ 
			IEnumerable<Component> foundComponents = (from cd in _allCollectionDescriptors
													  select cd.Collection.FindComponent(name, componentTypes));
			// The query is lazy and stops at the first hit, so a name in the effective collection
			// hides the same name in shared collections.
			return foundComponents.FirstOrDefault(c => c != null);
		}

		/// <summary>
		/// Finds the primary component with the given name in any component collection of the specific
		/// type.
		/// </summary>
		/// <param name="name">Name of the component.</param>
		/// <param name="componentType">Type of the component to find.</param>
		/// <returns>Found component or <c>null</c>.</returns>
		public Component FindComponent(string name, CompType componentType)
		{
			return FindComponent(name, Component.CompTypeToMask(componentType));
		}

		/// <summary>
		/// Finds an IDialogItem with the given name in any component collection.
		/// </summary>
		/// <param name="name">Name of the IDialogItem.</param>
		/// <param name="dialogItemType">
		/// The <see cref="DialogItemType"/> represented by the <see cref="IDialogItem"/> to find,
		/// or <see cref="DialogItemType.None"/> or any other DialogItemType value to find any
		/// kind of <see cref="IDialogItem"/>.
		/// </param>
		/// <returns>Found IDialogItem or <c>null</c>.</returns>
		public Component FindComponent(string name, DialogItemType dialogItemType)
		{
			IEnumerable<Component> foundComponents = (from cd in _allCollectionDescriptors
													  select cd.Collection.FindComponent(name, dialogItemType));
			return foundComponents.FirstOrDefault(c => c != null);
		}

		/// <summary>
		/// Finds the linked dialog (the one with the component’s name in its column collection) for a given component.
		/// </summary>
		public Dialog FindLinkedDialog(Component component)
		{
			if (component == null)
				throw new ArgumentNullException("component");

			// Trivial case.
			if (!(component is IDialogItem))
				return null;

			// Read-only contexts cache the name-to-dialog map once and never rebuild it. Writable
			// contexts search on every call so they see edits.
			if (IsReadOnly)
			{
				Dialog dialog;
				if (_readOnlyLinkedDialogs == null)
				{
					lock (this)
					{
						if (_readOnlyLinkedDialogs == null)
						{
							// Build up a map between linked component names and Dialogs.
							Dictionary<string, Dialog> linkedDialogs = new Dictionary<string, Dialog>();
							// This enumeration includes shared collections, so dialogs from them
							// are mapped too.
							foreach (Component c in this)
							{
								// Loop over all Dialogs in the component context.
								if (c.CompType == CompType.variableListType)
								{
									Dialog d = (Dialog)c;
									if (d.LinkVariables)
									{
										// Loop over all linked variables in each Dialog.
										foreach (DialogItemInfo i in d.Items)
										{
											// The first dialog listing a name wins, and a name is
											// only mapped if it resolves to a dialog item in some
											// collection.
											if (!string.IsNullOrEmpty(i.Name) &&
												!linkedDialogs.ContainsKey(i.Name) &&
												FindComponent(i.Name, CompMask.M_ALL_DLGITEMS) != null)
											{
												// If the linked variable is present in any component collection,
												// save the mapping for future lookups.
												linkedDialogs[i.Name] = d;
											}
										}
									}
								}
							}

							// The map is only published once it is fully built, so readers outside
							// the lock never see a partial map.
							_readOnlyLinkedDialogs = linkedDialogs;
						}
					}
				}

				return _readOnlyLinkedDialogs.TryGetValue(component.Name, out dialog) ? dialog : null;
			}
			else
			{
				// Unlike the read-only path, this returns the first linking dialog even when the
				// name does not resolve to any component.
				return (from d in from c in this
								  where c.CompType == CompType.variableListType
								  select (Dialog)c
						where d.LinkVariables && d.ItemsCount > 0
						where (from i in d.Items
							   where i.Name == component.Name
							   select i).FirstOrDefault() != null
						select d).FirstOrDefault();
			}
		}

		/// <summary>
		/// Finds the linked column (the one with the component’s name in its column collection) for a given component.
		/// </summary>
		public DataBase FindLinkedDataBase(Component component)
		{
			if (component == null)
				throw new ArgumentNullException("component");

			// This returns the first database in enumeration order with a column whose linked
			// variable equals the component name, or null.
			return (from d in from c in this
							  where c.CompType == CompType.dataBaseType
							  select (DataBase)c
					where d.ColumnsCount > 0
					where (from l in d.Columns
						   where l.LinkedVariable == component.Name
						   select l).FirstOrDefault() != null
					select d).FirstOrDefault();

		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		public IEnumerator<Component> GetEnumerator()
		{
			// Without shared collections the effective collection is enumerated directly, with no
			// filtering by name.
			return (_sharedCollectionDescriptors.Count > 0) ? GetSharedEnumerator() : EffectiveCollection.GetEnumerator();
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		// Gets the enumerator for the effective and shared component collections.
		private IEnumerator<Component> GetSharedEnumerator()
		{
			// Every effective component is yielded. A shared component is skipped if it is a
			// preference or if an earlier collection already yielded its name. For example, with
			// effective {A}, shared1 {A, B} and shared2 {B}, the result is effective A, then
			// shared1 B.
			var dict = new Dictionary<string, Component>(EffectiveCollection.Count);
			foreach (var c in EffectiveCollection)
			{
				dict[c.Name] = c;
				yield return c;
			}

			foreach (var cd in _sharedCollectionDescriptors)
			{
				foreach (var c in cd.Collection)
				{
					if (c.CompType != CompType.preferenceType && !dict.ContainsKey(c.Name))
					{
						dict[c.Name] = c;
						yield return c;
					}
				}
			}
		}

		// Gets the first collection descriptor whose collection contains the specified component.
		private ComponentCollectionDescriptor GetContainingCollection(Component component)
		{
			if (component == null)
				throw new ArgumentNullException("component");

			// A component with an owning collection is matched by reference against the primary,
			// then the pointed-to, then the shared collections. First() throws
			// InvalidOperationException when none match.
			var cc = component.CompLib;
			if (cc == null)
			{
				// Without an owner reference the search covers only the effective and shared
				// collections, not the primary one when a pointed-to collection exists.
				ComponentCollectionDescriptor cd = (from x in _allCollectionDescriptors
													where x.Collection.ContainsComponent(component)
													select x).FirstOrDefault();
				if (cd == null)
				{
					throw new ArgumentException(
							String.Format("A component with the name '{0}' and of type '{1}' is not owned by the ",
								component.Name, component.CompType) +
							"component context with the path '" + FilePath + "'.");
				}
				return cd;
			}
			else if (_primaryCollectionDescriptor != null && cc == _primaryCollectionDescriptor.Collection)
				return _primaryCollectionDescriptor;
			else if (_pointedToCollectionDescriptor != null && cc == _pointedToCollectionDescriptor.Collection)
				return _pointedToCollectionDescriptor;
			else
				return (from x in _sharedCollectionDescriptors
						where x.Collection == cc
						select x).First();
		}
	}
}
