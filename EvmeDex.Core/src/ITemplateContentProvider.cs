/*
 * Reads manifests, interview definitions and images by name alone, with no package identifier
 * passed.
 */
using System.IO;
using System.Threading.Tasks;

namespace EvmeDex.Core;

public interface ITemplateContentProvider
{
  Task<Stream> GetManifestAsync(string templateName);

  Task<Stream> GetInterviewDefinitionAsync(string templateName);

  Task<Stream> GetImageAsync(string imageName);
}
