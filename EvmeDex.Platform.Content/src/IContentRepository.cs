/*
 * Declares what a content repository offers for the files that make up a collection: getting and
 * releasing component repositories and their contexts, creating repositories and template
 * properties, handling lock files, removing items, checking files out for edit and showing status.
 * Many operations come as a synchronous method and a Task-returning method that take the same
 * arguments. Because it extends IDisposable, an implementation is expected to be disposed once it
 * is no longer used.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using Validation;

namespace EvmeDex.Platform.Content
{
    /// <summary>
    /// Defines a repository for <see cref="IComponentRepository"/> instances. Provides methods for
    /// managing component repositories, resource files, templates and other
    /// miscellaneous documents that comprise a collection.
    /// </summary>
    public interface IContentRepository : IDisposable
    {
        #region IComponentRepository Management

        /// <summary>
        /// Repository lookups take a collection mode as well as the path and access mode, whereas
        /// the context lookups below take only the path and access mode.
        /// </summary>
        IComponentRepository TryGetComponentRepository(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode);

        Task<IComponentRepository> TryGetComponentRepositoryAsync(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode);

        IComponentRepository GetComponentRepository(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode);

        Task<IComponentRepository> GetComponentRepositoryAsync(string componentFilePath, AccessMode accessMode, ComponentCollectionMode componentCollectionMode);

        /// <summary>
        /// Release takes the repository instance rather than its path, so callers must keep the
        /// object they got from a Get or TryGet method in order to release it.
        /// </summary>
        void ReleaseComponentRepository(IComponentRepository componentRepository);

        /// <summary>
        /// Takes the same instance that is passed to ReleaseComponentRepository, not a path.
        /// </summary>
        int GetComponentRepositoryReferenceCount(IComponentRepository componentRepository);
        #endregion

        #region IComponentRepository Creation

        /// <summary>
        /// Creation returns nothing, so the new repository must then be obtained through one of the
        /// Get methods before it can be used.
        /// </summary>
        void CreateComponentRepository(string componentFilePath);

        Task CreateComponentRepositoryAsync(string componentFilePath);

        /// <summary>
        /// Creates a new component repository (<see cref="IComponentContext"/>) on disk with the specified
        /// <see cref="TemplateProperties"/>.
        /// </summary>
        /// <param name="templateFilePath">File path of new component repository you want to create.</param>
        /// <param name="templateProperties">Template properties to associated with the new component repository.</param>
        Task CreateComponentRepositoryAsync(string templateFilePath, TemplateProperties templateProperties);

        #endregion

        #region IComponentRepositoryContext Management

        /// <summary>
        /// Contexts are requested without a collection mode, and the returned
        /// IComponentRepositoryContext exposes the AccessMode it was opened with.
        /// </summary>
        IComponentRepositoryContext TryGetComponentRepositoryContext(string componentFilePath, AccessMode accessMode);

        Task<IComponentRepositoryContext> TryGetComponentRepositoryContextAsync(string componentFilePath, AccessMode accessMode);

        IComponentRepositoryContext GetComponentRepositoryContext(string componentFilePath, AccessMode accessMode);

        Task<IComponentRepositoryContext> GetComponentRepositoryContextAsync(string componentFilePath, AccessMode accessMode);

        /// <summary>
        /// Like ReleaseComponentRepository, a context is released by instance and counted by the
        /// same instance in GetComponentRepositoryContextReferenceCount.
        /// </summary>
        void ReleaseComponentRepositoryContext(IComponentRepositoryContext componentRepositoryContext);

        int GetComponentRepositoryContextReferenceCount(IComponentRepositoryContext componentRepositoryContext);

        #endregion

        #region ITemplateRepositoryContext Management

        /// <summary>
        /// Unlike the component lookups, template contexts have no Try variant here, only a
        /// synchronous and an asynchronous Get.
        /// </summary>
        ITemplateRepositoryContext GetTemplateRepositoryContext(string templateFilePath, AccessMode accessMode);

        Task<ITemplateRepositoryContext> GetTemplateRepositoryContextAsync(string templateFilePath, AccessMode accessMode);

        Task CreateTemplatePropertiesAsync(string templateFilePath, TemplateProperties templateProperties);

        /// <summary>
        /// Reading template properties takes an access mode, while creating and saving them take a
        /// TemplateProperties value instead.
        /// </summary>
        Task<TemplateProperties> GetTemplatePropertiesAsync(string templateFilePath, AccessMode accessMode);

        Task SaveTemplatePropertiesAsync(string templateFilePath, TemplateProperties templateProperties);

        void SaveTemplateProperties(string templateFilePath, TemplateProperties templateProperties);
        #endregion

        #region Lockfile Creation/Deletion/Discovery

        /// <summary>
        /// Lock files are created and deleted by file path, and GetLockFilePaths returns the known
        /// paths as a list of strings.
        /// </summary>
        void CreateLockFile(string filePath);

        void DeleteLockFile(string filePath);

        IList<string> GetLockFilePaths();

        #endregion

        #region Removing

        /// <summary>
        /// Removal exists only in asynchronous form and takes nameMangle alongside the item path.
        /// </summary>
        Task RemoveItemAsync(string itemFilePath, string nameMangle);

        #endregion

        #region Content Management

        bool CheckoutForEdit(string filePath);

        Task<bool> CheckoutForEditAsync(string filePath);

        #endregion

        #region Status

        void ShowStatus();

        #endregion
    }
}
