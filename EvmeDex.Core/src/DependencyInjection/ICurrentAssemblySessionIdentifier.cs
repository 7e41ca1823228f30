/*
 * Supplies the assembly session id as a single read-only string.
 */
namespace EvmeDex.Core.DependencyInjection;

public interface ICurrentAssemblySessionIdentifier
{
  string AssemblySessionId { get; }
}
