/*
 * Collects template-change and tracking-database notifications for one workspace folder, then
 * delivers them over IPC to recently found peer processes. The Add methods only queue
 * message-type/payload pairs, each stamped with the workspace folder path given at construction.
 * Nothing is sent until FireEventsAsync runs. That call sends database updates to four process
 * kinds at once, sends template changes only to the author process, and then empties each queue.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Ipc.Payload;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;

namespace EvmeDex.Platform.Database
{
    public class TrackingDatabaseChangeNotifier : ITrackingDatabaseChangeNotifier
    {
        /// <summary>
        /// Stamped into every queued payload.
        /// </summary>
        private string _workspaceFolderPath;

        /// <summary>
        /// Held until FireEventsAsync runs; each entry pairs a message type with its boxed payload,
        /// the form PostMultipleAsync takes.
        /// </summary>
        private List<Tuple<IpcMessageType, object>> _databaseUpdatedEvents = new List<Tuple<IpcMessageType, object>>();
        /// <summary>
        /// Kept apart from the database updates because these go only to the author process.
        /// </summary>
        private List<Tuple<IpcMessageType, object>> _templateChangeEvents = new List<Tuple<IpcMessageType, object>>();

        public TrackingDatabaseChangeNotifier(string workspaceFolderPath)
        {
            _workspaceFolderPath = workspaceFolderPath;
        }

        public void AddTemplateAddedEvent(TemplateInfoDTO templateInfo)
        {
            if (templateInfo == null)
                throw new ArgumentNullException(nameof(templateInfo));

            // The payload is a (workspace path, template DTO) tuple, and AddTemplateUpdatedEvent
            // builds the same shape, so only the message type separates added from changed.
            var templateData = Tuple.Create<string, TemplateInfoDTO>(_workspaceFolderPath, templateInfo);
            var update = Tuple.Create(IpcMessageType.TemplateAdded, (object)templateData);
            _templateChangeEvents.Add(update);
        }

        public void AddTemplateDeletedEvent(string filePath)
        {
            // Unlike the other two template Add methods, a null, empty or whitespace-only path
            // such as "  " drops the event silently instead of throwing.
            if (String.IsNullOrWhiteSpace(filePath)) return;

            // Here the payload is a pair of strings (workspace path, file path) rather than a DTO.
            var templateData = Tuple.Create(_workspaceFolderPath, filePath);
            var update = Tuple.Create(IpcMessageType.TemplateDeleted, (object)templateData);
            _templateChangeEvents.Add(update);
        }

        public void AddTemplateUpdatedEvent(TemplateInfoDTO templateInfo)
        {
            if (templateInfo == null)
                throw new ArgumentNullException(nameof(templateInfo));

            var templateData = Tuple.Create<string, TemplateInfoDTO>(_workspaceFolderPath, templateInfo);
            var update = Tuple.Create(IpcMessageType.TemplateChanged, (object)templateData);
            _templateChangeEvents.Add(update);
        }

        public void AddTrackingDatabaseUpdatedEvent(string effectedTemplateFileName, string[] effectedComponentFileNames)
        {
            // No argument checks are made, so null file names pass straight into the payload.
            var payload = new TrackingDatabaseUpdated()
            {
                WorkspaceFolderPath = _workspaceFolderPath,
                EffectedTemplateFileName = effectedTemplateFileName,
                EffectedComponentFileNames = effectedComponentFileNames
            };

            var update = Tuple.Create(IpcMessageType.TrackingDatabaseUpdated, (object)payload);
            _databaseUpdatedEvents.Add(update);
        }

        public async Task FireEventsAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Each lookup runs once per call, so the same instances serve both batches. A null
            // result means no recent process of that kind, and the send helpers then skip it.
            var authorProcess = IpcProcess.FindRecent<AuthorProcess>();
            var wordProcess = IpcProcess.FindRecent<WordProcess>();
            var composerProcess = IpcProcess.FindRecent<ComposerProcess>();
            var automatorProcess = IpcProcess.FindRecent<AutomatorProcess>();

            if (_databaseUpdatedEvents.Any())
            {
                // The four sends share one list instance and run concurrently. The list is cleared
                // only after all of them finish, so no send sees a partly emptied queue.
                await Task.WhenAll(
                    SendIpcMessagesAsync(authorProcess, _databaseUpdatedEvents, cancellationToken),
                    SendIpcMessagesAsync(wordProcess, _databaseUpdatedEvents, cancellationToken),
                    SendIpcMessagesAsync(composerProcess, _databaseUpdatedEvents, cancellationToken),
                    SendIpcMessagesAsync(automatorProcess, _databaseUpdatedEvents, cancellationToken)
                );
                // The helpers swallow send failures, so this line runs even when a delivery
                // failed, and those events are not resent.
                _databaseUpdatedEvents.Clear();
            }

            // Queued events are cleared after sending, so a later call sends only new ones.
            if (_templateChangeEvents.Any())
            {
                await SendIpcMessagesAsync(authorProcess, _templateChangeEvents, cancellationToken);
                _templateChangeEvents.Clear();
            }
        }

        /// <summary>
        /// Sends the specified <paramref name="payload"/> to the indicated <paramref name="process"/>.
        /// If the process is null, the operation will NOOP.
        /// If the process throws an exception, the recent IpcProcess of that type will be RemoveRecent, and the exception swallowed.
        /// </summary>
        private static async Task SendIpcMessageAsync<P>(P process, IpcMessageType ipcmessageType, object payload, System.Threading.CancellationToken cancellationToken) where P : IpcProcess
        {
            // A null process means no recent process of that kind was found, so nothing is posted.
            if (process == null) return;
            try
            {
                await process.PostAsync(ipcmessageType, payload, cancellationToken);
            }
            catch (Exception ex)
            {
                // P is the static type at the call site, for example WordProcess for wordProcess,
                // so only that kind's recent entry is removed.
                IpcProcess.RemoveRecent<P>(process);
                Logger.Log.Error(SubSystem.WorkspaceServices, ex.Message);
            }
        }

        /// <summary>
        /// Sends the specified <paramref name="messages"/> to the indicated <paramref name="process"/>.
        /// If the process is null, the operation will NOOP.
        /// If the process throws an exception, the recent IpcProcess of that type will be RemoveRecent, and the exception swallowed.
        /// </summary>
        private static async Task SendIpcMessagesAsync<P>(P process, IEnumerable<Tuple<IpcMessageType, object>> messages, System.Threading.CancellationToken cancellationToken) where P : IpcProcess
        {
            if (process == null) return;
            try
            {
                // Any exception here, including one raised by cancellation, is caught below, so
                // the caller's Task.WhenAll does not fault from a failed delivery.
                await process.PostMultipleAsync(messages, cancellationToken);
            }
            catch (Exception ex)
            {
                IpcProcess.RemoveRecent<P>(process);
                Logger.Log.Error(SubSystem.WorkspaceServices, ex.Message);
            }
        }
    }
}
