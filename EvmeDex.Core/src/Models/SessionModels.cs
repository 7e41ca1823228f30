using System;
using System.Threading.Tasks;
using EvmeDex.Core.Types;
using TargetInterviewVersion = EvmeDex.Platform.Components.TargetInterviewVersion;

namespace EvmeDex.Core.Models;

/// <summary>Where a host keeps a session's answer images outside the session, if it does.</summary>
public class ExternalImageStoreDetails
{
}

/// <summary>How a new session behaves.</summary>
public class SessionOptionsDTO
{
  public SessionOptionsDTO(bool presentInterview, bool presentEndOfInterview, TimeSpan documentLifetime)
  {
    PresentInterview = presentInterview;
    PresentEndOfInterview = presentEndOfInterview;
    DocumentLifetime = documentLifetime;
  }

  public bool PresentInterview { get; }
  public bool PresentEndOfInterview { get; }
  /// <summary>How long assembled documents stay available for download after the session ends.</summary>
  public TimeSpan DocumentLifetime { get; }
}

/// <summary>A session's state as reported to its host.</summary>
public class SessionStateDTO
{
  public string SessionId { get; set; }
  public ProcessQueueState QueueState { get; set; }
  public TimeSpan IdleDuration { get; set; }
}

/// <summary>The stored model of an assembly session.</summary>
public class AssemblySession
{
  public long Id { get; set; }
  public string SessionId { get; set; }
  public string Answers { get; set; }
  public ProcessQueueState QueueState { get; set; }
  public ProductVersion ProductVersion { get; set; }
  public TargetInterviewVersion TargetInterviewVersion { get; set; }
  public DateTime LastAccessed { get; set; }
}

/// <summary>
/// A model read under a session lock: changes are made to Model and stored by SaveAsync; disposing the handle
/// releases the lock.
/// </summary>
public sealed class ModelModificationHandle<T> : IDisposable
{
  private readonly Func<T, Task> _save;
  private readonly Action _release;
  private bool _disposed;

  public ModelModificationHandle(T model, Func<T, Task> save, Action release)
  {
    Model = model;
    _save = save;
    _release = release;
  }

  public T Model { get; }

  public Task SaveAsync() => _save != null ? _save(Model) : Task.CompletedTask;

  public void Dispose()
  {
    if (_disposed) return;
    _disposed = true;
    _release?.Invoke();
  }
}
