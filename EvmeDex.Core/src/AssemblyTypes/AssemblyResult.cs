using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.Types;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.AssemblyTypes;

/// <summary>A further assembly that a template asked for: its template and whether it runs without asking the user.</summary>
public class AssemblyItem
{
  public AssemblyItem(string templateFileName, bool automatic, List<RepeatContext> repeatContext = null)
  {
    TemplateFileName = templateFileName;
    Automatic = automatic;
    RepeatContext = repeatContext;
  }

  public string TemplateFileName { get; }
  public bool Automatic { get; }
  public List<RepeatContext> RepeatContext { get; }
}

/// <summary>
/// What the assembly worker gives back: the document (if the template type makes one) with its post-processing wishes,
/// the updated answers, the further assemblies asked for, the variables marked unanswered and the templates inserted;
/// or an error.
/// </summary>
public class AssemblyResult
{
  private static readonly IEnumerable<string> NoStrings = Enumerable.Empty<string>();

  /// <param name="parserStack">The parser's stack where the error arose (read by nothing yet).</param>
  public AssemblyResult(string assemblyError, System.Collections.IEnumerable parserStack)
  {
    AssemblyError = assemblyError;
    PendingAssemblies = Enumerable.Empty<AssemblyItem>();
    UnansweredVariables = NoStrings;
    InsertedTemplates = NoStrings;
  }

  public AssemblyResult(string answers, IEnumerable<AssemblyItem> pendingAssemblies, IEnumerable<string> unansweredVariables, IEnumerable<string> insertedTemplates)
  {
    Answers = answers;
    PendingAssemblies = pendingAssemblies ?? Enumerable.Empty<AssemblyItem>();
    UnansweredVariables = unansweredVariables ?? NoStrings;
    InsertedTemplates = insertedTemplates ?? NoStrings;
  }

  public AssemblyResult(Stream document, DocumentType documentType, bool updateTableOfContents, bool outputAsPdf, string documentTitle,
    string answers, IEnumerable<AssemblyItem> pendingAssemblies, IEnumerable<string> unansweredVariables, IEnumerable<string> insertedTemplates)
    : this(answers, pendingAssemblies, unansweredVariables, insertedTemplates)
  {
    Document = document;
    DocumentType = documentType;
    UpdateTableOfContents = updateTableOfContents;
    OutputAsPDF = outputAsPdf;
    DocumentTitle = documentTitle;
  }

  public Stream Document { get; }
  public bool HasDocument => Document != null;
  public DocumentType DocumentType { get; }
  public bool UpdateTableOfContents { get; }
  public bool OutputAsPDF { get; }
  public string DocumentTitle { get; }
  public string Answers { get; }
  public IEnumerable<AssemblyItem> PendingAssemblies { get; }
  public IEnumerable<string> UnansweredVariables { get; }
  public IEnumerable<string> InsertedTemplates { get; }
  public string AssemblyError { get; }
  public bool HasAssemblyError => AssemblyError != null;
}

/// <summary>A session's assembled document: where it is stored and what came with it.</summary>
public class DocumentAssemblyResult
{
  public DocumentMetaInfo DocumentInfo { get; set; }
  public Stream Document { get; set; }
  public string Answers { get; set; }
  public IEnumerable<string> UnansweredVariables { get; set; }
  public IEnumerable<AssemblyItem> PendingAssemblies { get; set; }
  public IEnumerable<string> InsertedTemplates { get; set; }
  public string Error { get; set; }
}
