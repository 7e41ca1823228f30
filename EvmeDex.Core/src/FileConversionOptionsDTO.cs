using System.Collections.Generic;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core;

/// <summary>How a document is converted: fields to refresh, PDF output flags and permissions, passwords, text encoding and metadata.</summary>
public class FileConversionOptionsDTO
{
  public bool UpdateFields { get; set; }
  public PdfOutputFlags PdfOutputFlags { get; set; }
  public PdfPermissions PdfPermissions { get; set; }
  public string UserPassword { get; set; }
  public string OwnerPassword { get; set; }
  public string Encoding { get; set; }
  public List<MetadataValue> MetadataValues { get; set; } = new List<MetadataValue>();
}

/// <summary>A document metadata entry set on conversion.</summary>
public class MetadataValue
{
  public string Name { get; set; }
  public string Value { get; set; }
}
