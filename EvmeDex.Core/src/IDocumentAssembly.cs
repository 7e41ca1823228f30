/*
 * Contract for assembling a template into a document or a preview, converting DOCX to PDF, and
 * rejecting unsupported worker versions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Utility.Collections;

namespace EvmeDex.Core;

public interface IDocumentAssembly<TKey> where TKey : IPackageIdentifier
{
  /// <summary>
  /// nextDocumentNumber is a callback, so a number is drawn only when the implementation invokes
  /// it.
  /// </summary>
  Task<DocumentAssemblyResult> AssembleDocument(
    string sessionId,
    ProductVersion workerVersion,
    TKey packageIdentifier,
    string templateName,
    string templateTitle,
    Func<int> nextDocumentNumber,
    string answers,
    DocumentAssemblyOptions options,
    List<RepeatContext> repeatContext);

  Task<Stream> AssembleDocumentPreview(string sessionId, ProductVersion workerVersion, TKey packageIdentifier, string templateName, string answers, PreviewAssemblyOptions options);

	Task<Stream> ConvertDocxToPdfAsync(Stream documentStream);

	/// <summary>
	/// Reports an unsupported version by throwing, since it returns nothing.
	/// </summary>
	void ThrowIfUnsupportedWorkerVersion(ProductVersion workerVersion);
}
