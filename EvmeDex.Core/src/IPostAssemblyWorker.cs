/*
 * Post-assembly processing: converting a document between DocumentType kinds with conversion
 * options, and updating a document's fields.
 */
using EvmeDex.Core.Types;
using System.IO;
using System.Threading.Tasks;

namespace EvmeDex.Core;

public interface IPostAssemblyWorker
{
  Task<Stream> ConvertDocument(DocumentType inputDocumentType, Stream inputDocument, DocumentType outputDocumentType, FileConversionOptionsDTO conversionOptions);

  Task<Stream> UpdateDocumentFields(DocumentType inputDocumentType, Stream inputDocument);
}
