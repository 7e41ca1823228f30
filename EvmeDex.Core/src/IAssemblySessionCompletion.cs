/*
 * Marks a host app's session completed, either now or at a scheduled execution time.
 */
using System;

namespace EvmeDex.Core;

public interface IAssemblySessionCompletion
{
  void ScheduleSessionCompleted(string hostAppId, string sessionId, DateTime executionTime);

  void SessionCompleted(string hostAppId, string sessionId);
}
