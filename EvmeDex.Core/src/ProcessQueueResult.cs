using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.Types;

namespace EvmeDex.Core;

/// <summary>Where a session's queue of interviews and assemblies stands after a step, and what it has produced.</summary>
public class ProcessQueueResult
{
  public ProcessQueueState QueueState { get; set; }
  public IEnumerable<DocumentMetaInfo> AssembledDocuments { get; set; } = Enumerable.Empty<DocumentMetaInfo>();
  public IEnumerable<string> AssemblyErrors { get; set; } = Enumerable.Empty<string>();
  public int UnansweredVariables { get; set; }
  public bool HasPendingAssemblies { get; set; }
  public bool ShowContinueLink { get; set; }
  public DateTime? DownloadExpireTime { get; set; }
}

/// <summary>The result of assembling documents while an interview is still going on.</summary>
public class AssemblePendingInterviewQueueResult : ProcessQueueResult
{
}
