/*
 * Caches component repository contexts by file path, with one dictionary per access mode, and
 * hands them out under a reference count. Get and GetAsync load a context through the content
 * repository on a miss and store it with a count of 1; each later hit, and each Try hit, adds one.
 * ReleaseComponentRepositoryContext takes one count away and, at the last one, removes the entry
 * and closes the context, so each get or try hit needs one matching release. Entries whose load
 * task faulted or was canceled are dropped on the next lookup, and Dispose closes the completed
 * contexts that remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Content
{
	/// <summary>
	/// No locks are taken around the dictionaries or the reference counts.
	/// </summary>
	public class ComponentRepositoryContextCache : IDisposable
	{
		/// <summary>
		/// Supplies the primary and shared component repositories, and takes back the shared ones
		/// when a load fails.
		/// </summary>
		private readonly IContentRepository _contentRepository;
		private bool _disposed;

		public ComponentRepositoryContextCache(IContentRepository contentRepository)
		{
			_contentRepository = contentRepository ?? throw new ArgumentNullException("contentRepository");
		}

		/// <summary>
		/// Builds a new, uncached context: opens the primary repository in the requested mode and,
		/// for a file version of 12 or more, also opens its shared repositories read-only.
		/// GetComponentRepositoryContext calls it on a cache miss.
		/// </summary>
		protected IComponentRepositoryContext LoadComponentRepositoryContext(string componentFilePath, AccessMode accessMode)
		{
			ThrowIfDisposed();

			if (String.IsNullOrEmpty(componentFilePath))
				throw new ArgumentNullException("componentFilePath");


			var primaryComponentRepository = _contentRepository.GetComponentRepository(
				componentFilePath,
				accessMode,
				ComponentCollectionMode.Primary);

			// Files with a version below 12 get a context with no shared repositories, and no
			// builder is created.
			if (primaryComponentRepository.ComponentCollection.FileVersion < 12)
				return new ComponentRepositoryContext(_contentRepository, primaryComponentRepository, accessMode);

			// The first lambda gives a repository's SharedCmp names, or none when its version is
			// below 12; the second lambda opens a named file read-only in Shared mode.
			var sharedComponentCollectionsBuilder = new SharedComponentCollectionsBuilder<IComponentRepository>(
				primaryComponentRepository,
				componentFilePath,
				r => r.ComponentCollection.FileVersion < 12 ? new string[0] : r.Preferences.SharedCmp,
				fn => _contentRepository.GetComponentRepository(fn, AccessMode.ReadOnly, ComponentCollectionMode.Shared));

			// ToList enumerates the builder fully before HasErrors is read.
			List<IComponentRepository> sharedComponentRepositories = sharedComponentCollectionsBuilder.ToList();

			// On any error, each shared repository already collected goes back to the content
			// repository before the exception is thrown.
			if (sharedComponentCollectionsBuilder.HasErrors)
			{
				foreach (IComponentRepository componentRepository in sharedComponentRepositories)
					_contentRepository.ReleaseComponentRepository(componentRepository);

				throw new Exception(sharedComponentCollectionsBuilder.AllErrors);
			}

			return new ComponentRepositoryContext(_contentRepository, primaryComponentRepository, accessMode, sharedComponentRepositories);
		}

		/// <summary>
		/// Follows the same steps as LoadComponentRepositoryContext but awaits the primary
		/// repository, while shared repositories still open through the synchronous call. Because
		/// the method is async, argument and disposed checks reach the caller as a faulted task
		/// rather than a direct throw.
		/// </summary>
		protected async Task<IComponentRepositoryContext> LoadComponentRepositoryContextAsync(string componentFilePath, AccessMode accessMode)
		{
			ThrowIfDisposed();

			if (String.IsNullOrEmpty(componentFilePath))
				throw new ArgumentNullException("componentFilePath");

			var primaryComponentRepository = await _contentRepository.GetComponentRepositoryAsync(
				componentFilePath,
				accessMode,
				ComponentCollectionMode.Primary);

			if (primaryComponentRepository.ComponentCollection.FileVersion < 12)
				return new ComponentRepositoryContext(_contentRepository, primaryComponentRepository, accessMode);

			var sharedComponentCollectionsBuilder = new SharedComponentCollectionsBuilder<IComponentRepository>(
				primaryComponentRepository,
				componentFilePath,
				r => r.ComponentCollection.FileVersion < 12 ? new string[0] : r.Preferences.SharedCmp,
				fn => _contentRepository.GetComponentRepository(fn, AccessMode.ReadOnly, ComponentCollectionMode.Shared));

			List<IComponentRepository> sharedComponentRepositories = sharedComponentCollectionsBuilder.ToList();

			if (sharedComponentCollectionsBuilder.HasErrors)
			{
				foreach (IComponentRepository componentRepository in sharedComponentRepositories)
					_contentRepository.ReleaseComponentRepository(componentRepository);

				throw new Exception(sharedComponentCollectionsBuilder.AllErrors);
			}

			return new ComponentRepositoryContext(_contentRepository, primaryComponentRepository, accessMode, sharedComponentRepositories);
		}

		/// <summary>
		/// Holds one cached load: its task, which is already completed for synchronous loads, the
		/// mode it was cached under, and the number of references callers hold.
		/// </summary>
		private sealed class CacheEntry
		{
			internal CacheEntry(Task<IComponentRepositoryContext> componentRepositoryContextTask, AccessMode accessMode)
			{
				ComponentRepositoryContextTask = componentRepositoryContextTask;
				AccessMode = accessMode;
				// The caller that creates the entry owns the first reference.
				ReferenceCount = 1;
			}

			internal Task<IComponentRepositoryContext> ComponentRepositoryContextTask { get; private set; }
			internal AccessMode AccessMode { get; private set; }
			internal int ReferenceCount { get; set; }
		}

		// read-write and read-only component repositories are cached separately;
		// this is critical because the same component file can have multiple access modes
		// and we cannot return a read-only object when a read-write object is requested

		private readonly Dictionary<string, CacheEntry> _readWriteCache = new Dictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, CacheEntry> _readOnlyCache = new Dictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Any mode other than ReadWrite maps to the read-only cache.
		/// </summary>
		private Dictionary<string, CacheEntry> GetCache(AccessMode accessMode)
		{
			return accessMode == AccessMode.ReadWrite ? _readWriteCache : _readOnlyCache;
		}

		/// <summary>
		/// Checks the cache without loading anything. It returns the context and adds a reference
		/// only when the load has completed; a pending load gives null and stays cached, and a
		/// faulted or canceled one is evicted and also gives null.
		/// </summary>
		public IComponentRepositoryContext TryGetComponentRepositoryContext(string componentFilePath, AccessMode accessMode)
		{
			ThrowIfDisposed();

			if (String.IsNullOrEmpty(componentFilePath))
				throw new ArgumentNullException("componentFilePath");

			var cache = GetCache(accessMode);

			CacheEntry cacheEntry;
			if (cache.TryGetValue(componentFilePath, out cacheEntry))
			{
				if (cacheEntry.ComponentRepositoryContextTask.IsFaulted || cacheEntry.ComponentRepositoryContextTask.IsCanceled)
					cache.Remove(componentFilePath);
				else if (cacheEntry.ComponentRepositoryContextTask.IsCompleted)
				{
					++cacheEntry.ReferenceCount;
					return cacheEntry.ComponentRepositoryContextTask.Result;
				}
				// else task hasn't completed, so just tell the caller we don't have it
				// don't remove it because we're just peeking
			}

			return null;
		}

		/// <summary>
		/// Unlike the synchronous peek, this returns a pending task as well and counts it as a
		/// reference before it completes. A miss gives a completed task with a null result, not a
		/// null task.
		/// </summary>
		public Task<IComponentRepositoryContext> TryGetComponentRepositoryContextAsync(string componentFilePath, AccessMode accessMode)
		{
			ThrowIfDisposed();

			if (String.IsNullOrEmpty(componentFilePath))
				throw new ArgumentNullException("componentFilePath");

			var cache = GetCache(accessMode);

			CacheEntry cacheEntry;
			if (cache.TryGetValue(componentFilePath, out cacheEntry))
			{
				if (cacheEntry.ComponentRepositoryContextTask.IsFaulted || cacheEntry.ComponentRepositoryContextTask.IsCanceled)
					cache.Remove(componentFilePath);
				else
				{
					++cacheEntry.ReferenceCount;
					return cacheEntry.ComponentRepositoryContextTask;
				}
			}

			return Task.FromResult<IComponentRepositoryContext>(null);
		}

		/// <summary>
		/// Returns a cached completed context with one more reference, or loads and caches a new
		/// one with a count of 1. If an async load for the same path and mode is still running, it
		/// throws instead of blocking on that task.
		/// </summary>
		public IComponentRepositoryContext GetComponentRepositoryContext(string componentFilePath, AccessMode accessMode)
		{
			ThrowIfDisposed();

			if (String.IsNullOrEmpty(componentFilePath))
				throw new ArgumentNullException("componentFilePath");

			var cache = GetCache(accessMode);

			CacheEntry cacheEntry;
			if (cache.TryGetValue(componentFilePath, out cacheEntry))
			{
				if (cacheEntry.ComponentRepositoryContextTask.IsFaulted || cacheEntry.ComponentRepositoryContextTask.IsCanceled)
					cache.Remove(componentFilePath);
				else
				{
					if (cacheEntry.ComponentRepositoryContextTask.IsCompleted)
					{
						++cacheEntry.ReferenceCount;
						return cacheEntry.ComponentRepositoryContextTask.Result;
					}
					else
					{
						throw new InvalidOperationException(String.Format(
							"Attempt to load the component repository context '{0}' with access mode {1} synchronously that is already beeing read asynchronously.",
							componentFilePath,
							accessMode));
					}
				}
			}

			// An exception from loading propagates before any entry is added, so a failed
			// synchronous load leaves nothing cached.
			IComponentRepositoryContext componentRepositoryContext = LoadComponentRepositoryContext(componentFilePath, accessMode);

			cacheEntry = new CacheEntry(Task.FromResult(componentRepositoryContext), accessMode);
			cache.Add(componentFilePath, cacheEntry);

			return componentRepositoryContext;
		}

		/// <summary>
		/// The task goes into the cache before it completes, so later calls for the same path and
		/// mode share it, and each call adds a reference. Example: two calls made before the load
		/// finishes leave the count at 2, and two releases after it completes are needed to close
		/// the context.
		/// </summary>
		public Task<IComponentRepositoryContext> GetComponentRepositoryContextAsync(string componentFilePath, AccessMode accessMode)
		{
			ThrowIfDisposed();

			if (String.IsNullOrEmpty(componentFilePath))
				throw new ArgumentNullException("componentFilePath");

			var cache = GetCache(accessMode);

			CacheEntry cacheEntry;
			if (cache.TryGetValue(componentFilePath, out cacheEntry))
			{
				if (cacheEntry.ComponentRepositoryContextTask.IsFaulted || cacheEntry.ComponentRepositoryContextTask.IsCanceled)
					cache.Remove(componentFilePath);
				else
				{
					++cacheEntry.ReferenceCount;
					return cacheEntry.ComponentRepositoryContextTask;
				}
			}

			// The task is not awaited here. A failure shows up as a faulted task that stays cached
			// until the next lookup evicts it.
			Task<IComponentRepositoryContext> componentRepositoryContextTask = LoadComponentRepositoryContextAsync(componentFilePath, accessMode);

			cacheEntry = new CacheEntry(componentRepositoryContextTask, accessMode);
			cache.Add(componentFilePath, cacheEntry);

			return componentRepositoryContextTask;
		}

		/// <summary>
		/// Finds the entry through the context's own FilePath and AccessMode, so both must still
		/// match the key it was cached under. Example: with a count of 2, one release leaves 1, and
		/// the next release removes the entry and closes the context.
		/// </summary>
		public void ReleaseComponentRepositoryContext(IComponentRepositoryContext componentRepositoryContext)
		{
			ThrowIfDisposed();

			string componentFilePath = componentRepositoryContext.FilePath;

			var cache = GetCache(componentRepositoryContext.AccessMode);

			CacheEntry cacheEntry;
			if (!cache.TryGetValue(componentFilePath, out cacheEntry))
				throw new InvalidOperationException(String.Format("Attempt to release a reference to a component repository context that is not in the component repository context cache. The repository context '{0}' cannot have a reference released for it.", componentFilePath));
			else
			{
				if (cacheEntry.ReferenceCount > 1)
					--cacheEntry.ReferenceCount;
				else if (!cacheEntry.ComponentRepositoryContextTask.IsCompleted &&
						 !cacheEntry.ComponentRepositoryContextTask.IsCanceled &&
						 !cacheEntry.ComponentRepositoryContextTask.IsFaulted)
				{
					// Releasing the last reference to a pending load is refused, because removing
					// the entry now would drop it while the load is still running.
					throw new InvalidOperationException(String.Format("Attempt to release a reference to a component repository context that has not been awaited. The repository context '{0}' cannot have a reference to it released.", componentFilePath));
				}
				else
				{
					// The entry leaves the cache before Close, so a later get for this path loads
					// a new context.
					cache.Remove(componentFilePath);

					if (cacheEntry.ComponentRepositoryContextTask.IsCompleted)
						cacheEntry.ComponentRepositoryContextTask.Result.Close();
				}
			}
		}

		/// <summary>
		/// Gives 0 for a context no longer in the cache, for example after its last release, and
		/// otherwise its current count.
		/// </summary>
		public int GetComponentRepositoryContextReferenceCount(IComponentRepositoryContext componentRepositoryContext)
		{
			ThrowIfDisposed();

			string componentFilePath = componentRepositoryContext.FilePath;

			var cache = GetCache(componentRepositoryContext.AccessMode);

			CacheEntry cacheEntry;
			if (!cache.TryGetValue(componentFilePath, out cacheEntry))
				return 0;
			else
				return cacheEntry.ReferenceCount;
		}

		/// <summary>
		/// Takes the path and mode directly instead of a context object.
		/// </summary>
		public int GetComponentRepositoryContextReferenceCount(string componentFilePath, AccessMode accessMode)
		{
			ThrowIfDisposed();

			CacheEntry cacheEntry;
			if (!GetCache(accessMode).TryGetValue(componentFilePath, out cacheEntry))
				return 0;
			else
				return cacheEntry.ReferenceCount;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Closes each completed, non-faulted context in both caches once, whatever its reference
		/// count, and then empties both caches; pending tasks are only dropped. A second call does
		/// nothing.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing)
			{
				// each entry was given a reference for creation+cache
				// releasing these will release all cached content
				// references that were added with cache accesses

				foreach (var componentRepositoryContext in _readWriteCache.Values.Where(ce => ce.ComponentRepositoryContextTask.IsCompleted && (ce.ComponentRepositoryContextTask.IsFaulted == false)).Select(ce => ce.ComponentRepositoryContextTask.Result))
					componentRepositoryContext.Close();

				_readWriteCache.Clear();

				foreach (var componentRepositoryContext in _readOnlyCache.Values.Where(ce => ce.ComponentRepositoryContextTask.IsCompleted && (ce.ComponentRepositoryContextTask.IsFaulted == false)).Select(ce => ce.ComponentRepositoryContextTask.Result))
					componentRepositoryContext.Close();

				_readOnlyCache.Clear();
			}

			// This is set even when disposing is false, so later calls still throw
			// ObjectDisposedException.
			_disposed = true;
		}

		/// <summary>
		/// Guard at the top of each public member other than Dispose.
		/// </summary>
		private void ThrowIfDisposed()
		{
			if (_disposed)
				throw new ObjectDisposedException(String.Format("Attempt to use a Disposed() '{0}'.", GetType().FullName));
		}
	}
}
