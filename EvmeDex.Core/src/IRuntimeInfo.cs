/*
 * Describes one runtime version with its URL and path, as listed by AllRuntimes.
 */
using System;

namespace EvmeDex.Core;

public interface IRuntimeInfo
{
  RuntimeVersion Version { get; }
  Uri Url { get; }
  string Path { get; }
}
