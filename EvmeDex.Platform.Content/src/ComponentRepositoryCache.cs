/*
 * Shares loaded component repositories by file path, with separate case-insensitive tables for
 * read-write and read-only access, and counts the callers holding each one. The Get methods reuse
 * a live entry and raise its count, or else load through the subclass's Load methods. Before a
 * read-write load they ask the content repository to check the file out, and if it refuses they
 * fall back to read-only. Each reference handed out by a Get or Try call is meant to be matched by
 * a ReleaseComponentRepository call, and the last release removes the entry and closes the
 * repository. Dispose closes the loaded repositories that remain and blocks further use.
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
    /// Represents a cache of <see cref="IComponentRepository"/> instances.
    /// </summary>
    /// <typeparam name="TRepository">The type of <see cref="IComponentRepository"/>.</typeparam>
    public abstract class ComponentRepositoryCache<TRepository> : IDisposable where TRepository : IComponentRepository
    {
        /// <summary>
        /// Used only to check files out for edit before a read-write load.
        /// </summary>
        protected readonly IContentRepository ContentRepository;

        /// <summary>
        /// Set once by Dispose; every public method checks it through ThrowIfDisposed.
        /// </summary>
        private bool _disposed;

        protected ComponentRepositoryCache(IContentRepository contentRepository)
        {
            ContentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
        }
        
        /// <summary>
        /// Implemented by subclasses and called only on a cache miss, with the access mode possibly
        /// already lowered from ReadWrite to ReadOnly after a refused checkout.
        /// </summary>
        protected abstract TRepository LoadComponentRepository(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode);

        /// <summary>
        /// The returned task is stored in the cache right away, so later callers for the same path
        /// and mode share the same pending load.
        /// </summary>
        protected abstract Task<TRepository> LoadComponentRepositoryAsync(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode);

        /// <summary>
        /// Keys use OrdinalIgnoreCase, so "C:\A.x" and "c:\a.X" map to one entry.
        /// </summary>
        private readonly Dictionary<string, CacheEntry> _readWriteCache =
            new Dictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Kept apart from the read-write table so one path can be cached once per access mode at
        /// the same time.
        /// </summary>
        private readonly Dictionary<string, CacheEntry> _readOnlyCache =
            new Dictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Any mode other than ReadWrite selects the read-only table.
        /// </summary>
        private Dictionary<string, CacheEntry> GetCache(AccessMode accessMode)
        {
            return accessMode == AccessMode.ReadWrite ? _readWriteCache : _readOnlyCache;
        }

        /// <summary>
        /// Never loads: returns a finished repository and adds a reference, or default when nothing
        /// is cached or the load is still running.
        /// </summary>
        public TRepository TryGetComponentRepository(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
        {
            ThrowIfDisposed();

            if (string.IsNullOrEmpty(componentFilePath))
                throw new ArgumentNullException(nameof(componentFilePath));

            var cache = GetCache(accessMode);

            if (cache.TryGetValue(componentFilePath, out CacheEntry ce))
            {
                // A faulted or canceled load is dropped, so a later Get starts a fresh load
                // instead of reusing the failure.
                if (ce.ComponentRepositoryTask.IsFaulted || ce.ComponentRepositoryTask.IsCanceled)
                {
                    cache.Remove(componentFilePath);
                }
                else if (ce.ComponentRepositoryTask.IsCompleted)
                {
                    // Each hit counts as a new reference that the caller has to release.
                    ce.ReferenceCount++;
                    return ce.ComponentRepositoryTask.Result;
                }
            }

            return default(TRepository);
        }

        /// <summary>
        /// Unlike the synchronous version, a still-running task is handed out too, and its
        /// reference is counted before it finishes.
        /// </summary>
        public Task<TRepository> TryGetComponentRepositoryAsync(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
        {
            ThrowIfDisposed();

            if (string.IsNullOrEmpty(componentFilePath))
                throw new ArgumentNullException(nameof(componentFilePath));

            var cache = GetCache(accessMode);

            if (cache.TryGetValue(componentFilePath, out CacheEntry ce))
            {
                if (ce.ComponentRepositoryTask.IsFaulted || ce.ComponentRepositoryTask.IsCanceled)
                {
                    cache.Remove(componentFilePath);
                }
                else
                {
                    ce.ReferenceCount++;
                    return ce.ComponentRepositoryTask;
                }
            }

            // A completed task holding default signals a miss without starting a load.
            return Task.FromResult(default(TRepository));
        }

        /// <summary>
        /// Loads synchronously on a miss; a hit on a load still running asynchronously throws
        /// rather than blocking on it.
        /// </summary>
        public TRepository GetComponentRepository(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
        {
            ThrowIfDisposed();

            if (string.IsNullOrEmpty(componentFilePath))
                throw new ArgumentNullException(nameof(componentFilePath));

            var cache = GetCache(accessMode);

            if (cache.TryGetValue(componentFilePath, out CacheEntry ce))
            {
                if (ce.ComponentRepositoryTask.IsFaulted || ce.ComponentRepositoryTask.IsCanceled)
                {
                    cache.Remove(componentFilePath);
                }
                else
                {
                    if (ce.ComponentRepositoryTask.IsCompleted)
                    {
                        ce.ReferenceCount++;
                        return ce.ComponentRepositoryTask.Result;
                    }

                    throw new InvalidOperationException($"Attempt to load the component repository '{componentFilePath}' with access mode {accessMode} synchronously that is already beeing read asynchronously.");
                }
            }

            // A read-write load needs a successful checkout; if it is refused, the request
            // continues as read-only, reusing a cached read-only entry when one exists.
            if (accessMode == AccessMode.ReadWrite)
            {
                if (!ContentRepository.CheckoutForEdit(componentFilePath))
                {
                    accessMode = AccessMode.ReadOnly;

                    cache = GetCache(accessMode);

                    if (cache.TryGetValue(componentFilePath, out ce))
                    {
                        if (ce.ComponentRepositoryTask.IsFaulted || ce.ComponentRepositoryTask.IsCanceled)
                        {
                            cache.Remove(componentFilePath);
                        }
                        else
                        {
                            if (ce.ComponentRepositoryTask.IsCompleted)
                            {
                                ce.ReferenceCount++;
                                return ce.ComponentRepositoryTask.Result;
                            }

                            throw new InvalidOperationException($"Attempt to load the component repository '{componentFilePath}' with access mode {accessMode} synchronously that is already beeing read asynchronously.");
                        }
                    }
                }
            }

            // The result is wrapped in a completed task so synchronous and asynchronous entries
            // look alike; the new entry starts with a count of 1 for this caller.
            var cr = LoadComponentRepository(componentFilePath, accessMode, componentCollectionMode);

            ce = new CacheEntry(Task.FromResult(cr), accessMode, componentCollectionMode);

            cache.Add(componentFilePath, ce);

            return cr;
        }

        /// <summary>
        /// Same lookup, checkout and fallback rules as GetComponentRepository, but a pending load
        /// is shared instead of rejected.
        /// </summary>
        public Task<TRepository> GetComponentRepositoryAsync(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
        {
            ThrowIfDisposed();

            if (string.IsNullOrEmpty(componentFilePath))
                throw new ArgumentNullException(nameof(componentFilePath));

            var cache = GetCache(accessMode);

            if (cache.TryGetValue(componentFilePath, out CacheEntry ce))
            {
                if (ce.ComponentRepositoryTask.IsFaulted || ce.ComponentRepositoryTask.IsCanceled)
                {
                    cache.Remove(componentFilePath);
                }
                else
                {
                    ce.ReferenceCount++;
                    return ce.ComponentRepositoryTask;
                }
            }

            if (accessMode == AccessMode.ReadWrite)
            {
                if (!ContentRepository.CheckoutForEdit(componentFilePath))
                {
                    accessMode = AccessMode.ReadOnly;

                    cache = GetCache(accessMode);

                    if (cache.TryGetValue(componentFilePath, out ce))
                    {
                        if (ce.ComponentRepositoryTask.IsFaulted || ce.ComponentRepositoryTask.IsCanceled)
                        {
                            cache.Remove(componentFilePath);
                        }
                        else
                        {
                            ce.ReferenceCount++;
                            return ce.ComponentRepositoryTask;
                        }
                    }
                }
            }

            // Because the task is cached before it completes, a failed load stays in the table
            // until the next lookup for that path and mode removes it.
            var crt = LoadComponentRepositoryAsync(componentFilePath, accessMode, componentCollectionMode);

            ce = new CacheEntry(crt, accessMode, componentCollectionMode);
            
            cache.Add(componentFilePath, ce);

            return crt;
        }

        /// <summary>
        /// Finds the entry through the repository's own FilePath and AccessMode. Example: two Gets
        /// for one path leave a count of 2; the first release lowers it to 1, and the second
        /// removes the entry and closes the repository.
        /// </summary>
        public void ReleaseComponentRepository(TRepository componentRepository)
        {
            ThrowIfDisposed();
            
            var componentFilePath = componentRepository.FilePath;
                
            var cache = GetCache(componentRepository.AccessMode);

            if (!cache.TryGetValue(componentFilePath, out CacheEntry ce))
                throw new InvalidOperationException($"Attempt to release a reference to a component repository that is not in the component repository cache. The repository '{componentFilePath}' cannot have a reference released for it.");

            if (ce.ReferenceCount > 1)
            {
                ce.ReferenceCount--;
                return;
            }

            // Must be last reference so close the component repository.

            if (ce.ComponentRepositoryTask.IsCompleted || ce.ComponentRepositoryTask.IsCanceled || ce.ComponentRepositoryTask.IsFaulted)
            {
                // The entry is removed before Close, so a Get that follows starts a new load
                // rather than finding the closed repository.
                cache.Remove(componentFilePath);

                if (ce.ComponentRepositoryTask.IsCompleted)
                {
                    ce.ComponentRepositoryTask.Result.Close();
                }
            }
            else
            {
                throw new InvalidOperationException($"Attempt to release a reference to a component repository that has not been awaited. The repository '{componentFilePath}' cannot have a reference to it released.");
            }
        }

        /// <summary>
        /// Returns 0 when no entry exists, for example after the last release.
        /// </summary>
        public int GetComponentRepositoryReferenceCount(TRepository componentRepository)
        {
            ThrowIfDisposed();

            var componentFilePath = componentRepository.FilePath;

            var cache = GetCache(componentRepository.AccessMode);

            return cache.TryGetValue(componentFilePath, out CacheEntry ce) ? ce.ReferenceCount : 0;
        }

        /// <summary>
        /// Pairs a load task with the modes it was requested under and the number of outstanding
        /// references; each table holds one entry per path.
        /// </summary>
        private sealed class CacheEntry
        {
            internal CacheEntry(Task<TRepository> componentRepositoryTask, AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
            {
                ComponentRepositoryTask = componentRepositoryTask;
                AccessMode = accessMode;
                ComponentCollectionMode = componentCollectionMode;
                // Starts at 1 because an entry is only created for a caller that receives it.
                ReferenceCount = 1;
            }

            internal Task<TRepository> ComponentRepositoryTask { get; private set; }

            internal AccessMode AccessMode { get; private set; }

            internal ComponentCollectionMode ComponentCollectionMode { get; private set; }

            internal int ReferenceCount { get; set; }
        }

        /// <summary>
        /// Closes the cached repositories regardless of their reference counts.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Only loads that finished without fault are closed; entries whose load is
                    // still running are cleared from the table without being closed.
                    foreach (var cr in _readWriteCache.Values.Where(ce => ce.ComponentRepositoryTask.IsCompleted && !ce.ComponentRepositoryTask.IsFaulted).Select(ce => ce.ComponentRepositoryTask.Result))
                    {
                        cr.Close();
                    }

                    _readWriteCache.Clear();

                    foreach (var cr in _readOnlyCache.Values.Where(ce => ce.ComponentRepositoryTask.IsCompleted && !ce.ComponentRepositoryTask.IsFaulted).Select(ce => ce.ComponentRepositoryTask.Result))
                    {
                        cr.Close();
                    }

                    _readOnlyCache.Clear();
                }

                // Set even when disposing is false, so any later call throws.
                _disposed = true;
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException($"Attempt to use a Disposed() '{GetType().FullName}'.");
            }
        }
    }
}
