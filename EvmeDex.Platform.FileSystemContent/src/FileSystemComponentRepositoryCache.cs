/*
 * Adapts the generic component repository cache to file-system repositories: the base class is
 * built around an IContentRepository and calls the two overrides below when it needs a repository,
 * and each forwards the path, access mode and collection mode unchanged to a
 * FileSystemComponentRepository loader.
 */
using System.Threading.Tasks;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FileSystemContent
{
    /// <summary>
    /// Specialization for <see cref="ComponentRepositoryCache{RT}"/> over
    /// <see cref="FileSystemComponentRepository"/>.
    /// </summary>
    internal sealed class FileSystemComponentRepositoryCache : ComponentRepositoryCache<FileSystemComponentRepository>
    {
        #region cache impl

        /// <summary>
        /// Construct a <see cref="FileSystemComponentRepositoryCache"/> instance.
        /// </summary>
        /// <param name="contentRepository">the <see cref="IContentRepository"/> with which the
        /// cache should be associated</param>
        internal FileSystemComponentRepositoryCache(IContentRepository contentRepository)
            : base(contentRepository)
        {
        }

        #endregion

        #region ComponentRepositoryCache<RT> overrides
        
        protected override FileSystemComponentRepository LoadComponentRepository(string componentFilePath,
            AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
        {
            // Whatever Load returns, or any exception it throws, passes straight back to the base
            // cache.
            return FileSystemComponentRepository.Load(componentFilePath, accessMode, componentCollectionMode);
        }

        protected override Task<FileSystemComponentRepository> LoadComponentRepositoryAsync(string componentFilePath,
            AccessMode accessMode, ComponentCollectionMode componentCollectionMode)
        {
            // The loader's task is returned without awaiting it here, so any fault surfaces when
            // the caller awaits.
            return FileSystemComponentRepository.LoadAsync(componentFilePath, accessMode, componentCollectionMode);
        }
        
        #endregion
    }
}
