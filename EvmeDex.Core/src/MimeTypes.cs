using System.Web;

namespace EvmeDex.Core;

/// <summary>The MIME type of a file, from its name's extension.</summary>
public static class MimeTypes
{
  public static string GetMimeType(string fileName) => MimeMapping.GetMimeMapping(fileName);
}
