/*
 * Puts a common front on document assembly keyed by a package identifier: each public entry point
 * checks the worker version, stores the session id in the injected
 * CurrentAssemblySessionIdentifier, then hands off to the host's protected abstract overload. The
 * identifier object is mutable and shared with anything else given the same instance, so the id
 * must be set before the overload runs for that code to see the right session. The class also
 * names assembled files, and converts DOCX to PDF through the post-assembly worker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Core.DependencyInjection;
using EvmeDex.Core.Types;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core;

/// <summary>
/// Common part of the document assemblies: records the session being assembled for (so that image sources and the
/// like can find it) before handing the work to the host's own assembly, and names the assembled files.
/// </summary>
public abstract class BaseDocumentAssembly<TKey> : IDocumentAssembly<TKey> where TKey : IPackageIdentifier
{
  /// <summary>
  /// Written on each assembly call and never cleared here, so after an assembly it still holds the
  /// last session's id.
  /// </summary>
  private readonly CurrentAssemblySessionIdentifier _currentAssemblySession;
  private readonly IPostAssemblyWorker _postAssemblyWorker;

  protected BaseDocumentAssembly(CurrentAssemblySessionIdentifier currentAssemblySession, IPostAssemblyWorker postAssemblyWorker)
  {
    _currentAssemblySession = currentAssemblySession ?? throw new ArgumentNullException(nameof(currentAssemblySession));
    _postAssemblyWorker = postAssemblyWorker ?? throw new ArgumentNullException(nameof(postAssemblyWorker));
  }

  public Task<DocumentAssemblyResult> AssembleDocument(string sessionId, ProductVersion workerVersion, TKey packageIdentifier, string templateName,
    string templateTitle, Func<int> nextDocumentNumber, string answers, DocumentAssemblyOptions options, List<RepeatContext> repeatContext)
  {
    // The version check comes first, so an unsupported worker throws before the shared session id
    // is changed.
    ThrowIfUnsupportedWorkerVersion(workerVersion);
    _currentAssemblySession.AssemblySessionId = sessionId;
    return AssembleDocument(workerVersion, packageIdentifier, templateName, templateTitle, nextDocumentNumber, answers, options, repeatContext);
  }

  public Task<Stream> AssembleDocumentPreview(string sessionId, ProductVersion workerVersion, TKey packageIdentifier, string templateName, string answers, PreviewAssemblyOptions options)
  {
    ThrowIfUnsupportedWorkerVersion(workerVersion);
    _currentAssemblySession.AssemblySessionId = sessionId;
    return AssembleDocumentPreview(workerVersion, packageIdentifier, templateName, answers, options);
  }

  /// <summary>Converts through the post-assembly worker, with the fields updated as for any PDF output.</summary>
  public virtual Task<Stream> ConvertDocxToPdfAsync(Stream documentStream) =>
    _postAssemblyWorker.ConvertDocument(DocumentType.Docx, documentStream, DocumentType.PDF, new FileConversionOptionsDTO { UpdateFields = true });

  /// <summary>
  /// Must throw for a worker version the host cannot serve; returning normally lets the assembly go
  /// ahead.
  /// </summary>
  public abstract void ThrowIfUnsupportedWorkerVersion(ProductVersion workerVersion);

  protected abstract Task<DocumentAssemblyResult> AssembleDocument(ProductVersion workerVersion, TKey packageIdentifier, string templateName,
    string templateTitle, Func<int> nextDocumentNumber, string answers, DocumentAssemblyOptions options, List<RepeatContext> repeatContext);

  protected abstract Task<Stream> AssembleDocumentPreview(ProductVersion workerVersion, TKey packageIdentifier, string templateName, string answers, PreviewAssemblyOptions options);

  /// <summary>The file name of the session's next document: its number, its title made safe for a file name, and the type's extension.</summary>
  protected static string GetDocumentFileName(Func<int> nextDocumentNumber, string title, DocumentType documentType)
  {
    var invalid = Path.GetInvalidFileNameChars();
    // Each character that is invalid in a file name becomes an underscore, then the result is
    // trimmed; a null title counts as empty. Example: the title "A/B " with number 3 and
    // DocumentType.Docx gives "3 A_B.docx", and a blank title gives "Document3.docx".
    var safeTitle = new string((title ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
    // The counter is called once per name, after the title is cleaned, so each call uses up one
    // document number.
    var number = nextDocumentNumber();
    return (safeTitle.Length == 0 ? $"Document{number}" : $"{number} {safeTitle}") + GetExtension(documentType);
  }

  private static string GetExtension(DocumentType documentType)
  {
    switch (documentType)
    {
      case DocumentType.PlainText: return ".txt";
      case DocumentType.WordPerfect: return ".wpd";
      case DocumentType.RTF: return ".rtf";
      case DocumentType.Docx: return ".docx";
      case DocumentType.PDF: return ".pdf";
      case DocumentType.HTML:
      case DocumentType.HTMLwDataURIs: return ".html";
      case DocumentType.MHTML: return ".mht";
      case DocumentType.FlatOpc: return ".xml";
      case DocumentType.OpenDocument: return ".odt";
      // A document type without a case here gets no extension at all.
      default: return string.Empty;
    }
  }
}
