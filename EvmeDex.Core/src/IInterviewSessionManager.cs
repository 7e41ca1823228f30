/*
 * Session-level operations for a running interview: opening a session, reading its versions,
 * templates and runtime URL, fetching documents and previews, and finishing, continuing,
 * assembling or resetting the interview queue.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EvmeDex.Core.Sessions;
using EvmeDex.Core.Types;
using TargetInterviewVersion = EvmeDex.Platform.Components.TargetInterviewVersion;

namespace EvmeDex.Core;

/// <summary>
/// A IInterviewSessionManager is responsible for creating and maintaining IInterviewSessions in the current running app instance.
/// </summary>
public interface IInterviewSessionManager
{
  /// <summary>
  /// Defaults to NoLock, so callers must opt into locking explicitly.
  /// </summary>
  Task<IInterviewSession> GetSessionAsync(string sessionId, SessionLock lockType = SessionLock.NoLock);

  Task<ProductVersion?> GetProductVersionAsync(string sessionId);

  Task<TargetInterviewVersion?> GetInterviewVersionAsync(string sessionId);

	/// <summary>
	/// The returned provider reads manifests, interview definitions and images by template or image
	/// name alone, without a package identifier.
	/// </summary>
	Task<ITemplateContentProvider> GetTemplateContentProviderAsync(string sessionId);

  Task<InterviewDef> GetInterviewDefinitionAsync(string sessionId, string templateName);

  /// <summary>
  /// Both document and preview fetches take a convertToPdf flag, and the preview fetch may return
  /// null.
  /// </summary>
  Task<Stream> GetDocumentStreamAsync(string sessionId, string documentFileName, bool convertToPdf);

  Task<Stream?> GetPreviewStreamAsync(string sessionId, string templateName, PreviewFormatType previewType, bool convertToPdf);

	string GetPreviewParserErrorPage(string errorDetails);

	string GetPreviewErrorPage(string errorDetails);

	/// <summary>
	/// Finishing, continuing and resetting all report their outcome through a ProcessQueueResult.
	/// </summary>
	Task<ProcessQueueResult> FinishCurrentInterviewAsync(string sessionId);

  Task<ProcessQueueResult> ContinueNextInterviewAsync(string sessionId);

  Task<AssemblePendingInterviewQueueResult> AssembleForOngoingInterview(string sessionId, string templateName, FormatType formatType);

  Task<ProcessQueueResult> ResetInterviewState(string sessionId);

  Task<Uri> GetRuntimeUrlAsync(string sessionId);

  Task<Stream> GetOngoingDocumentStreamAsync(string sessionId, string documentFileName);
}
