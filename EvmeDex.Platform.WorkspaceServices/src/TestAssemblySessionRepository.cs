/*
 * Keeps test-assembly sessions in memory for the life of the process and puts their documents,
 * ongoing-session documents and previews in files under a folder per session. Each session has two
 * keys: the string session id that callers hold, and a numeric id that names its folder and is
 * used by the document and preview methods. Locked model access is serialized by a one-slot
 * semaphore per session, and each session's document list is guarded by locking the list itself.
 * Reading the model refreshes its last-access time, which RemoveExpiredSessionsAsync compares with
 * the session options' document lifetime to drop idle sessions and delete their folders.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.Models;
using EvmeDex.Core.Sessions;
using EvmeDex.Core.Types;
using TargetInterviewVersion = EvmeDex.Platform.Components.TargetInterviewVersion;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// The sessions of test assemblies, kept for the life of the program: the session models in memory, their
    /// documents and previews as files under <see cref="TestAssemblyTempFolder"/> (deleted when the web host
    /// stops).
    /// </summary>
    internal sealed class TestAssemblySessionRepository : IAssemblySessionRepository<TestMainTemplatePath>
    {
        /// <summary>
        /// Lazy uses its default thread-safe mode, so concurrent first calls still build a single
        /// repository.
        /// </summary>
        public static TestAssemblySessionRepository Instance => s_instance.Value;

        private static readonly Lazy<TestAssemblySessionRepository> s_instance =
            new Lazy<TestAssemblySessionRepository>(() => new TestAssemblySessionRepository());

        /// <summary>The folder of everything the test assemblies write, unique to this process.</summary>
        public static string TestAssemblyTempFolder { get; } =
            Path.Combine(Path.GetTempPath(), "EvmeDex.WorkspaceServices", System.Diagnostics.Process.GetCurrentProcess().Id.ToString());

        /// <summary>The working folder of the assemblies and conversions.</summary>
        public static string TemporaryWorkingFolder { get; } = Path.Combine(TestAssemblyTempFolder, "Working");

        /// <summary>
        /// Per-session state. Model is the same object that every handle from GetSessionModelAsync
        /// exposes, so changes made through a handle are seen at once by the other methods.
        /// </summary>
        private sealed class Entry
        {
            public AssemblySession Model;
            public TestMainTemplatePath PackageIdentifier;
            public string MainTemplateName;
            public SessionOptionsDTO Options;
            /// <summary>
            /// One slot: only one locked handle per session can be out at a time.
            /// </summary>
            public readonly SemaphoreSlim Lock = new SemaphoreSlim(1, 1);
            /// <summary>
            /// Guarded by lock(Documents), because several assemblies can add or remove documents
            /// at once.
            /// </summary>
            public readonly List<DocumentMetaInfo> Documents = new List<DocumentMetaInfo>();
        }

        /// <summary>
        /// Keyed by the string session id. Looking a session up by its numeric id scans the values
        /// (see GetById).
        /// </summary>
        private readonly ConcurrentDictionary<string, Entry> _sessions = new ConcurrentDictionary<string, Entry>();
        /// <summary>
        /// Only changed through Interlocked.Increment, so the first session gets 1 and no two
        /// sessions share a number or a folder.
        /// </summary>
        private long _lastId;

        private TestAssemblySessionRepository() { }

        public Task<string> CreateSessionAsync(TestMainTemplatePath packageIdentifier, string mainTemplateName, ProductVersion workerVersion, string answers,
            ExternalImageStoreDetails imageStoreDetails, SessionOptionsDTO options, TargetInterviewVersion targetInterviewVersion)
        {
            var id = Interlocked.Increment(ref _lastId);
            var sessionId = Guid.NewGuid().ToString("N");
            // No folder is created here; the session's folder first appears when one of its files
            // is written.
            _sessions[sessionId] = new Entry
            {
                Model = new AssemblySession
                {
                    Id = id,
                    SessionId = sessionId,
                    Answers = answers,
                    QueueState = ProcessQueueState.PendingInterview,
                    ProductVersion = workerVersion,
                    TargetInterviewVersion = targetInterviewVersion,
                    LastAccessed = DateTime.UtcNow
                },
                PackageIdentifier = packageIdentifier,
                MainTemplateName = mainTemplateName,
                Options = options
            };
            return Task.FromResult(sessionId);
        }

        public Task RemoveSessionAsync(string sessionId)
        {
            // An unknown id is a no-op. For a known one, the entry leaves the dictionary first and
            // then its whole folder is deleted.
            if (_sessions.TryRemove(sessionId, out var entry))
                DeleteFolder(SessionFolder(entry.Model.Id));
            return Task.CompletedTask;
        }

        public async Task<ModelModificationHandle<AssemblySession>> GetSessionModelAsync(string sessionId, SessionLock lockType = SessionLock.NoLock)
        {
            var entry = Get(sessionId);
            // LockWithWait waits for the slot. LockWithNoWait tries once and returns null if the
            // slot is taken. NoLock does not touch the semaphore.
            if (lockType == SessionLock.LockWithWait)
                await entry.Lock.WaitAsync().ConfigureAwait(false);
            else if (lockType == SessionLock.LockWithNoWait && !entry.Lock.Wait(0))
                return null;
            // Every read counts as activity, so even a NoLock read restarts the idle time that
            // expiry measures.
            entry.Model.LastAccessed = DateTime.UtcNow;
            // A release delegate is given only when a slot was taken, so a NoLock handle cannot
            // free a slot someone else holds.
            Action release = lockType == SessionLock.NoLock ? (Action)null : () => entry.Lock.Release();
            // The model lives only in memory, so the update callback has nothing to store and
            // returns a completed task.
            return new ModelModificationHandle<AssemblySession>(entry.Model, m => Task.CompletedTask, release);
        }

        public Task<SessionStateDTO> GetSessionWithIdleDurationAsync(string sessionId)
        {
            var model = Get(sessionId).Model;
            // IdleDuration is the time since the last model read; a session last read five minutes
            // ago gives 00:05:00.
            return Task.FromResult(new SessionStateDTO { SessionId = sessionId, QueueState = model.QueueState, IdleDuration = DateTime.UtcNow - model.LastAccessed });
        }

        public Task<ProcessQueueState> GetSessionProcessQueueStateAsync(string sessionId) => Task.FromResult(Get(sessionId).Model.QueueState);

        public Task<string> GetAnswersAsync(string sessionId) => Task.FromResult(Get(sessionId).Model.Answers);

        public Task<IReadOnlyList<DocumentMetaInfo>> GetAssembledDocumentsAsync(string sessionId)
        {
            var entry = Get(sessionId);
            // The copy is taken inside the lock, so the caller gets a snapshot that later adds and
            // removes do not change.
            lock (entry.Documents) return Task.FromResult<IReadOnlyList<DocumentMetaInfo>>(entry.Documents.ToList());
        }

        /// <summary>
        /// Unlike Get, an unknown session gives null here instead of an exception; the same holds
        /// for GetInterviewVersionAsync and GetPackageIdentifierAsync.
        /// </summary>
        public Task<ProductVersion?> GetProductVersionAsync(string sessionId) =>
            Task.FromResult(_sessions.TryGetValue(sessionId, out var e) ? e.Model.ProductVersion : (ProductVersion?)null);

        public Task<TargetInterviewVersion?> GetInterviewVersionAsync(string sessionId) =>
            Task.FromResult(_sessions.TryGetValue(sessionId, out var e) ? e.Model.TargetInterviewVersion : (TargetInterviewVersion?)null);

        public async Task AddDocumentAsync(long sessionId, string documentFileName, Stream stream)
        {
            var entry = GetById(sessionId);
            // The file goes in first, so the list never names a document before its file exists.
            // An existing file of the same name is overwritten.
            await WriteFileAsync(Path.Combine(SessionFolder(sessionId), "Documents", documentFileName), stream).ConfigureAwait(false);
            lock (entry.Documents)
            {
                // Removing any earlier entry of this name keeps one entry per file name. The title
                // is the name without its extension, so "Letter.docx" gives "Letter".
                entry.Documents.RemoveAll(d => d.FileName == documentFileName);
                entry.Documents.Add(new DocumentMetaInfo { FileName = documentFileName, Title = Path.GetFileNameWithoutExtension(documentFileName) });
            }
        }

        /// <summary>Test sessions keep their images in the image store, not with the session.</summary>
        public Task<ISet<Guid>> GetImageIdentifiersAsync(string sessionId)
        {
            // Called only so that an unknown session throws.
            Get(sessionId);
            return Task.FromResult<ISet<Guid>>(new HashSet<Guid>());
        }

        public Task RemoveDocumentAsync(long sessionId, string documentFileName)
        {
            var entry = GetById(sessionId);
            lock (entry.Documents) entry.Documents.RemoveAll(d => d.FileName == documentFileName);
            // The entry leaves the list before the file is deleted, so a reader of the list is
            // never sent to a file that is already gone.
            DeleteFile(Path.Combine(SessionFolder(sessionId), "Documents", documentFileName));
            return Task.CompletedTask;
        }

        public Task<Stream> GetDocumentAsync(string sessionId, string documentFileName) =>
            OpenFile(Path.Combine(SessionFolder(Get(sessionId).Model.Id), "Documents", documentFileName));

        public Task StorePreviewAsync(long sessionId, string templateName, PreviewFormatType previewFormat, Stream previewDocument) =>
            WriteFileAsync(PreviewPath(sessionId, templateName, previewFormat), previewDocument);

        public Task RemovePreviewsAsync(long sessionId, string templateName)
        {
            // Tries every format, whether or not a preview was stored for it; missing files are
            // skipped.
            foreach (PreviewFormatType format in Enum.GetValues(typeof(PreviewFormatType)))
                DeleteFile(PreviewPath(sessionId, templateName, format));
            return Task.CompletedTask;
        }

        public Task<Stream> GetPreviewAsync(long sessionId, string templateName, PreviewFormatType previewFormat) =>
            OpenFile(PreviewPath(sessionId, templateName, previewFormat));

        public string GetPreviewParserErrorPage(string errorDetails) =>
            ErrorPage("The template could not be read.", errorDetails);

        public string GetPreviewErrorPage(string errorDetails) =>
            ErrorPage("The preview could not be made.", errorDetails);

        public Task<TestMainTemplatePath> GetPackageIdentifierAsync(string sessionId) =>
            Task.FromResult(_sessions.TryGetValue(sessionId, out var e) ? e.PackageIdentifier : null);

        /// <summary>A session expires when it has been idle longer than its documents' lifetime.</summary>
        public async Task RemoveExpiredSessionsAsync(CancellationToken cancellation)
        {
            // Iterates a snapshot, so removing sessions during the loop is allowed.
            foreach (var pair in _sessions.ToArray())
            {
                cancellation.ThrowIfCancellationRequested();
                // A missing options object or a lifetime of zero or less means the session never
                // expires. With a 30-minute lifetime, a session idle for 31 minutes is removed.
                var lifetime = pair.Value.Options?.DocumentLifetime ?? TimeSpan.Zero;
                if (lifetime > TimeSpan.Zero && DateTime.UtcNow - pair.Value.Model.LastAccessed > lifetime)
                    await RemoveSessionAsync(pair.Key).ConfigureAwait(false);
            }
        }

        public Task<IEnumerable<TestMainTemplatePath>> GetPackageIdsOfSessionsAsync(CancellationToken cancellation) =>
            Task.FromResult<IEnumerable<TestMainTemplatePath>>(_sessions.Values.Select(e => e.PackageIdentifier).ToList());

        public Task AddOngoingSessionDocumentAsync(long sessionId, string documentFileName, Stream stream)
        {
            // Called only to throw for an unknown session before anything is written.
            GetById(sessionId);
            return WriteFileAsync(Path.Combine(SessionFolder(sessionId), "Ongoing", documentFileName), stream);
        }

        public Task<Stream> GetOnGoingSessionDocumentAsync(string sessionId, string documentFileName) =>
            OpenFile(Path.Combine(SessionFolder(Get(sessionId).Model.Id), "Ongoing", documentFileName));

        public Task RemoveOnGoingSessionDocumentsAsync(long sessionId)
        {
            // There is no existence check: an unknown id simply has no folder to delete.
            DeleteFolder(Path.Combine(SessionFolder(sessionId), "Ongoing"));
            return Task.CompletedTask;
        }

        private Entry Get(string sessionId)
        {
            // A null id raises the same KeyNotFoundException as an unknown one, instead of the
            // dictionary's ArgumentNullException.
            if (sessionId == null || !_sessions.TryGetValue(sessionId, out var entry))
                throw new KeyNotFoundException($"The session '{sessionId}' does not exist.");
            return entry;
        }

        private Entry GetById(long id) =>
            _sessions.Values.FirstOrDefault(e => e.Model.Id == id) ?? throw new KeyNotFoundException($"The session {id} does not exist.");

        private static string SessionFolder(long id) => Path.Combine(TestAssemblyTempFolder, "Sessions", id.ToString());

        private static string PreviewPath(long sessionId, string templateName, PreviewFormatType format) =>
            Path.Combine(SessionFolder(sessionId), "Previews", Path.GetFileName(templateName) + "." + format);

        private static async Task WriteFileAsync(string path, Stream content)
        {
            // Creates the session, Documents, Ongoing or Previews folder when it does not exist
            // yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // FileMode.Create truncates an existing file, and FileShare.None keeps the file closed
            // to readers while it is being written.
            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                await content.CopyToAsync(file).ConfigureAwait(false);
        }

        private static Task<Stream> OpenFile(string path)
        {
            // The caller owns and must dispose the returned stream; a missing file gives null, not
            // an exception.
            return Task.FromResult<Stream>(File.Exists(path) ? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read) : null);
        }

        private static void DeleteFile(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        private static void DeleteFolder(string path)
        {
            if (Directory.Exists(path)) Directory.Delete(path, true);
        }

        private static string ErrorPage(string title, string details) =>
            $"<!DOCTYPE html><html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body><h3>{WebUtility.HtmlEncode(title)}</h3><pre>{WebUtility.HtmlEncode(details)}</pre></body></html>";
    }
}
