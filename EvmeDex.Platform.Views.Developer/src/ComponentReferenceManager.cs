/*
 * Keeps, for each observed component, the set of templates and components that reference it,
 * drawing on three sources: live component trackers, live template trackers, and a tracking
 * database for templates without a live tracker. Trackers are registered through the Add/Remove
 * methods, and their PropertyChanged events recompute the observers keyed by the affected
 * component file, while database change events refresh only the database-sourced part. Observers
 * are shared and counted per component file path and component name, and an observer leaves the
 * map once releases bring its count to zero. Public entry points must run on the thread that
 * constructed the manager, and database results that complete elsewhere are marshalled back
 * through that thread's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Logging;

using Component = EvmeDex.Platform.Components.Component;
using CT = EvmeDex.Platform.Views.Developer.Common.ComponentTracker;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>Manages the map between a reference (containing template/dialog)
	/// and referee (referenced component) relationship between components and/or templates.</summary> 
	internal class ComponentReferenceManager : IComponentReferenceManager
	{
		#region Member variables

		/// <summary>
		/// Source of template references for templates that have no live tracker; its
		/// TemplatesUpdated event is subscribed in the constructor.
		/// </summary>
		private readonly IComponentReferenceManagerDatabaseAccess _dataBaseAccess;

		/// <summary>
		/// Live template trackers keyed by template file path, compared case-insensitively;
		/// AddTemplateTracker rejects a second tracker for the same path.
		/// </summary>
		private readonly Dictionary<string, TemplateTracker> _templateTrackers = new Dictionary<string, TemplateTracker>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Live component trackers keyed by component file path, case-insensitive, one per path as
		/// enforced by AddComponentTracker.
		/// </summary>
		private readonly Dictionary<string, CT> _componentTrackers = new Dictionary<string, CT>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Maps each processed template's file path to the component file path its translation last
		/// reported; its keys also serve as the exclusion list for database queries, so templates
		/// with live data are not counted a second time from the database.
		/// </summary>
		private readonly Dictionary<string, string> _componentFilepath = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Key = ComponentFilePath, Value = Dict where Key = ComponentName, Value = ComponentReferenceObserver</summary>
		private readonly Dictionary<string, Dictionary<string, ComponentReferenceObserver>> _observers = new Dictionary<string, Dictionary<string, ComponentReferenceObserver>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Field initializers run on the constructing thread, so that thread is the one every
		/// ThrowIfNotUIThread check compares against.
		/// </summary>
		protected readonly int _tid = System.Threading.Thread.CurrentThread.ManagedThreadId;

		/// <summary>
		/// Dispatcher of the constructing thread, used to bring database results and database
		/// events back onto the UI thread.
		/// </summary>
		private Dispatcher _uiDispatcher;

		#endregion

		#region Constructor

		internal ComponentReferenceManager()
		{
			this._dataBaseAccess = TrackingDatabaseManager.Instance;
			this._dataBaseAccess.TemplatesUpdated += this.DataBaseAccess_TemplatesUpdated;
			// Dispatcher.CurrentDispatcher belongs to the calling thread, so the manager must be
			// constructed on the UI thread for the later marshalling to reach it.
			this._uiDispatcher = Dispatcher.CurrentDispatcher;
		}

		#endregion

		#region IComponentReferenceManager Members

		/// <summary>Returns an observer for a particular component, which will track the set
		/// of templates and components that reference it. These references are updated as the
		/// templates and components are edited. Call this on the UI thread.</summary>
		/// <param name="componentFilePath">Full path to the component's file.</param>
		/// <param name="componentName">Name of the component.</param>
		/// <returns>Observer containing collections of referring templates and components.</returns>
		public IComponentReferenceObserver GetComponentReferenceObserver(string componentFilePath, string componentName, string columnName = null)
		{
			if (componentFilePath == null) throw new ArgumentNullException("componentFilePath");
			if (string.IsNullOrWhiteSpace(componentFilePath)) throw new ArgumentOutOfRangeException("componentFilePath");
			if (componentName == null) throw new ArgumentNullException("componentName");
			if (string.IsNullOrWhiteSpace(componentName)) throw new ArgumentOutOfRangeException("componentName");
			this.ThrowIfNotUIThread();

			// The outer map compares file paths case-insensitively, but the inner dictionary
			// created here uses the default comparer, so component names are matched
			// case-sensitively.
			if (!this._observers.TryGetValue(componentFilePath, out var dict))
			{
				dict = new Dictionary<string, ComponentReferenceObserver>();
				this._observers[componentFilePath] = dict;
			}
			// An existing observer is shared: its count rises and it is returned as it is, so a
			// different columnName passed on this call does not change it.
			if (dict.TryGetValue(componentName, out var o))
			{
				o.ReferenceCount++;
				return o;
			}
			o = new ComponentReferenceObserver(componentFilePath, componentName, columnName);
			dict[componentName] = o;

			// always calculate UsedInTabShowAll. It's far too difficult to determine whether it's necessary.
			bool usedInTabShowAll = Util.GetHDRegBool("Internal", "Used In Tab Show All", false);

			//
			// References from components to component.
			//
			if (this._componentTrackers.TryGetValue(componentFilePath, out var tracker) && tracker.TranslatedComponents != null)
			{
				// Live references from other components in the same component file; skipped while
				// the tracker has not produced a translation yet.
				var tcs = tracker.TranslatedComponents;
				o.UpdateReferencedByComponents(GetComponentReferences(tcs, componentFilePath, componentName, columnName, usedInTabShowAll));
			}

			//
			// References from templates to component.
			//
			List<string> templateList = new List<string>();
			// Every tracked template is added to templateList, whether or not it points at this
			// component file, because the database query below must skip all templates whose
			// references come from live data.
			foreach (var kvp in this._componentFilepath)
			{
				templateList.Add(kvp.Key);
				// Only templates whose translation points at this component file can reference the
				// component, so only those contribute live template references.
				if (Util.EqualFilePath(kvp.Value, componentFilePath))
				{
					string templateFilePath = kvp.Key;
					if (this._templateTrackers.TryGetValue(templateFilePath, out var templateTracker) && templateTracker.PartiallyTranslatedTemplate != null)
					{
						var pt = templateTracker.PartiallyTranslatedTemplate;
						o.UpdateReferencedByTemplate(templateFilePath, GetTemplateReferences(pt, templateFilePath, componentName, columnName, usedInTabShowAll));
					}
				}
			}

			//
			// References from the database. (Within this function we're only worried about columns that are missing from the database, so don't worry about usedInTabShowAll.)
			//
			UpdateObserverFromDatabase(o, templateList);

			// The database part may still be pending when the observer is returned; it is filled
			// in when the asynchronous query completes.
			return o;
		}

		/// <summary>
		/// Builds a one-off list rather than an observer, waiting on each tracker's BackgroundWork
		/// so pending edits are reflected. Result order is component references sorted by source
		/// name, then template references grouped by template file name, then database references
		/// sorted by file name.
		/// </summary>
		public async Task<IEnumerable<ComponentReference>> GetUpToDateComponentReferencesAsync(string componentFilePath, string componentName, string columnName = null)
		{
			if (componentFilePath == null) throw new ArgumentNullException("componentFilePath");
			if (string.IsNullOrWhiteSpace(componentFilePath)) throw new ArgumentOutOfRangeException("componentFilePath");
			if (componentName == null) throw new ArgumentNullException("componentName");
			if (string.IsNullOrWhiteSpace(componentName)) throw new ArgumentOutOfRangeException("componentName");

			List<ComponentReference> refs = new List<ComponentReference>();

			List<Task<IncrementallyTranslatedTemplate>> ttTasks = new List<Task<IncrementallyTranslatedTemplate>>();

			// Checked after argument validation but before any dictionary is read, since the
			// dictionaries are only touched on the UI thread.
			ThrowIfNotUIThread();

			Task<TranslatedComponents> ctTask;
			// A file without a tracker becomes a completed null task, so the single WhenAll below
			// can await every source the same way.
			if (this._componentTrackers.TryGetValue(componentFilePath, out var tracker))
				ctTask = tracker.BackgroundWork;
			else
				ctTask = Task.FromResult((TranslatedComponents)null);

			List<string> templateList = new List<string>();
			foreach (var kvp in this._componentFilepath)
			{
				templateList.Add(kvp.Key);
				if (Util.EqualFilePath(kvp.Value, componentFilePath))
				{
					string templateFilePath = kvp.Key;
					if (this._templateTrackers.TryGetValue(templateFilePath, out var ttTracker))
						ttTasks.Add(ttTracker.BackgroundWork);
				}
			}

			// The database query starts immediately and runs alongside the tracker work;
			// templateList excludes every tracked template, not only those pointing at this
			// component.
			Task<IEnumerable<TemplateToComponentReference>> dbTask = GetTemplateReferencesFromDatabaseAsync(componentFilePath, componentName, columnName, templateList);

			// Once all three have completed, the .Result reads below do not block; a faulted task
			// makes this await throw.
			await Task.WhenAll(ctTask, Task.WhenAll(ttTasks), dbTask);
			// Passed as expandLocs, so each referencing source yields one entry holding all its
			// locations, with field number 0.
			bool usedInTabShowAll = false;

			if (ctTask.Result != null)
			{
				var tcs = ctTask.Result;
				refs.AddRange(GetComponentReferences(tcs, componentFilePath, componentName, columnName, usedInTabShowAll));
			}

			// Templates whose background work produced null are skipped; the rest are ordered by
			// file name alone, ignoring the directory part.
			foreach (var pt in ttTasks.Select(t => t.Result).Where(t => t != null).Select(t=>t.PartiallyTranslatedTemplate).OrderBy(t => Path.GetFileName(t.TemplateContext.FilePath), StringComparer.OrdinalIgnoreCase))
			{
				refs.AddRange(GetTemplateReferences(pt, pt.TemplateContext.FilePath, componentName, columnName, usedInTabShowAll));
			}

			refs.AddRange(dbTask.Result);

			return refs;
		}

		/// <summary>Renames an existing component reference observer, which must be the
		/// same object returned by a previous call to GetComponentReferenceObserver.
		/// After it is renamed, the "old" componentName can be associated with any new observer.</summary>
		/// <exception cref="ArgumentNullException">observer is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">observer does not refer to
		/// an existing observer handed out by this class' GetComponentReferenceObserver.</exception>
		/// <exception cref="InvalidOperationException">Any other errors.</exception>
		public void RenameComponentReferenceObserver(IComponentReferenceObserver observer, string newComponentName)
		{
			if (observer == null) throw new ArgumentNullException("observer");
			// The observer is looked up by its own current file path and name, and must be the
			// very instance stored there with a positive count.
			string componentFilePath = observer.ComponentFilePath;
			string componentName = observer.ComponentName;
			this.ThrowIfNotUIThread();

			if (!this._observers.TryGetValue(componentFilePath, out var dict)) throw new ArgumentOutOfRangeException("observer");
			if (!dict.TryGetValue(componentName, out var o)) throw new ArgumentOutOfRangeException("observer");
			if (o != observer) throw new ArgumentOutOfRangeException("observer");
			if (o.ReferenceCount <= 0) throw new ArgumentOutOfRangeException("observer");

			// Ordinal comparison, so a change of letter case alone still re-keys the entry; an
			// observer already stored under the new name is replaced in the map.
			if (componentName != newComponentName)
			{
				dict.Remove(componentName);
				dict[newComponentName] = o;
				o.ComponentName = newComponentName;
			}
		}

		/// <summary>Releases an existing component reference observer, which must be the
		/// same object returned by a previous call to GetComponentReferenceObserver.</summary>
		/// <exception cref="ArgumentNullException">observer is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">observer does not refer to
		/// an existing observer handed out by this class' GetComponentReferenceObserver.</exception>
		/// <exception cref="InvalidOperationException">Any other errors.</exception>
		public void ReleaseComponentReferenceObserver(IComponentReferenceObserver observer)
		{
			if (observer == null) throw new ArgumentNullException("observer");
			string componentFilePath = observer.ComponentFilePath;
			string componentName = observer.ComponentName;
			this.ThrowIfNotUIThread();

			if (!this._observers.TryGetValue(componentFilePath, out var dict)) throw new ArgumentOutOfRangeException("observer");
			if (!dict.TryGetValue(componentName, out var o)) throw new ArgumentOutOfRangeException("observer");
			if (o != observer) throw new ArgumentOutOfRangeException("observer");
			if (o.ReferenceCount <= 0) throw new ArgumentOutOfRangeException("observer");

			// Releases must balance earlier Get calls; at zero the entry is dropped, and an empty
			// inner map is removed as well so the outer map does not keep stale file paths.
			o.ReferenceCount--;

			if (o.ReferenceCount == 0)
			{
				dict.Remove(componentName);
				if (dict.Count == 0)
					this._observers.Remove(componentFilePath);
			}
		}

		public void AddTemplateTracker(TemplateTracker templateTracker)
		{
			if (templateTracker == null) throw new ArgumentNullException("templateTracker");
			this.ThrowIfNotUIThread();

			string filePath = templateTracker.FilePath;
			// A second tracker for the same path, even with different letter case, is rejected
			// rather than replacing the first.
			if (this._templateTrackers.ContainsKey(filePath)) throw new ArgumentOutOfRangeException("templateTracker");

			this._templateTrackers[filePath] = templateTracker;
			// Subscribing before the initial update means translations produced after registration
			// also reach the observers.
			templateTracker.PropertyChanged += this.TemplateTracker_PropertyChanged;

			// Pushes the current translation right away; a null translation is ignored until a
			// PropertyChanged notification delivers one.
			this.TemplateTrackerUpdated(templateTracker.PartiallyTranslatedTemplate);
		}

		public void RemoveTemplateTracker(TemplateTracker templateTracker)
		{
			if (templateTracker == null) throw new ArgumentNullException("templateTracker");
			this.ThrowIfNotUIThread();

			string filePath = templateTracker.FilePath;
			if (!this._templateTrackers.ContainsKey(filePath))
				throw new ArgumentOutOfRangeException("templateTracker");

			templateTracker.PropertyChanged -= this.TemplateTracker_PropertyChanged;
			this._templateTrackers.Remove(filePath);

			// A template is only in the map after a non-null translation was processed, so a
			// tracker removed before that leaves observers untouched.
			if (this._componentFilepath.TryGetValue(filePath, out var componentFilePath))
			{
				this._componentFilepath.Remove(filePath);

				// Redirect any observers of the old component location to the new component location,
				// since references from this template to the component it was formerly pointing at are no more.
				if (this._observers.ContainsKey(componentFilePath))
				{
					foreach (var kvp in this._observers[componentFilePath])
					{
						var o = kvp.Value;
						// An empty sequence clears this template's live entries from the observer.
						o.UpdateReferencedByTemplate(filePath, Enumerable.Empty<TemplateToComponentReference>());

						// Re-queries with the remaining keys; the removed template is no longer
						// excluded, so references stored for it in the database can return.
						UpdateObserverFromDatabase(o, this._componentFilepath.Keys);
					}
				}
			}
		}

		public void AddComponentTracker(CT componentTracker)
		{
			if (componentTracker == null) throw new ArgumentNullException("componentTracker");
			this.ThrowIfNotUIThread();

			string filePath = componentTracker.FilePath;
			if (this._componentTrackers.ContainsKey(filePath)) throw new ArgumentOutOfRangeException("componentTracker");

			this._componentTrackers[filePath] = componentTracker;
			componentTracker.PropertyChanged += this.ComponentTracker_PropertyChanged;

			// Same as for templates: the current translation is applied at once, and null waits
			// for a later notification.
			this.ComponentTrackerUpdated(componentTracker.TranslatedComponents);
		}

		public void RemoveComponentTracker(CT componentTracker)
		{
			if (componentTracker == null) throw new ArgumentNullException("componentTracker");
			this.ThrowIfNotUIThread();

			string filePath = componentTracker.FilePath;
			if (!this._componentTrackers.ContainsKey(filePath))
				throw new ArgumentOutOfRangeException("componentTracker");

			componentTracker.PropertyChanged -= this.ComponentTracker_PropertyChanged;
			this._componentTrackers.Remove(filePath);
		}

		#endregion

		#region Private Members

		#region Incoming Events

		/// <summary>
		/// Records which component file the template now points at and refreshes the live
		/// references of that file's observers. A template first seen here also triggers a database
		/// re-query, because it must now be excluded from database results.
		/// </summary>
		private void TemplateTrackerUpdated(PartiallyTranslatedTemplate pt)
		{
			this.ThrowIfNotUIThread();
			if (pt != null)
			{
				bool templateFilePathUpdated = false;

				string templateFilePath = pt.TemplateContext.FilePath;
				string componentFilePath = pt.ComponentContext.FilePath;

				if (this._componentFilepath.TryGetValue(templateFilePath, out var value))
				{
					// The template now points at a different component file: the old file's
					// observers lose this template's entries before the map is updated.
					if (!Util.EqualFilePath(componentFilePath, value))
					{
						// Remove redirected observers from the prior location of this template.
						if (this._observers.ContainsKey(value))
						{
							foreach (var kvp in this._observers[value])
							{
								var o = kvp.Value;
								o.UpdateReferencedByTemplate(templateFilePath, Enumerable.Empty<TemplateToComponentReference>());
							}
						}

						this._componentFilepath[templateFilePath] = componentFilePath;
					}
				}
				else
				{
					// First time this template is seen, so database results for affected observers
					// must be refetched with it excluded.
					this._componentFilepath[templateFilePath] = componentFilePath;
					templateFilePathUpdated = true;
				}

				if (this._observers.ContainsKey(componentFilePath))
				{
					// Read once per update and passed as expandLocs to split multi-location
					// references into numbered entries.
					bool usedInTabShowAll = Util.GetHDRegBool("Internal", "Used In Tab Show All", false);
					foreach (var kvp in this._observers[componentFilePath])
					{
						var o = kvp.Value;
						// Replaces, not appends, this template's live entries in each observer of
						// the component file.
						o.UpdateReferencedByTemplate(templateFilePath, GetTemplateReferences(pt, templateFilePath, o.ComponentName, o.ColumnName, usedInTabShowAll));
						if (templateFilePathUpdated)
						{
							UpdateObserverFromDatabase(o, this._componentFilepath.Keys);
						}
					}
				}
			}
		}

		/// <summary>
		/// Recomputes component-to-component references for every observer of the translated file;
		/// a null translation is ignored.
		/// </summary>
		private void ComponentTrackerUpdated(TranslatedComponents tcs)
		{
			this.ThrowIfNotUIThread();
			if (tcs != null)
			{
				string componentFilePath = tcs.ComponentContext.FilePath;
				if (this._observers.ContainsKey(componentFilePath))
				{
					bool usedInTabShowAll = Util.GetHDRegBool("Internal", "Used In Tab Show All", false);
					foreach (var kvp in this._observers[componentFilePath])
					{
						// The inner dictionary key is used as the name;
						// RenameComponentReferenceObserver keeps it equal to o.ComponentName.
						string componentName = kvp.Key;
						var o = kvp.Value;
						o.UpdateReferencedByComponents(GetComponentReferences(tcs, componentFilePath, componentName, o.ColumnName, usedInTabShowAll));
					}
				}
			}
		}

		#endregion

		#region Reference Calculation Rules

		/// <summary>
		/// Collects components that reference componentName, optionally narrowed to one column,
		/// sorted by source name. With expandLocs and more than one location, each location becomes
		/// its own entry numbered from 1; otherwise one entry holds every location with field
		/// number 0.
		/// </summary>
		private static IEnumerable<ComponentToComponentReference> GetComponentReferences(TranslatedComponents tcs, string componentFilePath, string componentName, string columnName, bool expandLocs)
		{
			IEnumerable<CompRefInfo> refs;

			// A variableListType component is handled as a Dialog here so its own items can be
			// filtered out of the results.
			if (tcs.Components.TryGetValue(componentName, out var tc) && tc.Component.CompType == CompType.variableListType)
			{
				// References for a dialog come back including dialog items. Filter those out since they're internal details needed for alias management.
				var itemNames = new HashSet<string>(((Dialog)tc.Component).Items.Select(item => item.Name));
				refs = tcs.GetReferencedBy(componentName).Where(c => !itemNames.Contains(c.Source.Name));
			}
			else
			{
				refs = tcs.GetReferencedBy(componentName);
			}

			Component sourceComponent = tcs.ComponentContext.FindComponent(componentName);
			bool colorKeywordName = false;
			// Column filtering only applies when columnName is a local name of a record component
			// or of a selection variable's built-in set; any other column leaves all references in
			// place.
			if (!string.IsNullOrEmpty(columnName) && sourceComponent != null)    // There shouldn't be nulls but just to be safe
			{
				IRecordComponent rs = sourceComponent as IRecordComponent;
				if (rs != null && rs.IsLocalName(columnName, out _))
					colorKeywordName = true;

				SelectionVariable sv = sourceComponent as SelectionVariable;
				if (sv != null && sv.BuiltIn.IsLocalName(columnName, out _))
					colorKeywordName = true;
			}

			if (colorKeywordName)
			{
				// Keeps only sources that mention the column; their locations are then narrowed to
				// that column below.
				refs = refs.Where(c => c.ContainsColumn(columnName));
			}

			List<ComponentToComponentReference> list = new List<ComponentToComponentReference>();
			foreach (var ci in refs.OrderBy(i => i.Source.Name, StringComparer.OrdinalIgnoreCase))
			{
				Component c = ci.Source;
				// True when a non-dialog component is referenced by the very dialog linked to it.
				bool usedInTabShowAll = sourceComponent != null
				                        && sourceComponent.CompType != CompType.variableListType
				                        && c.CompType == CompType.variableListType
				                        && c == tcs.ComponentContext.FindLinkedDialog(sourceComponent);

				IEnumerable<ParseContext> contextCollection = colorKeywordName ? ci.GetColumnLocations(columnName) : ci.Locations;

				int fieldNumber = 0;
				// Example: a source with three locations and expandLocs true yields three entries
				// numbered 1, 2 and 3; with one location, or expandLocs false, it yields one entry
				// numbered 0.
				if (expandLocs && contextCollection.Count() > 1)
				{
					foreach (var pc in contextCollection)
					{
						fieldNumber++;
						list.Add(new ComponentToComponentReference(componentFilePath, c.Name, c.CompType, usedInTabShowAll, Enumerable.Repeat(pc, 1), fieldNumber));
					}
				}
				else
				{
					list.Add(new ComponentToComponentReference(componentFilePath, c.Name, c.CompType, usedInTabShowAll, contextCollection, fieldNumber));
				}
			}
			return list;
		}

		/// <summary>
		/// Returns up to two groups of references from one template: one from translated template
		/// properties and one from translated template fields, each filtered by column the same way
		/// as component references.
		/// </summary>
		private static IEnumerable<TemplateToComponentReference> GetTemplateReferences(PartiallyTranslatedTemplate pt, string templateFilePath, string componentName, string columnName, bool expandLocs)
		{
			bool colorKeywordName = false;
			var list = new List<TemplateToComponentReference>();
			Component sourceComponent = pt.ComponentContext.FindComponent(componentName);
			if (!string.IsNullOrEmpty(columnName) && sourceComponent != null)    // There shouldn't be nulls but just to be safe
			{
				IRecordComponent rs = sourceComponent as IRecordComponent;
				if (rs != null && rs.IsLocalName(columnName, out _))
					colorKeywordName = true;

				SelectionVariable sv = sourceComponent as SelectionVariable;
				if (sv != null && sv.BuiltIn.IsLocalName(columnName, out _))
					colorKeywordName = true;
			}

			CompRefInfo pp;
			pp = pt.TranslatedTemplateProperties.GetReferencedByEx(componentName);
			// When column filtering applies and this part never mentions the column, the whole
			// part is dropped.
			if (pp != null && colorKeywordName && !pp.ContainsColumn(columnName))
			{
				pp = null;
			}
			if (pp != null)
			{
				IEnumerable<ParseContext> contextCollection = colorKeywordName ? pp.GetColumnLocations(columnName) : pp.Locations;

				int fieldNumber = 0;
				if (expandLocs && contextCollection.Count() > 1)
				{
					foreach (var pc in contextCollection)
					{
						fieldNumber++;
						list.Add(new TemplateToComponentReference(templateFilePath, true, Enumerable.Repeat(pc, 1), fieldNumber));
					}
				}
				else
					list.Add(new TemplateToComponentReference(templateFilePath, true, contextCollection, fieldNumber));
			}

			// The fields part differs from the properties part only in that its locations are
			// expanded to every field sharing the same text.
			pp = pt.TranslatedTemplateFields.GetReferencedByEx(componentName);
			if (pp != null && colorKeywordName && !pp.ContainsColumn(columnName))
			{
				pp = null;
			}
			if (pp != null)
			{
				IEnumerable<ParseContext> contextCollection = colorKeywordName ? pp.GetColumnLocations(columnName) : pp.Locations;

				int fieldNumber = 0;
				// ToList keeps the Count check and the loop below from repeating the expansion and
				// sort.
				contextCollection = ExpandTemplateFieldLocations(pt, contextCollection)
						// Sort by field number.
						.OrderBy(pc => ErrorInfo.GetFieldNumber(pc))
						.ToList();

				if (expandLocs && contextCollection.Count() > 1)
				{
					foreach (var pc in contextCollection)
					{
						fieldNumber++;
						list.Add(new TemplateToComponentReference(templateFilePath, true, Enumerable.Repeat(pc, 1), fieldNumber));
					}
				}
				else
					list.Add(new TemplateToComponentReference(templateFilePath, true, contextCollection, fieldNumber));
			}

			return list;
		}


		/// <summary>
		///	Given a field, find all other instances of this field and convert the <paramref name="locations">collection</paramref>
		///	to refer to each {<see cref="ParseContext"/>} of the references.
		/// </summary>
		/// <param name="pt">The partially translated template.</param>
		/// <param name="locations">Collection of <see cref="ParseContext"/>.</param>
		/// <returns>The same collection of ParseContext's but adjusted for each field referred to.</returns>
		private static IEnumerable<ParseContext> ExpandTemplateFieldLocations(PartiallyTranslatedTemplate pt, IEnumerable<ParseContext> locations)
		{
			// Each text-template location is replaced by one location per field number sharing its
			// field text; graphic-template locations are handled the same way by location string.
			// Example: field text used at fields 2, 5 and 7 with pc at field 5 yields copies for 2
			// and 7 and the original for 5.
			List<ParseContext> tempLocations = new List<ParseContext>();
			foreach (var pc in locations)
			{
				var tpc = pc as TextTmplParseContext;
				if (tpc != null)
				{
					string fieldText = tpc.FieldText;
					int fieldno = ErrorInfo.GetFieldNumber(pc);
					// Without a positive field number or field text there is nothing to match, so
					// the location passes through unchanged.
					if (fieldno > 0 && fieldText != null)
					{
						foreach (int i in pt.GetFieldNumbers(fieldText))
						{
							if (i != fieldno)
							{
								// A deep copy keeps SetFieldNumber from altering the original
								// context, which may still be held elsewhere.
								var newTpc = tpc.DeepCopy() as TextTmplParseContext;
								newTpc.SetFieldNumber(i);
								tempLocations.Add(newTpc);
							}
							else
							{
								tempLocations.Add(pc);
							}
						}
					}
					else
					{
						tempLocations.Add(pc);
					}
				}
				else
				{
					// Graphic templates identify fields by a location string instead of a number,
					// compared ordinally here.
					var gpc = pc as GraphicTmplParseContext;
					if (gpc != null)
					{
						string fieldText = gpc.FieldText;
						string templateLocation = gpc.GetFieldLocation();
						if (templateLocation != null && fieldText != null)
						{
							foreach (string loc in pt.GetFieldLocations(fieldText))
							{
								if (loc != templateLocation)
								{
									var newGpc = gpc.DeepCopy() as GraphicTmplParseContext;
									newGpc.SetFieldLocation(loc);
									tempLocations.Add(newGpc);
								}
								else
								{
									tempLocations.Add(pc);
								}
							}
						}
						else
						{
							tempLocations.Add(pc);
						}
					}
					else
					{
						// Any other kind of context passes through unchanged.
						tempLocations.Add(pc);
					}
				}
			}
			return tempLocations;
		}
		#endregion

		#region Event Handlers

		private void TemplateTracker_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			TemplateTracker o = sender as TemplateTracker;
			this.ThrowIfNotUIThread();
			// Only changes to the PartiallyTranslatedTemplate property matter; other notifications
			// are ignored.
			if (o != null && e.PropertyName == "PartiallyTranslatedTemplate")
			{
				this.TemplateTrackerUpdated(o.PartiallyTranslatedTemplate);
			}
		}

		private void ComponentTracker_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			CT o = sender as CT;
			this.ThrowIfNotUIThread();
			// Only changes to the TranslatedComponents property trigger recomputation.
			if (o != null && e.PropertyName == "TranslatedComponents")
			{
				this.ComponentTrackerUpdated(o.TranslatedComponents);
			}
		}

		#endregion

		#region Database tabulated references

		private async Task<IEnumerable<TemplateToComponentReference>> GetTemplateReferencesFromDatabaseAsync(
			string componentFilePath, string componentName, string columnName, IEnumerable<string> excludedTemplates)
		{
			// Templates in excludedTemplates are left out of the query; the default token means
			// the query cannot be cancelled.
			var trefs = await this._dataBaseAccess.GetTemplateToComponentReferencesAsync(componentFilePath, componentName, excludedTemplates, default(System.Threading.CancellationToken));
			return trefs.OrderBy(tr => tr.FileName, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Fire-and-forget: callers do not wait, and any exception from the query or the dispatch
		/// is logged instead of propagating.
		/// </summary>
		private async void UpdateObserverFromDatabase(ComponentReferenceObserver observer, IEnumerable<string> excludedTemplates)
		{
			// Simple fire and forget with logging.
			try
			{
				await UpdateObserverFromDatabaseAsync(observer, excludedTemplates);
			}
			catch (Exception exception)
			{
				Logger.Log.Exception(exception);
			}
		}

		private async Task UpdateObserverFromDatabaseAsync(ComponentReferenceObserver observer, IEnumerable<string> excludedTemplates)
		{
			var trefs = await this.GetTemplateReferencesFromDatabaseAsync(observer.ComponentFilePath, observer.ComponentName, observer.ColumnName, excludedTemplates);

			// The continuation after the await may run on another thread, so the observer is only
			// updated on the UI thread.
			if (!IsUIThread())
			{
				await this._uiDispatcher.InvokeAsync(() =>
				{
					observer.UpdateReferencedByTemplatesFromDatabase(trefs);
				});
			}
			else
			{
				observer.UpdateReferencedByTemplatesFromDatabase(trefs);
			}
		}


		/// <summary>
		/// Refreshes the database-sourced part of every observer whose component file was affected,
		/// still excluding all live templates.
		/// </summary>
		private void DataBaseAccess_TemplatesUpdated(Common.EventArgs.ComponentReferenceManagerTemplatesUpdatedArg e)
		{
			this.ThrowIfNotUIThread();

			// Distinct makes a component file affected by several templates in one event get
			// refreshed only once.
			foreach (string filePath in e.UpdatedTemplates.SelectMany(tu => tu.EffectedComponentFilePaths).Distinct())
			{
				if (this._observers.ContainsKey(filePath))
				{
					foreach (var kvp in this._observers[filePath])
					{
						var o = kvp.Value;
						this.UpdateObserverFromDatabase(o, this._componentFilepath.Keys);
					}
				}
			}
		}

		/// <summary>
		/// The database may raise this event on any thread; off the UI thread the work is queued on
		/// the dispatcher and not awaited.
		/// </summary>
		private void DataBaseAccess_TemplatesUpdated(object sender, Common.EventArgs.ComponentReferenceManagerTemplatesUpdatedArg e)
		{
			if (!IsUIThread())
			{
				this._uiDispatcher.InvokeAsync(() =>
				{
					this.DataBaseAccess_TemplatesUpdated(e);
				});
			}
			else
			{
				this.DataBaseAccess_TemplatesUpdated(e);
			}
		}
		#endregion
		#endregion

		#region Protected Members

		protected bool IsUIThread()
		{
			// Compares against the thread that constructed the manager, not against the
			// dispatcher's own thread.
			return this._tid == System.Threading.Thread.CurrentThread.ManagedThreadId;
		}

		protected void ThrowIfNotUIThread()
		{
			if (!this.IsUIThread())
				throw new InvalidOperationException("This function must be called from the UI thread.");
		}

		#endregion
	}
}
