/*
 * Reads a package's manifests, interview definitions, images, template names and titles,
 * main-template properties and runtime version, each keyed by the package identifier.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TargetInterviewVersion = EvmeDex.Platform.Components.TargetInterviewVersion;

namespace EvmeDex.Core;

public interface IPackageContentProvider<TKey> where TKey : IPackageIdentifier
{
  Task<Stream> GetManifestAsync(TKey packageIdentifier, string templateFileName);

  Task<Stream> GetInterviewDefinitionAsync(TKey packageIdentifier, string templateFileName);

  Task<Stream> GetImageAsync(TKey packageIdentifier, string imageFileName);

  /// <summary>
  /// The tuple supplies the template name, worker version and interview version that
  /// IAssemblySessionRepository.CreateSessionAsync takes.
  /// </summary>
  Task<(string templateFileName, ProductVersion presetWorkerVersion, TargetInterviewVersion targetInterviewVersion)> GetMainTemplatePropertiesAsync(TKey packageIdentifier);

  Task<string> GetTemplateTitleAsync(TKey packageIdentifier, string templateFileName);

  Task<List<string>> GetTemplateNames(TKey packageIdentifier);

  Task<RuntimeVersion> GetRuntimeVersionAsync(TKey packageIdentifier);
}
