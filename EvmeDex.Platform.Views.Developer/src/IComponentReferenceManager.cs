/*
 * Two contracts for finding where components are referenced. The first hands out reference
 * observers keyed by component file path, name and an optional column name, and renames and
 * releases them. It also returns reference lists asynchronously and registers or removes template
 * and component trackers. The second raises an event when templates are updated and asynchronously
 * lists template-to-component references, skipping the template paths it is given.
 */
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Developer.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using System.Threading;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Interface for interacting with ComponentReferenceManager from anywhere within the application.
    /// </summary>
    public interface IComponentReferenceManager
    {
        /// <summary>
        /// columnName is optional and defaults to null. The returned observer exposes the same file
        /// path, name and column through IComponentReferenceObserver.
        /// </summary>
        IComponentReferenceObserver GetComponentReferenceObserver(string componentFilePath, string componentName, string columnName = null);
        void RenameComponentReferenceObserver(IComponentReferenceObserver observer, string newComponentName);
        void ReleaseComponentReferenceObserver(IComponentReferenceObserver observer);
        Task<IEnumerable<ComponentReference>> GetUpToDateComponentReferencesAsync(string componentFilePath, string componentName, string columnName = null);
        void AddTemplateTracker(TemplateTracker templateTracker);
        void RemoveTemplateTracker(TemplateTracker templateTracker);
        void AddComponentTracker(ComponentTracker componentTracker);
        void RemoveComponentTracker(ComponentTracker componentTracker);    
    }

    /// <summary>
    /// Interface that mimics the ITemplateDatabaseAccess interface, removing all signatures relating to in-memory data models. 
    /// Used by the ComponentTranslationService.
    /// </summary>
    public interface IComponentReferenceManagerDatabaseAccess
    {
        event System.EventHandler<ComponentReferenceManagerTemplatesUpdatedArg> TemplatesUpdated;
        Task<IEnumerable<TemplateToComponentReference>> GetTemplateToComponentReferencesAsync(string componentFilePath, string componentName, IEnumerable<string> excludedTemplateFilePaths, CancellationToken cancellationToken = default);
    }
}
