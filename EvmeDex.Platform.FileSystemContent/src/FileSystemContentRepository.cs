/*
 * Implements IContentRepository for templates and component files kept in ordinary folders.
 * Component repositories and repository contexts are handed out and released through two caches
 * built with this instance; the caches track how many holders each entry has, and this class
 * mostly forwards to them. A template context is assembled by reading the template's configuration
 * file and opening its primary or pointed-to component file. Every shared component file listed in
 * that file's preferences is then opened read-only. Lock files, template properties, removal and
 * edit checks work directly on the file system, and Dispose tears down both caches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using ComponentCollection = EvmeDex.Platform.Components.ComponentCollection;

namespace EvmeDex.Platform.FileSystemContent
{
	/// <summary>
	/// The content repository of a workspace kept in plain folders: component (.cmp) files, template configuration
	/// files and lock files on disk, with the opened repositories and contexts shared through reference-counted caches.
	/// </summary>
	public sealed class FileSystemContentRepository : IContentRepository
	{
		private readonly FileSystemComponentRepositoryCache _componentRepositoryCache;
		private readonly ComponentRepositoryContextCache _componentRepositoryContextCache;
		/// <summary>
		/// Lock files created through this instance, compared case-insensitively; every access
		/// locks the list itself.
		/// </summary>
		private readonly List<string> _lockFilePaths = new List<string>();
		private bool _disposed;

		public FileSystemContentRepository()
		{
			// Both caches are given this instance, and Dispose disposes them together.
			_componentRepositoryCache = new FileSystemComponentRepositoryCache(this);
			_componentRepositoryContextCache = new ComponentRepositoryContextCache(this);
		}

		#region IComponentRepository Management

		public IComponentRepository TryGetComponentRepository(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
			=> _componentRepositoryCache.TryGetComponentRepository(componentFilePath, accessMode, componentCollectionMode);

		public async Task<IComponentRepository> TryGetComponentRepositoryAsync(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
			=> await _componentRepositoryCache.TryGetComponentRepositoryAsync(componentFilePath, accessMode, componentCollectionMode).ConfigureAwait(false);

		public IComponentRepository GetComponentRepository(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
			=> _componentRepositoryCache.GetComponentRepository(componentFilePath, accessMode, componentCollectionMode);

		public async Task<IComponentRepository> GetComponentRepositoryAsync(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
			=> await _componentRepositoryCache.GetComponentRepositoryAsync(componentFilePath, accessMode, componentCollectionMode).ConfigureAwait(false);

		/// <summary>
		/// Casts to FileSystemComponentRepository, so releasing a repository of any other type
		/// throws InvalidCastException.
		/// </summary>
		public void ReleaseComponentRepository(IComponentRepository componentRepository)
			=> _componentRepositoryCache.ReleaseComponentRepository((FileSystemComponentRepository)componentRepository);

		public int GetComponentRepositoryReferenceCount(IComponentRepository componentRepository)
			=> _componentRepositoryCache.GetComponentRepositoryReferenceCount((FileSystemComponentRepository)componentRepository);

		#endregion

		#region IComponentRepository Creation

		public void CreateComponentRepository(string componentFilePath)
		{
			// Builds the same default collection that ReadCollection makes for a missing file,
			// with built-in components and initial template preferences. It writes the collection
			// at once, without going through the cache.
			var collection = new ComponentCollection();
			collection.SetBuiltInComponents(FileType.ComponentFile);
			collection.SetInitialTemplatePrefs(FileType.ComponentFile);
			ComponentXmlSerializer.SerializeComponentCollection(componentFilePath, collection);
		}

		public Task CreateComponentRepositoryAsync(string componentFilePath)
		{
			// Runs the synchronous creation on a thread-pool thread.
			return Task.Run(() => CreateComponentRepository(componentFilePath));
		}

		public Task CreateComponentRepositoryAsync(string templateFilePath, TemplateProperties templateProperties)
		{
			// The file name comes from GetComponentFilePath, so a template whose properties point
			// to another component file creates that file in the template's folder.
			return CreateComponentRepositoryAsync(GetComponentFilePath(templateFilePath, templateProperties));
		}

		#endregion

		#region IComponentRepositoryContext Management

		public IComponentRepositoryContext TryGetComponentRepositoryContext(string componentFilePath, AccessMode accessMode)
			=> _componentRepositoryContextCache.TryGetComponentRepositoryContext(componentFilePath, accessMode);

		public Task<IComponentRepositoryContext> TryGetComponentRepositoryContextAsync(string componentFilePath, AccessMode accessMode)
			=> _componentRepositoryContextCache.TryGetComponentRepositoryContextAsync(componentFilePath, accessMode);

		public IComponentRepositoryContext GetComponentRepositoryContext(string componentFilePath, AccessMode accessMode)
			=> _componentRepositoryContextCache.GetComponentRepositoryContext(componentFilePath, accessMode);

		public Task<IComponentRepositoryContext> GetComponentRepositoryContextAsync(string componentFilePath, AccessMode accessMode)
			=> _componentRepositoryContextCache.GetComponentRepositoryContextAsync(componentFilePath, accessMode);

		public void ReleaseComponentRepositoryContext(IComponentRepositoryContext componentRepositoryContext)
			=> _componentRepositoryContextCache.ReleaseComponentRepositoryContext(componentRepositoryContext);

		public int GetComponentRepositoryContextReferenceCount(IComponentRepositoryContext componentRepositoryContext)
			=> _componentRepositoryContextCache.GetComponentRepositoryContextReferenceCount(componentRepositoryContext);

		#endregion

		#region ITemplateRepositoryContext Management

		/// <summary>
		/// A template's components are in the component file its properties point to, else in the .cmp file beside it.
		/// </summary>
		private static string GetComponentFilePath(string templateFilePath, TemplateProperties templateProperties)
		{
			// Example: template Templates\Lease.docx with no PointedToCmp gives
			// Templates\Lease.cmp. With PointedToCmp "Other\Base.xml" only the bare name is kept,
			// giving Templates\Base.cmp. Null properties count as having no pointer.
			string pointedToCmp = templateProperties?.PointedToCmp;
			if (string.IsNullOrEmpty(pointedToCmp))
				return Path.ChangeExtension(templateFilePath, ".cmp");
			return Path.Combine(Path.GetDirectoryName(templateFilePath), Path.GetFileNameWithoutExtension(pointedToCmp) + ".cmp");
		}

		public ITemplateRepositoryContext GetTemplateRepositoryContext(string templateFilePath, AccessMode accessMode)
		{
			TemplateProperties templateProperties = ReadTemplateProperties(templateFilePath);
			// Primary when the template uses its own component file, PointedTo when its properties
			// name another one; the mode goes to the cache along with the path.
			ComponentCollectionMode mode = string.IsNullOrEmpty(templateProperties?.PointedToCmp) ? ComponentCollectionMode.Primary : ComponentCollectionMode.PointedTo;
			IComponentRepository repository = GetComponentRepository(GetComponentFilePath(templateFilePath, templateProperties), accessMode, mode);
			string folder = Path.GetDirectoryName(templateFilePath);
			// Each name in the opened file's SharedCmp preference becomes a .cmp file in the
			// template's folder, opened ReadOnly in Shared mode. The main repository has to be
			// opened first because its preferences supply this list.
			var sharedRepositories = repository.ComponentCollection.Preferences.SharedCmp
				.Select(fp => GetComponentRepository(Path.Combine(folder, Path.GetFileNameWithoutExtension(fp) + ".cmp"), AccessMode.ReadOnly, ComponentCollectionMode.Shared))
				.ToList();
			// The context gets the properties, which may be null, together with the main and
			// shared repositories.
			return new TemplateRepositoryContext(this, templateFilePath, accessMode, templateProperties, repository, sharedRepositories);
		}

		public Task<ITemplateRepositoryContext> GetTemplateRepositoryContextAsync(string templateFilePath, AccessMode accessMode)
		{
			// Does the whole synchronous assembly, including the file reads, on a thread-pool
			// thread.
			return Task.Run(() => GetTemplateRepositoryContext(templateFilePath, accessMode));
		}

		/// <summary>
		/// The template's configuration file, or null for a template that has none (its properties then come from its component file).
		/// </summary>
		private static TemplateProperties ReadTemplateProperties(string templateFilePath)
		{
			string configFilePath = Util.GetTemplateConfigFilePath(templateFilePath);
			return File.Exists(configFilePath) ? TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(configFilePath) : null;
		}

		public Task CreateTemplatePropertiesAsync(string templateFilePath, TemplateProperties templateProperties)
		{
			// Writes the same configuration file in the same way as SaveTemplatePropertiesAsync.
			return TemplatePropertiesXmlSerializer.SerializeTemplatePropertiesAsync(Util.GetTemplateConfigFilePath(templateFilePath), templateProperties);
		}

		public Task<TemplateProperties> GetTemplatePropertiesAsync(string templateFilePath, AccessMode accessMode)
		{
			return TemplatePropertiesXmlSerializer.DeserializeTemplatePropertiesAsync(Util.GetTemplateConfigFilePath(templateFilePath));
		}

		public Task SaveTemplatePropertiesAsync(string templateFilePath, TemplateProperties templateProperties)
		{
			return TemplatePropertiesXmlSerializer.SerializeTemplatePropertiesAsync(Util.GetTemplateConfigFilePath(templateFilePath), templateProperties);
		}

		public void SaveTemplateProperties(string templateFilePath, TemplateProperties templateProperties)
		{
			TemplatePropertiesXmlSerializer.SerializeTemplateProperties(Util.GetTemplateConfigFilePath(templateFilePath), templateProperties);
		}

		#endregion

		#region Lockfile Creation/Deletion/Discovery

		public void CreateLockFile(string filePath)
		{
			// Writes an empty file, replacing any content already at the path, before recording
			// the path; if the write throws, nothing is recorded.
			File.WriteAllText(filePath, string.Empty);
			lock (_lockFilePaths) {
				// A path that differs only in letter case is recorded once.
				if (!_lockFilePaths.Contains(filePath, StringComparer.OrdinalIgnoreCase))
					_lockFilePaths.Add(filePath);
			}
		}

		public void DeleteLockFile(string filePath)
		{
			// A missing file is not an error, and the path is forgotten either way, matched
			// case-insensitively.
			if (File.Exists(filePath))
				File.Delete(filePath);
			lock (_lockFilePaths)
				_lockFilePaths.RemoveAll(p => string.Equals(p, filePath, StringComparison.OrdinalIgnoreCase));
		}

		public IList<string> GetLockFilePaths()
		{
			// Returns a copy made under the lock, so callers can enumerate it while other threads
			// add or remove paths.
			lock (_lockFilePaths)
				return _lockFilePaths.ToList();
		}

		#endregion

		#region Removing

		public Task RemoveItemAsync(string itemFilePath, string nameMangle)
		{
			// The name mangle belongs to source-controlled repositories; a plain folder moves the file to the recycle bin.
			return Task.Run(() => {
				// Nothing happens when the file does not exist. Otherwise the Visual Basic file
				// API sends it to the recycle bin and shows only error dialogs.
				if (File.Exists(itemFilePath))
					Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(itemFilePath, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
			});
		}

		#endregion

		#region Content Management

		/// <summary>
		/// A file on disk can be edited unless it is marked read-only.
		/// </summary>
		public bool CheckoutForEdit(string filePath)
		{
			// A path with no file returns true; an existing file is editable when its ReadOnly
			// attribute is clear.
			return !File.Exists(filePath) || (File.GetAttributes(filePath) & FileAttributes.ReadOnly) == 0;
		}

		public Task<bool> CheckoutForEditAsync(string filePath)
		{
			// Runs the check on the calling thread and returns an already completed task.
			return Task.FromResult(CheckoutForEdit(filePath));
		}

		#endregion

		#region Status

		/// <summary>
		/// Plain folders have no source-control status to show.
		/// </summary>
		public void ShowStatus()
		{
		}

		#endregion

		public void Dispose()
		{
			// Disposes the context cache before the component repository cache; a second call does
			// nothing.
			if (!_disposed) {
				_disposed = true;
				_componentRepositoryContextCache.Dispose();
				_componentRepositoryCache.Dispose();
			}
		}
	}
}
