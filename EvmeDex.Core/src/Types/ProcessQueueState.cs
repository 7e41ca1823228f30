namespace EvmeDex.Core.Types;

/// <summary>
/// These are the processing states that a session can be in.
/// </summary>
public enum ProcessQueueState
{
  /// <summary>
  /// Indicates that there are no remaining interview questions or documents that need to be assembled for a given session.
  /// </summary>
  IsComplete = 0,

  /// <summary>
  /// Indicates that there are interview questions but there are currently none available and no documents currently ready for the user to download.
  /// </summary>
  PendingInterview,

  /// <summary>
  /// It indicates that the entire interview is done and at least one document is available to download.
  /// </summary>
  EndOfInterview,

  /// <summary>
  /// This indicates the HDA service is currently assembling the document(s) for the interview.
  /// </summary>
  AssemblingDocument
}
