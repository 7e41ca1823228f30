/*
 * Keeps one observable, ordered list of references to a component, merged from three sources:
 * direct component references, per-template references keyed by template file name, and references
 * loaded from the database. Each Update method replaces one source's list and rebuilds the merged
 * view only when that list has changed. The rebuild edits the existing collection in place rather
 * than replacing it. All update calls must come from the thread that constructed the object, which
 * is checked on entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Views.Developer
{
	class ComponentReferenceObserver : IComponentReferenceObserver
	{
		public ComponentReferenceObserver(string componentFilePath, string componentName, string columnName = null)
		{
			ReferenceCount = 1;
			ComponentFilePath = componentFilePath;
			ComponentName = componentName;
			ColumnName = columnName;
			ComponentReferences = new ObservableCollection<ComponentReference>();
		}

		public int ReferenceCount { get; set; }

		public string ComponentFilePath { get; }

		public string ComponentName { get; set; }

		public string ColumnName { get; }

		public ObservableCollection<ComponentReference> ComponentReferences { get; }

		public void UpdateReferencedByComponents(IEnumerable<ComponentToComponentReference> componentReferences)
		{
			if (componentReferences == null)
				throw new ArgumentNullException(nameof(componentReferences));

			ThrowIfNotUIThread();

			ReadOnlyList<ComponentReference> newRefs = new ReadOnlyList<ComponentReference>(componentReferences);
			// The new list is compared with the stored one using ReadOnlyList's inequality
			// operator, so an unchanged source triggers no rebuild.
			if (_componentReferences != newRefs)
			{
				_componentReferences = newRefs;
				UpdateReferences();
			}
		}

		public void UpdateReferencedByTemplate(string templateFilePath, IEnumerable<TemplateToComponentReference> templateReferences)
		{
			if (templateFilePath == null)
				throw new ArgumentNullException(nameof(templateFilePath));
			if (templateReferences == null)
				throw new ArgumentNullException(nameof(templateReferences));

			ThrowIfNotUIThread();

			// Templates are keyed by file name alone, compared case-insensitively, so two paths in
			// different folders with the same file name share one entry.
			string templFileName = Path.GetFileName(templateFilePath);

			ReadOnlyList<ComponentReference> refs = new ReadOnlyList<ComponentReference>(templateReferences);

			ReadOnlyList<ComponentReference> value;
			if (_templateReferences.TryGetValue(templFileName, out value))
			{
				if (value != refs)
				{
					// An empty list removes the entry rather than storing it, so the dictionary
					// holds only templates that reference the component.
					if (refs.Count > 0)
						_templateReferences[templFileName] = refs;
					else
						_templateReferences.Remove(templFileName);
					UpdateReferences();
				}
			}
			else
			{
				if (refs.Count > 0)
				{
					_templateReferences[templFileName] = refs;
					UpdateReferences();
				}
			}
		}

		public void UpdateReferencedByTemplatesFromDatabase(IEnumerable<TemplateToComponentReference> templateReferences)
		{
			if (templateReferences == null)
				throw new ArgumentNullException(nameof(templateReferences));

			ThrowIfNotUIThread();

			ReadOnlyList<ComponentReference> newRefs = new ReadOnlyList<ComponentReference>(templateReferences);
			if (_templateReferencesDB != newRefs)
			{
				_templateReferencesDB = newRefs;
				UpdateReferences();
			}
		}

		private void UpdateReferences()
		{
			// Merged order is component references, then template references in ascending
			// file-name order from the sorted dictionary, then database references.
			UpdateReferences(_componentReferences.Concat(_templateReferences.Values.SelectMany(i => i)).Concat(_templateReferencesDB));
		}

		/// <summary>
		/// Patches ComponentReferences toward the target sequence instead of clearing it. On a
		/// mismatch, the current item is dropped if the next item matches; otherwise the slot is
		/// overwritten. Leftover items are then trimmed from the end. Example: [A,B,C] to [B,C]
		/// removes A at index 0, after which C matches. [A,C] to [A,B,C] overwrites C with B, then
		/// appends C.
		/// </summary>
		private void UpdateReferences(IEnumerable<ComponentReference> componentReferences)
		{
			int i = 0;
			foreach (ComponentReference r in componentReferences)
			{
				if (i < ComponentReferences.Count)
				{
					if (r != ComponentReferences[i])
					{
						if (i + 1 < ComponentReferences.Count && r == ComponentReferences[i + 1])
							ComponentReferences.RemoveAt(i);
						else
							ComponentReferences[i] = r;
					}
				}
				else
					ComponentReferences.Add(r);
				i++;
			}
			while (i < ComponentReferences.Count)
				ComponentReferences.RemoveAt(ComponentReferences.Count - 1);
		}

		[Conditional("DEBUG")]
		void Log(string msg)
		{
		}

		bool IsUIThread()
		{
			return _tid == Thread.CurrentThread.ManagedThreadId;
		}

		void ThrowIfNotUIThread()
		{
			if (IsUIThread() == false)
				throw new InvalidOperationException("This function must be called from the UI thread.");
		}

		ReadOnlyList<ComponentReference> _componentReferences = ReadOnlyList<ComponentReference>.Empty;
		SortedDictionary<string, ReadOnlyList<ComponentReference>> _templateReferences = new SortedDictionary<string, ReadOnlyList<ComponentReference>>(StringComparer.OrdinalIgnoreCase);
		ReadOnlyList<ComponentReference> _templateReferencesDB = ReadOnlyList<ComponentReference>.Empty;
		/// <summary>
		/// Captured on the constructing thread, so the object must be created on the thread that
		/// later calls the Update methods.
		/// </summary>
		readonly int _tid = Thread.CurrentThread.ManagedThreadId;
	}
}
