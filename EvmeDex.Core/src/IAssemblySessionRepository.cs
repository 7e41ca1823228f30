/*
 * Persistence contract for assembly sessions: their answers, assembled and ongoing documents,
 * previews, image ids and package keys, plus bulk removal of expired sessions.
 * TargetInterviewVersion here is the aliased EvmeDex.Platform.Components type, not the
 * EvmeDex.Core enum of the same name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.Models;
using EvmeDex.Core.Sessions;
using EvmeDex.Core.Types;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Utility.Collections;
using Constants = EvmeDex.Core.Constants;
using TargetInterviewVersion = EvmeDex.Platform.Components.TargetInterviewVersion;

namespace EvmeDex.Core;

public interface IAssemblySessionRepository<TKey> where TKey : IPackageIdentifier
{
  /// <summary>
  /// The template name, worker version and interview version line up with the tuple returned by
  /// IPackageContentProvider.GetMainTemplatePropertiesAsync for the same package.
  /// </summary>
  Task<string> CreateSessionAsync(TKey packageIdentifier, string mainTemplateName, ProductVersion workerVersion, string answers, ExternalImageStoreDetails imageStoreDetails, SessionOptionsDTO options, TargetInterviewVersion targetInterviewVersion);

  Task RemoveSessionAsync(string sessionId);

  /// <summary>
  /// With either locking option, the returned handle keeps the session locked until it is disposed.
  /// LockWithNoWait gives null instead of waiting when the lock is already held.
  /// </summary>
  Task<ModelModificationHandle<AssemblySession>> GetSessionModelAsync(string sessionId, SessionLock lockType = SessionLock.NoLock);

  Task<SessionStateDTO> GetSessionWithIdleDurationAsync(string sessionId);

  Task<ProcessQueueState> GetSessionProcessQueueStateAsync(string sessionId);

  Task<string> GetAnswersAsync(string sessionId);

  Task<IReadOnlyList<DocumentMetaInfo>> GetAssembledDocumentsAsync(string sessionId);

  Task<ProductVersion?> GetProductVersionAsync(string sessionId);

  Task<TargetInterviewVersion?> GetInterviewVersionAsync(string sessionId);

  /// <summary>
  /// Adding and removing documents, and the preview calls, identify the session by a long, while
  /// most other lookups take the string id.
  /// </summary>
  Task AddDocumentAsync(long sessionId, string documentFileName, Stream stream);

  Task<ISet<Guid>> GetImageIdentifiersAsync(string sessionId);

  Task RemoveDocumentAsync(long sessionId, string documentFileName);

  Task<Stream?> GetDocumentAsync(string sessionId, string documentFileName);

  Task StorePreviewAsync(long sessionId, string templateName, PreviewFormatType previewFormat, Stream previewDocument);

  Task RemovePreviewsAsync(long sessionId, string templateName);

  Task<Stream?> GetPreviewAsync(long sessionId, string templateName, PreviewFormatType previewFormat);

  string GetPreviewParserErrorPage(string errorDetails);

  string GetPreviewErrorPage(string errorDetails);

  Task<TKey?> GetPackageIdentifierAsync(string sessionId);

  Task RemoveExpiredSessionsAsync(CancellationToken cancellation);

  Task<IEnumerable<TKey>> GetPackageIdsOfSessionsAsync(CancellationToken cancellation);

  Task AddOngoingSessionDocumentAsync(long sessionId, string documentFileName, Stream stream);

  /// <summary>
  /// Ongoing documents are stored apart from assembled ones and are removed for a whole session at
  /// once.
  /// </summary>
  Task<Stream?> GetOnGoingSessionDocumentAsync(string sessionId, string documentFileName);

  Task RemoveOnGoingSessionDocumentsAsync(long sessionId);
}
