/*
 * Contract for a disposable service that hands out and releases component trackers per repository
 * context. It saves a component's related files and returns translation metadata. It also declares
 * the same reference observer and reference lookup operations as IComponentReferenceManager.
 */
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Developer.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// A class for centralized management of multiple components that are being edited, and subscribers to changes.
    /// </summary>
    public interface IComponentTranslationService : IDisposable
    {
        ComponentTracker GetComponentTracker(IComponentRepositoryContext componentContext);
        void ReleaseComponentTracker(IComponentRepositoryContext componentContext);
        ComponentTracker Add(IComponentRepositoryContext model);
        void Remove(IComponentRepositoryContext model);
        /// <summary>
        /// The two overloads identify the component either by file path or by an existing tracker.
        /// Both take the component name and complete with TranslationMetadata.
        /// </summary>
        Task<TranslationMetadata> SaveComponentRelatedFilesAsync(string componentFilePath, string componentName);
        Task<TranslationMetadata> SaveComponentRelatedFilesAsync(ComponentTracker componentTracker, string componentName);
        IComponentReferenceObserver GetComponentReferenceObserver(string componentFilePath, string componentName, string columnName = null);
        void RenameComponentReferenceObserver(IComponentReferenceObserver referenceObserver, string newComponentName);
        void ReleaseComponentReferenceObserver(IComponentReferenceObserver referenceObserver);
        Task<IEnumerable<ComponentReference>> GetUpToDateComponentReferencesAsync(string componentFilePath, string componentName, string columnName = null);
    }
}
