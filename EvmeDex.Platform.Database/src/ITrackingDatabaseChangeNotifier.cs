using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Database
{
    /// <summary>
    /// Queues template change events as they are recorded and publishes them later in one pass
    /// through FireEventsAsync. Callers add events while they work and fire the queued set once, so
    /// listeners are not notified halfway through a batch of changes.
    /// </summary>
    public interface ITrackingDatabaseChangeNotifier
    {
        /// <summary>
        /// Adds the TemplateAdded event to the list of events to be fired.
        /// </summary>
        /// <param name="templateInfo">The template information.</param>
        void AddTemplateAddedEvent(TemplateInfoDTO templateInfo);

        /// <summary>
        /// Adds the TemplateUpdated event to the list of events to be fired.
        /// </summary>
        /// <param name="templateInfo">The template information.</param>
        void AddTemplateUpdatedEvent(TemplateInfoDTO templateInfo);

        /// <summary>
        /// Adds the TemplateDeleted event to the list of events to be fired.
        /// </summary>
        /// <param name="filePath">The path to the deleted template file.</param>
        void AddTemplateDeletedEvent(string filePath);

        /// <summary>
        /// Fires the TrackingDatabaseUpdated event if it's not already in the list of events to be fired.
        /// </summary>
        /// <param name="effectedTemplateFileName">The template file that has been effected.</param>
        /// <param name="effectedComponentFileNames">The component files that have been effected.</param>
        void AddTrackingDatabaseUpdatedEvent(string effectedTemplateFileName, string[] effectedComponentFileNames);

        /// <summary>
        /// Fires the events currently in the queue.
        /// </summary>
        Task FireEventsAsync(CancellationToken cancellationToken = default);
    }
}
