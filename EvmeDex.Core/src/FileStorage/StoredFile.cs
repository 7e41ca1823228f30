using System;
using System.IO;

namespace EvmeDex.Core.FileStorage;

/// <summary>
/// A file read from a store: its content stream and what is known about it. The stream goes to whoever serves
/// it (InterviewController hands it to the response inside `using (storedFile)`), so disposing leaves it open.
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

  public void Dispose() { }
}

public class StoredFileMetaInfo
{
  public string MimeType { get; set; }
}
