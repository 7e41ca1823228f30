/*
 * Assembles documents by passing a template and answers to an injected assembly worker, then
 * sending the output through a post-assembly worker when needed. A Docx result may be converted to
 * PDF or have its fields updated, and a preview is converted to the format the caller asked for.
 * AssembleDocument reports failures in the returned result's Error field instead of throwing.
 * AssembleDocumentPreview throws AssembleDocumentException when no document was produced. The
 * post-assembly worker is held here and is also passed to the base class, and any worker version
 * is accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvmeDex.Core;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Core.DependencyInjection;
using EvmeDex.Core.Exceptions;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.Types;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// An implementation of <see cref="IDocumentAssembly"/> for testing purposes.  This implementation can be instantiated directly without an IoC container.
    /// </summary>
    public class TestDocumentAssembly : BaseDocumentAssembly<TestMainTemplatePath>
    {
        private readonly IAssemblyWorker<TestMainTemplatePath> _assemblyWorker;
        private readonly IPostAssemblyWorker _postAssemblyWorker;

        public TestDocumentAssembly(
            IAssemblyWorker<TestMainTemplatePath> assemblyWorker,
            IPostAssemblyWorker postAssemblyWorker,
            CurrentAssemblySessionIdentifier currentAssemblySessionToken) : base(currentAssemblySessionToken, postAssemblyWorker)
        {
            // Both workers are required; a null worker fails construction with
            // ArgumentNullException.
            _assemblyWorker = assemblyWorker ?? throw new ArgumentNullException(nameof(assemblyWorker));
            _postAssemblyWorker = postAssemblyWorker ?? throw new ArgumentNullException(nameof(postAssemblyWorker));
        }

        protected override async Task<DocumentAssemblyResult> AssembleDocument(
            ProductVersion workerVersion,
            TestMainTemplatePath packageIdentifier,
            string templateName,
            string templateTitle,
            Func<int> nextDocumentNumber,
            string answers,
            DocumentAssemblyOptions options,
            List<RepeatContext> repeatContext)
        {
            // Holds the message of a failed conversion or field update; it is reported only when
            // the assembly worker itself reported no error.
            string assemblyError = null;

            AssemblyResult result = await _assemblyWorker.AssembleDocumentAsync(
                    packageIdentifier, 
                    templateName, 
                    answers, 
                    options.ToAssemblyOptions(), 
                    repeatContext)
                    .ConfigureAwait(false);

            Stream documentStream = null;
            DocumentMetaInfo metaInfo = null;
            // A blank or whitespace document title, such as "  ", falls back to the template title
            // for both the file name and the metadata.
            var title = (string.IsNullOrWhiteSpace(result.DocumentTitle)) ? templateTitle : result.DocumentTitle;

            // With no document, the stream and metadata stay null, but answers, unanswered
            // variables, pending assemblies and inserted templates are still returned.
            if (result.HasDocument)
            {
                // check if we need to output PDF
                if (result.DocumentType == DocumentType.Docx &&
                        (options.OutputFormat == OutputFormat.PDF || result.OutputAsPDF))
                {
                    // PDF output is chosen only for a Docx result, when either the caller's
                    // options or the result itself asks for PDF. The conversion also updates
                    // fields.
                    try
                    {
                        documentStream = await _postAssemblyWorker.ConvertDocument(
                                result.DocumentType, 
                                result.Document, 
                                DocumentType.PDF, 
                                new FileConversionOptionsDTO()
                                    { UpdateFields = true })
                                .ConfigureAwait(false);
                        // The file name takes the PDF type because the stream now holds converted
                        // content.
                        var fileName = GetDocumentFileName(nextDocumentNumber, title, DocumentType.PDF);
                        // The original Docx stream is disposed only after the conversion has
                        // returned its replacement. If the conversion throws, this line is skipped
                        // and the metadata stays null.
                        result.Document.Dispose();
                        metaInfo = new DocumentMetaInfo { FileName=fileName, Title=title };
                    }
                    catch (Exception ex)
                    {
                        assemblyError = ex.Message;
                    }
                }
                else if (result.UpdateTableOfContents && result.DocumentType == DocumentType.Docx)
                {
                    // This branch is reached only when no PDF was requested. It updates fields in
                    // a Docx that asks for a table of contents refresh and keeps the original
                    // document type.
                    try
                    {
                        documentStream = await _postAssemblyWorker.UpdateDocumentFields(
                            result.DocumentType, 
                            result.Document)
                            .ConfigureAwait(false);
                        var fileName = GetDocumentFileName(nextDocumentNumber, title, result.DocumentType);
                        result.Document.Dispose();
                        metaInfo = new DocumentMetaInfo { FileName = fileName, Title = title };
                    }
                    catch (Exception ex)
                    {
                        assemblyError = ex.Message;
                    }
                }
                else
                {
                    // The worker's stream is passed on unchanged and is not disposed here, so it
                    // belongs to the caller of the result.
                    documentStream = result.Document;
                    var fileName = GetDocumentFileName(nextDocumentNumber, title, result.DocumentType);
                    metaInfo = new DocumentMetaInfo { FileName = fileName, Title = title };
                }
            }
            // A worker-reported assembly error takes precedence over any post-assembly error
            // captured above.
            return new DocumentAssemblyResult
            {
                DocumentInfo = metaInfo,
                Document = documentStream,
                Answers = result.Answers,
                UnansweredVariables = result.UnansweredVariables,
                PendingAssemblies = result.PendingAssemblies,
                InsertedTemplates = result.InsertedTemplates,
                Error = result.HasAssemblyError ? result.AssemblyError : assemblyError
            };
        }

        protected override async Task<Stream> AssembleDocumentPreview(
            ProductVersion workerVersion,
            TestMainTemplatePath packageIdentifier,
            string templateName,
            string answers,
            PreviewAssemblyOptions options)
        {
            // A preview is assembled without repeat context.
            AssemblyResult result = await _assemblyWorker.AssembleDocumentAsync(
                    packageIdentifier, 
                    templateName,
                    answers, 
                    options.ToAssemblyOptions(), 
                    null)
                    .ConfigureAwait(false);

            // A missing document makes the preview fail. The worker's error message is used when
            // it has one, and a generic message otherwise.
            if (!result.HasDocument)
            {
                if (string.IsNullOrWhiteSpace(result.AssemblyError))
                {
                    throw new AssembleDocumentException("Unable to assemble preview for document");
                }
                else
                {
                    throw new AssembleDocumentException(result.AssemblyError);
                }
            }

            var previewDocumentType = GetPreviewDocumentType(options.PreviewFormat);

            // When the types already match, the worker's stream is returned undisposed for the
            // caller to own.
            if (result.DocumentType == previewDocumentType)
            {
                // No need to convert document
                return result.Document;
            }
            else // not the desired document type; do a conversion
            {
                // Because the conversion is awaited inside this block, the source stream is
                // disposed only after the converted stream has been produced.
                using (result.Document)
                {
                    // An HTML result is never converted; the preview is null.
                    if (result.DocumentType == DocumentType.HTML)
                    {
                        return null;
                    }

                    // Fields are updated only for Docx or RTF that asks for a contents update or
                    // PDF output. For example, a Docx with UpdateTableOfContents set gives true,
                    // and an RTF with neither flag gives false.
                    var updateFields = (result.DocumentType == DocumentType.Docx ||
                                        result.DocumentType == DocumentType.RTF) &&
                                        (result.UpdateTableOfContents || result.OutputAsPDF);

                    return await _postAssemblyWorker.ConvertDocument(
                            result.DocumentType, 
                            result.Document, 
                            previewDocumentType, 
                            new FileConversionOptionsDTO() 
                                { UpdateFields = updateFields });
                }
            }
        }

        /// <summary>
        /// OASIS, OOXML and Pdf each map to one document type, and any other format throws
        /// InvalidOperationException.
        /// </summary>
        private DocumentType GetPreviewDocumentType(PreviewFormatType previewFormat)
        {
            switch (previewFormat)
            {
                case PreviewFormatType.OASIS:
                    return DocumentType.OpenDocument;
                case PreviewFormatType.OOXML:
                    return DocumentType.FlatOpc;
                case PreviewFormatType.Pdf:
                    return DocumentType.PDF;
                default:
                    throw new InvalidOperationException("Unsupported preview document type");
            }
        }

        /// <summary>
        /// No version is rejected, so this never throws.
        /// </summary>
        public override void ThrowIfUnsupportedWorkerVersion(ProductVersion workerVersion)
        {
            // Version not relevant to test implementation
        }
    }
}
