using System;
using System.IO;

namespace EvmeDex.Core;

/// <summary>
/// A template's interview definition as a session serves it: its content, content type and the version of the
/// definition format. The content goes to whoever serves it (InterviewController hands it to the response, or
/// compresses and closes it itself), so disposing the definition leaves the content open.
/// </summary>
public sealed class InterviewDef : IDisposable
{
  /// <summary>From this version on, definitions load their scripts through the session-aware single loader.</summary>
  public const int SessionAwareInterviewDefinitionsVersion = 2;

  public InterviewDef(Stream content, string contentType, int version)
  {
    Content = content;
    ContentType = contentType;
    Version = version;
  }

  public Stream Content { get; set; }
  public string ContentType { get; }
  public int Version { get; }

  public void Dispose() { }
}
