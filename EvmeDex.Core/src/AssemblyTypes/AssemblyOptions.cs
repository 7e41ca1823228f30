using EvmeDex.Core.Types;

namespace EvmeDex.Core.AssemblyTypes;

/// <summary>Options of one assembly, as the assembly worker takes them.</summary>
public class AssemblyOptions
{
  /// <summary>Set for a preview; templates see it as the answer HD_PREVIEWASSEMBLY.</summary>
  public bool IsPreview { get; set; }
  /// <summary>Assemble with the field markup left in the document.</summary>
  public bool AssembleWithMarkup { get; set; }
  /// <summary>The user's offset from UTC in minutes, for date calculations.</summary>
  public int DefaultUtcOffset { get; set; }
}

/// <summary>Options of a session's document assembly.</summary>
public class DocumentAssemblyOptions
{
  public OutputFormat OutputFormat { get; set; }
  public bool AssembleWithMarkup { get; set; }
  public int DefaultUtcOffset { get; set; }

  public AssemblyOptions ToAssemblyOptions() => new AssemblyOptions { IsPreview = false, AssembleWithMarkup = AssembleWithMarkup, DefaultUtcOffset = DefaultUtcOffset };
}

/// <summary>Options of a preview assembly.</summary>
public class PreviewAssemblyOptions
{
  public PreviewFormatType PreviewFormat { get; set; }
  public bool AssembleWithMarkup { get; set; }
  public int DefaultUtcOffset { get; set; }

  public AssemblyOptions ToAssemblyOptions() => new AssemblyOptions { IsPreview = true, AssembleWithMarkup = AssembleWithMarkup, DefaultUtcOffset = DefaultUtcOffset };
}
