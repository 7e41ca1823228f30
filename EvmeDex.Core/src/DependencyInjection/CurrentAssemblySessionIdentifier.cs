namespace EvmeDex.Core.DependencyInjection;

/// <summary>The session the current assembly (one lifetime scope) works for; set by the document assembly before it assembles.</summary>
public class CurrentAssemblySessionIdentifier : ICurrentAssemblySessionIdentifier
{
  public string AssemblySessionId { get; set; }
}
