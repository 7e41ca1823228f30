using System;
using System.IO;

namespace EvmeDex.Core.FileStorage;

/// <summary>
/// A file read from a store: its content stream and what is known about it. Disposing it closes the stream.
/// </summary>
public class StoredFile : IDisposable
{
  public StoredFile(string mimeType, Stream file)
  {
    MetaInfo = new StoredFileMetaInfo { MimeType = mimeType };
    File = file;
  }

  public StoredFileMetaInfo MetaInfo { get; }
  public Stream File { get; }

  public void Dispose() => File?.Dispose();
}

public class StoredFileMetaInfo
{
  public string MimeType { get; set; }
}
