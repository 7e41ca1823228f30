using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core;

/// <summary>
/// Assembly runs through a worker; VerifyIsAvailable is meant to be called before assembly work is
/// sent to it.
/// </summary>
public interface IAssemblyWorker<TKey> where TKey : IPackageIdentifier
{
  Task VerifyIsAvailable();

  /// <summary>
  /// Responsible for making a call on the worker to create the assembled document.
  /// </summary>
  Task<AssemblyResult> AssembleDocumentAsync(TKey packagerIdentifier, string templateFileName, string answersXml, AssemblyOptions assemblyOptions, List<RepeatContext> repeatContext);
}
