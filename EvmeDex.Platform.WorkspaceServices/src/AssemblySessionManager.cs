/*
 * Runs the interview and assembly flow of test-assembly sessions. The repository stores each
 * session model (answers, queue state, documents, previews) behind a modification handle that is
 * loaded, optionally locked, changed and saved. Beside it, an in-memory SessionQueue keyed by
 * session id holds the current template, the queue of pending assemblies and the latest results. A
 * session starts in CreateSessionAsync. FinishCurrentInterviewAsync assembles the current template
 * plus the automatic templates queued behind it, ContinueNextInterviewAsync moves on to the next
 * queued interview, and ResetInterviewState steps back. InterviewSession and
 * PackageTemplateContentProvider expose one session and one package to interview code.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Core.DependencyInjection;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.ImageStorage;
using EvmeDex.Core.Models;
using EvmeDex.Core.Sessions;
using EvmeDex.Core.Types;
using TargetInterviewVersion = EvmeDex.Platform.Components.TargetInterviewVersion;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// The interview sessions of test assemblies: a session interviews its main template, assembles it when the
    /// interview is finished, then interviews (or assembles at once, when automatic) each template that the
    /// assembly asked for, in order. Sessions are stored by the repository; the queue of each session lives here.
    /// </summary>
    public class AssemblySessionManager<TKey> : IAssemblySessionManager<TKey>, IInterviewSessionManager where TKey : class, IPackageIdentifier
    {
        /// <summary>
        /// Content type given to every InterviewDef built by GetInterviewDefinitionAsync.
        /// </summary>
        private const string InterviewDefinitionContentType = "application/javascript";

        /// <summary>The state of one session's interviews and assemblies.</summary>
        private sealed class SessionQueue
        {
            /// <summary>
            /// Template under interview. CreateSessionAsync sets it to the main template and
            /// ContinueNextInterviewAsync sets it to each dequeued item. It is null once the
            /// session is complete, which stops ResetInterviewState and preview removal in
            /// UpdateAsync.
            /// </summary>
            public string CurrentTemplate;
            /// <summary>
            /// Repeat context passed to AssembleAsync for the current template. It is never set for
            /// the main template, so it stays null there, and it is copied from each dequeued item.
            /// </summary>
            public List<RepeatContext> CurrentRepeatContext;
            /// <summary>
            /// Assemblies requested by assembled templates, in request order.
            /// FinishCurrentInterviewAsync drains the automatic ones at the head. The first
            /// non-automatic item stays at the head for ContinueNextInterviewAsync.
            /// </summary>
            public readonly Queue<AssemblyItem> Pending = new Queue<AssemblyItem>();
            /// <summary>
            /// Documents assembled by the latest FinishCurrentInterviewAsync call only, because
            /// that call clears this list at its start.
            /// </summary>
            public readonly List<DocumentMetaInfo> PendingDocuments = new List<DocumentMetaInfo>();
            /// <summary>
            /// Errors of the latest FinishCurrentInterviewAsync call only. Errors keeps the running
            /// total.
            /// </summary>
            public readonly List<string> PendingErrors = new List<string>();
            public readonly List<string> Errors = new List<string>();
            /// <summary>
            /// Overwritten by every AssembleAsync. After a pass with several templates, it holds
            /// the list from the last template assembled.
            /// </summary>
            public IEnumerable<string> Unanswered = Enumerable.Empty<string>();
            /// <summary>
            /// Interview position saved by InterviewSession.UpdateAsync. It is reset to null when
            /// the next template's interview begins, so that interview starts from its beginning.
            /// </summary>
            public string Position;
            public int TimezoneOffset;
            /// <summary>
            /// Counter behind the numbering callback given to every assembly, the ongoing ones
            /// included. Because the callback pre-increments, the first document gets 1, the second
            /// 2, and so on.
            /// </summary>
            public int DocumentNumber;
            public bool PresentInterview;
            /// <summary>
            /// Set only when the session completes, to UtcNow plus DocumentLifetime. For example, a
            /// two-hour lifetime makes a session completed at time t expire at t plus two hours.
            /// </summary>
            public DateTime? DownloadExpireTime;
            public TimeSpan DocumentLifetime;
        }

        /// <summary>
        /// Static, so queues outlive any one manager instance. Each closed generic type (each TKey)
        /// still has its own dictionary. Queues exist only in process memory. A session whose queue
        /// is missing makes GetSessionAsync return null and makes GetQueue throw.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SessionQueue> s_queues = new ConcurrentDictionary<string, SessionQueue>();

        private readonly IAssemblySessionRepository<TKey> _repository;
        private readonly IPackageContentProvider<TKey> _contentProvider;
        private readonly IDocumentAssembly<TKey> _documentAssembly;
        private readonly IImageStore _imageStore;
        private readonly IAssemblySessionManagerConfiguration _configuration;
        private readonly CurrentAssemblySessionIdentifier _currentSession;

        /// <summary>
        /// All six dependencies are required; a null one throws ArgumentNullException.
        /// </summary>
        public AssemblySessionManager(IAssemblySessionRepository<TKey> repository, IPackageContentProvider<TKey> contentProvider,
            IDocumentAssembly<TKey> documentAssembly, IImageStore imageStore, IAssemblySessionManagerConfiguration configuration,
            CurrentAssemblySessionIdentifier currentSession)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _contentProvider = contentProvider ?? throw new ArgumentNullException(nameof(contentProvider));
            _documentAssembly = documentAssembly ?? throw new ArgumentNullException(nameof(documentAssembly));
            _imageStore = imageStore ?? throw new ArgumentNullException(nameof(imageStore));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _currentSession = currentSession ?? throw new ArgumentNullException(nameof(currentSession));
        }

        /// <summary>
        /// The main template's properties are read and its worker version checked before anything
        /// is stored. An unsupported version therefore throws without creating a session.
        /// </summary>
        public async Task<string> CreateSessionAsync(TKey packageIdentifier, string answers, ExternalImageStoreDetails imageStoreDetails, SessionOptionsDTO options)
        {
            if (packageIdentifier == null) throw new ArgumentNullException(nameof(packageIdentifier));
            if (options == null) throw new ArgumentNullException(nameof(options));
            var (mainTemplate, workerVersion, interviewVersion) = await _contentProvider.GetMainTemplatePropertiesAsync(packageIdentifier).ConfigureAwait(false);
            _documentAssembly.ThrowIfUnsupportedWorkerVersion(workerVersion);

            // The repository returns the id that keys both the stored session and the in-memory
            // queue.
            var sessionId = await _repository.CreateSessionAsync(packageIdentifier, mainTemplate, workerVersion, answers, imageStoreDetails, options, interviewVersion).ConfigureAwait(false);
            // The indexer set replaces any queue already stored under the same id.
            s_queues[sessionId] = new SessionQueue
            {
                CurrentTemplate = mainTemplate,
                PresentInterview = options.PresentInterview,
                DocumentLifetime = options.DocumentLifetime
            };
            // Without an interview the main template is assembled from the answers given.
            if (!options.PresentInterview)
                await FinishCurrentInterviewAsync(sessionId).ConfigureAwait(false);
            // When the interview is skipped, the assembly result is not returned. Callers read it
            // afterwards through the session state or the documents.
            return sessionId;
        }

        public async Task DestroySessionAsync(string sessionId)
        {
            // The queue goes first, so GetSessionAsync returns null for this id even before the
            // repository and image store finish their removal.
            s_queues.TryRemove(sessionId, out _);
            await _repository.RemoveSessionAsync(sessionId).ConfigureAwait(false);
            await _imageStore.RemoveSessionStoreAsync(sessionId).ConfigureAwait(false);
        }

        public Task<SessionStateDTO> GetSessionStateAsync(string sessionId) => _repository.GetSessionWithIdleDurationAsync(sessionId);

        public Task<ProcessQueueState> GetSessionProcessQueueStateAsync(string sessionId) => _repository.GetSessionProcessQueueStateAsync(sessionId);

        /// <summary>
        /// Null answers become an empty stream. The text is encoded as UTF-8, and the caller owns
        /// the returned MemoryStream.
        /// </summary>
        public async Task<Stream> GetAnswersAsync(string sessionId) =>
            new MemoryStream(Encoding.UTF8.GetBytes(await _repository.GetAnswersAsync(sessionId).ConfigureAwait(false) ?? string.Empty));

        public async Task<IEnumerable<DocumentMetaInfo>> GetDocumentsAsync(string sessionId) => await _repository.GetAssembledDocumentsAsync(sessionId).ConfigureAwait(false);

        public async Task<IEnumerable<Guid>> GetImageIdentifiersAsync(string sessionId) => await _imageStore.GetImageIdentifiersAsync(sessionId).ConfigureAwait(false);

        public async Task<IInterviewSession> GetSessionAsync(string sessionId, SessionLock lockType = SessionLock.NoLock)
        {
            // A session needs both its queue and its stored model. Either one missing yields null.
            if (sessionId == null || !s_queues.TryGetValue(sessionId, out var queue)) return null;
            var handle = await _repository.GetSessionModelAsync(sessionId, lockType).ConfigureAwait(false);
            return handle == null ? null : new InterviewSession(this, handle, queue);
        }

        public Task<ProductVersion?> GetProductVersionAsync(string sessionId) => _repository.GetProductVersionAsync(sessionId);

        public Task<TargetInterviewVersion?> GetInterviewVersionAsync(string sessionId) => _repository.GetInterviewVersionAsync(sessionId);

        public async Task<ITemplateContentProvider> GetTemplateContentProviderAsync(string sessionId)
        {
            var packageIdentifier = await _repository.GetPackageIdentifierAsync(sessionId).ConfigureAwait(false);
            return packageIdentifier == null ? null : new PackageTemplateContentProvider(_contentProvider, packageIdentifier);
        }

        public async Task<InterviewDef> GetInterviewDefinitionAsync(string sessionId, string templateName)
        {
            var packageIdentifier = await _repository.GetPackageIdentifierAsync(sessionId).ConfigureAwait(false);
            if (packageIdentifier == null) return null;
            var interviewVersion = await _repository.GetInterviewVersionAsync(sessionId).ConfigureAwait(false);
            var content = await _contentProvider.GetInterviewDefinitionAsync(packageIdentifier, templateName).ConfigureAwait(false);
            // With no stored interview version, the enum's default value is used, which casts to
            // 0.
            return new InterviewDef(content, InterviewDefinitionContentType, (int)(interviewVersion ?? default(TargetInterviewVersion)));
        }

        public async Task<Stream> GetDocumentStreamAsync(string sessionId, string documentFileName, bool convertToPdf)
        {
            var document = await _repository.GetDocumentAsync(sessionId, documentFileName).ConfigureAwait(false);
            // Conversion is attempted only for a found document. ConvertToPdfAsync disposes the
            // original stream.
            return document != null && convertToPdf ? await ConvertToPdfAsync(document).ConfigureAwait(false) : document;
        }

        public Task<Stream> GetOngoingDocumentStreamAsync(string sessionId, string documentFileName) =>
            _repository.GetOnGoingSessionDocumentAsync(sessionId, documentFileName);

        /// <summary>A preview is assembled from the session's answers on the first request and kept until the answers change.</summary>
        public async Task<Stream> GetPreviewStreamAsync(string sessionId, string templateName, PreviewFormatType previewType, bool convertToPdf)
        {
            // The handle is disposed when the method leaves, including on the early null return.
            using (var handle = await _repository.GetSessionModelAsync(sessionId).ConfigureAwait(false))
            {
                var model = handle.Model;
                // Previews are cached per model id, template and format. On a miss, one is
                // assembled, stored and then read back.
                var preview = await _repository.GetPreviewAsync(model.Id, templateName, previewType).ConfigureAwait(false);
                if (preview == null)
                {
                    var packageIdentifier = await _repository.GetPackageIdentifierAsync(sessionId).ConfigureAwait(false);
                    // The current-session identifier is set before every assembly call in this
                    // class, here and in the other assembling paths.
                    _currentSession.AssemblySessionId = sessionId;
                    using (var assembled = await _documentAssembly.AssembleDocumentPreview(sessionId, model.ProductVersion, packageIdentifier, templateName, model.Answers,
                        new PreviewAssemblyOptions { PreviewFormat = previewType }).ConfigureAwait(false))
                    {
                        // A null assembly result returns null, and nothing is stored.
                        if (assembled == null) return null;
                        await _repository.StorePreviewAsync(model.Id, templateName, previewType, assembled).ConfigureAwait(false);
                    }
                    // The preview is read back from the repository rather than reusing the
                    // assembled stream. That stream is disposed once it has been stored.
                    preview = await _repository.GetPreviewAsync(model.Id, templateName, previewType).ConfigureAwait(false);
                }
                return preview != null && convertToPdf ? await ConvertToPdfAsync(preview).ConfigureAwait(false) : preview;
            }
        }

        public string GetPreviewParserErrorPage(string errorDetails) => _repository.GetPreviewParserErrorPage(errorDetails);

        public string GetPreviewErrorPage(string errorDetails) => _repository.GetPreviewErrorPage(errorDetails);

        /// <summary>
        /// Assembles the template just interviewed, then the automatic templates it asked for; a template that
        /// needs its own interview waits for ContinueNextInterview.
        /// </summary>
        public async Task<ProcessQueueResult> FinishCurrentInterviewAsync(string sessionId)
        {
            // Unknown session ids throw here, before any repository lock is taken.
            var queue = GetQueue(sessionId);
            // LockWithWait holds the session while its state is changed, its documents are
            // assembled and it is saved.
            using (var handle = await _repository.GetSessionModelAsync(sessionId, SessionLock.LockWithWait).ConfigureAwait(false))
            {
                var model = handle.Model;
                // Only a pending interview is assembled. A repeated call, or a call in any other
                // state, just reports the state and the latest results without assembling again.
                if (model.QueueState != ProcessQueueState.PendingInterview)
                    return Result(queue, model.QueueState);

                // This interim state stays in memory. It is persisted only if it is still set at
                // the single SaveAsync below, which always overwrites it.
                model.QueueState = ProcessQueueState.AssemblingDocument;
                // Cleared so that the result reports this pass's documents and errors only.
                queue.PendingDocuments.Clear();
                queue.PendingErrors.Clear();
                await AssembleAsync(sessionId, model, queue, queue.CurrentTemplate, queue.CurrentRepeatContext).ConfigureAwait(false);
                // Peek before Dequeue stops at the first non-automatic item. Automatic items added
                // by assemblies in this loop join the tail and are reached only if nothing manual
                // stands before them. For example, with Pending holding A (automatic), B (manual)
                // and C (automatic), only A is assembled, and B waits at the head.
                while (queue.Pending.Count > 0 && queue.Pending.Peek().Automatic)
                {
                    var item = queue.Pending.Dequeue();
                    await AssembleAsync(sessionId, model, queue, item.TemplateFileName, item.RepeatContext).ConfigureAwait(false);
                }

                // This pass's errors are added to the session's running error list.
                queue.Errors.AddRange(queue.PendingErrors);
                // The session stays at the end-of-interview step while items are pending. When
                // interviews are presented, the configuration can also require this step even with
                // an empty queue.
                if (queue.Pending.Count > 0 || (queue.PresentInterview && _configuration.AlwaysPresentEndOfInterview))
                {
                    model.QueueState = ProcessQueueState.EndOfInterview;
                }
                else
                {
                    model.QueueState = ProcessQueueState.IsComplete;
                    queue.CurrentTemplate = null;
                    // The download window starts at completion.
                    queue.DownloadExpireTime = DateTime.UtcNow + queue.DocumentLifetime;
                }
                // One save persists the answers updated by the assemblies together with the final
                // queue state.
                await handle.SaveAsync().ConfigureAwait(false);
                return Result(queue, model.QueueState);
            }
        }

        /// <summary>Moves from the end of one interview to the next template's interview; with none left the session is complete.</summary>
        public async Task<ProcessQueueResult> ContinueNextInterviewAsync(string sessionId)
        {
            var queue = GetQueue(sessionId);
            using (var handle = await _repository.GetSessionModelAsync(sessionId, SessionLock.LockWithWait).ConfigureAwait(false))
            {
                var model = handle.Model;
                // Only the end-of-interview state moves on. Every other state is reported
                // unchanged.
                if (model.QueueState == ProcessQueueState.EndOfInterview)
                {
                    if (queue.Pending.Count > 0)
                    {
                        // The head is dequeued whatever its Automatic flag. After
                        // FinishCurrentInterviewAsync it is the first non-automatic item.
                        var next = queue.Pending.Dequeue();
                        queue.CurrentTemplate = next.TemplateFileName;
                        queue.CurrentRepeatContext = next.RepeatContext;
                        queue.Position = null;
                        model.QueueState = ProcessQueueState.PendingInterview;
                    }
                    else
                    {
                        // With nothing pending, which happens when the end page was forced by
                        // configuration, the session completes here.
                        queue.CurrentTemplate = null;
                        queue.DownloadExpireTime = DateTime.UtcNow + queue.DocumentLifetime;
                        model.QueueState = ProcessQueueState.IsComplete;
                    }
                    await handle.SaveAsync().ConfigureAwait(false);
                }
                // The reported documents and errors are still those of the last
                // FinishCurrentInterviewAsync, since this method leaves those lists untouched.
                return Result(queue, model.QueueState);
            }
        }

        /// <summary>Goes back from the end of an interview to the interview itself.</summary>
        public async Task<ProcessQueueResult> ResetInterviewState(string sessionId)
        {
            var queue = GetQueue(sessionId);
            using (var handle = await _repository.GetSessionModelAsync(sessionId, SessionLock.LockWithWait).ConfigureAwait(false))
            {
                var model = handle.Model;
                // A completed session has no current template, so it cannot go back. The pending
                // queue and results are left as they are.
                if (model.QueueState == ProcessQueueState.EndOfInterview && queue.CurrentTemplate != null)
                {
                    model.QueueState = ProcessQueueState.PendingInterview;
                    await handle.SaveAsync().ConfigureAwait(false);
                }
                return Result(queue, model.QueueState);
            }
        }

        /// <summary>Assembles a template from the answers so far, without moving the session on; the document is kept as an ongoing one.</summary>
        public async Task<AssemblePendingInterviewQueueResult> AssembleForOngoingInterview(string sessionId, string templateName, FormatType formatType)
        {
            // Nothing here changes the queue state, the queue lists or the stored answers. The
            // only shared effect is the document number used up by the callback.
            var queue = GetQueue(sessionId);
            using (var handle = await _repository.GetSessionModelAsync(sessionId, SessionLock.LockWithWait).ConfigureAwait(false))
            {
                var model = handle.Model;
                var packageIdentifier = await _repository.GetPackageIdentifierAsync(sessionId).ConfigureAwait(false);
                var title = await _contentProvider.GetTemplateTitleAsync(packageIdentifier, templateName).ConfigureAwait(false);
                _currentSession.AssemblySessionId = sessionId;
                // FormatType is cast by value to OutputFormat, and no repeat context is passed.
                var result = await _documentAssembly.AssembleDocument(sessionId, model.ProductVersion, packageIdentifier, templateName, title,
                    () => ++queue.DocumentNumber, model.Answers, new DocumentAssemblyOptions { OutputFormat = (OutputFormat)formatType }, null).ConfigureAwait(false);
                var documents = new List<DocumentMetaInfo>();
                // A document is stored only when both the stream and its info come back. The
                // stream is disposed after it is added as an ongoing document.
                if (result.Document != null && result.DocumentInfo != null)
                {
                    using (result.Document)
                        await _repository.AddOngoingSessionDocumentAsync(model.Id, result.DocumentInfo.FileName, result.Document).ConfigureAwait(false);
                    documents.Add(result.DocumentInfo);
                }
                return new AssemblePendingInterviewQueueResult
                {
                    QueueState = model.QueueState,
                    AssembledDocuments = documents,
                    AssemblyErrors = string.IsNullOrEmpty(result.Error) ? Enumerable.Empty<string>() : new[] { result.Error },
                    UnansweredVariables = result.UnansweredVariables?.Count() ?? 0
                };
            }
        }

        public async Task<Uri> GetRuntimeUrlAsync(string sessionId)
        {
            var packageIdentifier = await _repository.GetPackageIdentifierAsync(sessionId).ConfigureAwait(false);
            // The runtime URL follows the runtime version of the session's package, mapped by the
            // configuration.
            return _configuration.GetRuntimeUrl(await _contentProvider.GetRuntimeVersionAsync(packageIdentifier).ConfigureAwait(false));
        }

        /// <summary>
        /// Assembles one template into the session. A thrown exception during the title lookup or
        /// the assembly becomes a pending error and skips the template, leaving the answers, queue
        /// and documents unchanged.
        /// </summary>
        private async Task AssembleAsync(string sessionId, AssemblySession model, SessionQueue queue, string templateName, List<RepeatContext> repeatContext)
        {
            var packageIdentifier = await _repository.GetPackageIdentifierAsync(sessionId).ConfigureAwait(false);
            _currentSession.AssemblySessionId = sessionId;
            DocumentAssemblyResult result;
            try
            {
                var title = await _contentProvider.GetTemplateTitleAsync(packageIdentifier, templateName).ConfigureAwait(false);
                result = await _documentAssembly.AssembleDocument(sessionId, model.ProductVersion, packageIdentifier, templateName, title,
                    () => ++queue.DocumentNumber, model.Answers, new DocumentAssemblyOptions(), repeatContext).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                queue.PendingErrors.Add(ex.Message);
                return;
            }

            if (!string.IsNullOrEmpty(result.Error)) queue.PendingErrors.Add(result.Error);
            // The replaced answers feed the next template assembled in the same pass, and the
            // caller's final SaveAsync stores them.
            if (result.Answers != null) model.Answers = result.Answers;
            // A null list is replaced by an empty one, so Result and InterviewSession can count it
            // safely.
            queue.Unanswered = result.UnansweredVariables ?? Enumerable.Empty<string>();
            // Requested assemblies join the tail of the queue in the order the result lists them.
            foreach (var item in result.PendingAssemblies ?? Enumerable.Empty<AssemblyItem>())
                queue.Pending.Enqueue(item);
            if (result.Document != null && result.DocumentInfo != null)
            {
                using (result.Document)
                    await _repository.AddDocumentAsync(model.Id, result.DocumentInfo.FileName, result.Document).ConfigureAwait(false);
                // The document is recorded in this pass's results only after it is stored in the
                // repository.
                queue.PendingDocuments.Add(result.DocumentInfo);
            }
        }

        /// <summary>
        /// Takes ownership of the input stream and disposes it after conversion. The returned PDF
        /// stream belongs to the caller.
        /// </summary>
        private async Task<Stream> ConvertToPdfAsync(Stream document)
        {
            using (document)
                return await _documentAssembly.ConvertDocxToPdfAsync(document).ConfigureAwait(false);
        }

        /// <summary>
        /// A null or unknown id throws KeyNotFoundException naming the id.
        /// </summary>
        private static SessionQueue GetQueue(string sessionId)
        {
            if (sessionId == null || !s_queues.TryGetValue(sessionId, out var queue))
                throw new KeyNotFoundException($"The session '{sessionId}' does not exist.");
            return queue;
        }

        /// <summary>
        /// The lists are copied, so a result handed out does not change when the queue changes
        /// later. HasPendingAssemblies and ShowContinueLink come from the same count.
        /// </summary>
        private ProcessQueueResult Result(SessionQueue queue, ProcessQueueState state) => new ProcessQueueResult
        {
            QueueState = state,
            AssembledDocuments = queue.PendingDocuments.ToList(),
            AssemblyErrors = queue.PendingErrors.ToList(),
            UnansweredVariables = queue.Unanswered.Count(),
            HasPendingAssemblies = queue.Pending.Count > 0,
            ShowContinueLink = queue.Pending.Count > 0,
            DownloadExpireTime = queue.DownloadExpireTime
        };

        /// <summary>One session as the interview sees it, read (and locked, if asked) until disposed.</summary>
        private sealed class InterviewSession : IInterviewSession
        {
            /// <summary>
            /// Wraps one session for the interview. Answers, position and timezone offset are
            /// snapshots that can be edited freely until UpdateAsync writes them back. The other
            /// properties read the model and queue live.
            /// </summary>
            private readonly AssemblySessionManager<TKey> _manager;
            private readonly ModelModificationHandle<AssemblySession> _handle;
            private readonly SessionQueue _queue;

            public InterviewSession(AssemblySessionManager<TKey> manager, ModelModificationHandle<AssemblySession> handle, SessionQueue queue)
            {
                _manager = manager;
                _handle = handle;
                _queue = queue;
                Answers = handle.Model.Answers;
                CurrentInterviewPosition = queue.Position;
                InterviewTimezoneOffset = queue.TimezoneOffset;
            }

            public string Answers { get; set; }
            public string CurrentInterviewPosition { get; set; }
            public int InterviewTimezoneOffset { get; set; }
            public ProcessQueueState Status => _handle.Model.QueueState;
            public ProductVersion ProductVersion => _handle.Model.ProductVersion;
            public string CurrentInterviewTemplate => _queue.CurrentTemplate;
            public IEnumerable<string> UnansweredVariables => _queue.Unanswered;
            public IEnumerable<DocumentMetaInfo> PendingAssembledDocuments => _queue.PendingDocuments.ToList();
            public IEnumerable<string> PendingAssemblyErrors => _queue.PendingErrors.ToList();
            /// <summary>
            /// Blocks on the repository's asynchronous call to fit the synchronous property.
            /// </summary>
            public IEnumerable<DocumentMetaInfo> AssembledDocuments => _manager._repository.GetAssembledDocumentsAsync(_handle.Model.SessionId).GetAwaiter().GetResult();
            public IEnumerable<string> AssemblyErrors => _queue.Errors.ToList();
            public bool HasPendingAssemblies => _queue.Pending.Count > 0;
            public DateTime? DownloadExpireTime => _queue.DownloadExpireTime;
            public bool ShowContinueLink => _queue.Pending.Count > 0;

            /// <summary>Stores the answers and interview position; changed answers make the stored previews stale.</summary>
            public async Task UpdateAsync()
            {
                var model = _handle.Model;
                // Strings compare by value here, so reassigning equal text does not count as a
                // change.
                var answersChanged = model.Answers != Answers;
                model.Answers = Answers;
                // Position and timezone offset live only in the in-memory queue, so SaveAsync does
                // not persist them.
                _queue.Position = CurrentInterviewPosition;
                _queue.TimezoneOffset = InterviewTimezoneOffset;
                await _handle.SaveAsync().ConfigureAwait(false);
                // Previews are removed only after the save, and only for the current template. A
                // completed session has no current template, so its previews stay.
                if (answersChanged && _queue.CurrentTemplate != null)
                    await _manager._repository.RemovePreviewsAsync(model.Id, _queue.CurrentTemplate).ConfigureAwait(false);
            }

            public Task<StoredFile> GetImageAsync(Guid imageId, bool asThumbnail, CancellationToken cancellationToken) => asThumbnail
                ? _manager._imageStore.GetThumbnailImageAsync(_handle.Model.SessionId, imageId, cancellationToken)
                : _manager._imageStore.GetImageAsync(_handle.Model.SessionId, imageId, cancellationToken);

            public Task<Guid> AddImageAsync(string mediaType, Stream stream) =>
                _manager._imageStore.SaveImageAsync(_handle.Model.SessionId, new StoredFile(mediaType, stream));

            public Task RemoveUnusedImages(IEnumerable<Guid> existingImages) =>
                _manager._imageStore.RemoveExcessSessionImagesAsync(_handle.Model.SessionId, existingImages);

            /// <summary>
            /// Disposing releases the handle and with it any lock taken in GetSessionAsync.
            /// </summary>
            public void Dispose() => _handle.Dispose();
        }

        /// <summary>The templates of one session's package.</summary>
        private sealed class PackageTemplateContentProvider : ITemplateContentProvider
        {
            /// <summary>
            /// Binds one package identifier so that callers pass only template or image names.
            /// </summary>
            private readonly IPackageContentProvider<TKey> _provider;
            private readonly TKey _packageIdentifier;

            public PackageTemplateContentProvider(IPackageContentProvider<TKey> provider, TKey packageIdentifier)
            {
                _provider = provider;
                _packageIdentifier = packageIdentifier;
            }

            public Task<Stream> GetManifestAsync(string templateName) => _provider.GetManifestAsync(_packageIdentifier, templateName);

            public Task<Stream> GetInterviewDefinitionAsync(string templateName) => _provider.GetInterviewDefinitionAsync(_packageIdentifier, templateName);

            public Task<Stream> GetImageAsync(string imageName) => _provider.GetImageAsync(_packageIdentifier, imageName);
        }
    }
}
