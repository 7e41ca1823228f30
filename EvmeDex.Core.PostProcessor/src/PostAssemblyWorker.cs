/*
 * Converts assembled documents between formats and refreshes Word fields, working through
 * temporary files under the conversion working path that the content path provider reports.
 * ConvertDocument checks its arguments, maps each document type to a converter file type and runs
 * the in-process converter into a temporary location. HTML-with-data-URIs and MHTML outputs are
 * converted into a private folder, post-processed into one UTF-8 string, returned as a memory
 * stream, and the folder is then deleted. Other outputs, and the result of UpdateDocumentFields,
 * come back as delete-on-close file streams, so disposing the stream removes the temporary file.
 * Failures inside the work are wrapped in a plain Exception that keeps the cause as its inner
 * exception.
 */
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System;
using System.IO;
using System.Threading.Tasks;

namespace EvmeDex.Core.PostProcessor
{
    /// <summary>
    ///     Work delegator passed into instances that implement the IAssemblyHandler interface.
    /// </summary>
    public sealed class PostAssemblyWorker<TKey> :
        IPostAssemblyWorker where TKey : IPackageIdentifier
    {
        #region Class Level Members

        /// <summary>
        /// The path is read again on each access through TemporaryFilesPath, so temporary files go
        /// wherever the provider points at call time.
        /// </summary>
        private IContentPathProvider<TKey> _contentPathProvider;

        public PostAssemblyWorker(IContentPathProvider<TKey> contentPathProvider)
        {
            // A null provider is rejected here, so later reads of the working path need no null
            // check.
            _contentPathProvider = contentPathProvider
                ?? throw new ArgumentNullException(nameof(contentPathProvider));
        }

        /// <summary>
        ///     Gets the location to use when generating temporary files.
        /// </summary>
        private string TemporaryFilesPath
        {
            get { return _contentPathProvider.ConversionWorkingPath; }
        }

        #endregion Class Level Members


        #region Public Methods

        public Task<Stream> ConvertDocument(Core.Types.DocumentType inputDocumentType, Stream inputDocument,
            Core.Types.DocumentType outputDocumentType, FileConversionOptionsDTO conversionOptions)
        {
            // These checks run before the try block, so the caller receives these argument
            // exceptions directly rather than wrapped.
            if (inputDocumentType == Core.Types.DocumentType.Undefined)
            {
                throw new ArgumentOutOfRangeException(nameof(inputDocumentType),
                    "An input document type must be specified.");
            }

            if (inputDocument == null)
            {
                throw new ArgumentNullException(nameof(inputDocument));
            }

            if (outputDocumentType == Core.Types.DocumentType.Undefined)
            {
                throw new ArgumentOutOfRangeException(nameof(outputDocumentType),
                    "An output document type must be specified.");
            }

            if (conversionOptions == null)
            {
                throw new ArgumentNullException(nameof(conversionOptions));
            }

            // Declared outside the try so the catch blocks can delete a partial output; the HTML
            // branch never sets it because that branch deletes its own folder.
            string outputFilePath = null;
            try
            {
                // Mapping happens inside the try, so an unsupported type is logged and rethrown
                // wrapped.
                var inputFileType = DocumentTypeToFileType(inputDocumentType);
                var outputFileType = DocumentTypeToFileType(outputDocumentType);
                Logger.Log.Info(SubSystem.PostDocumentAssembly, "Converting document from {InputDocumentType:l} to {OutputDocumentType:l}.",
                    Util.GetFileTypeName(inputFileType), Util.GetFileTypeName(outputFileType));

                // Both types map to HtmlDocument, so the converter writes plain HTML plus any side
                // files, which are gathered in one folder for post-processing and removal
                // together.
                if (outputDocumentType == Core.Types.DocumentType.HTMLwDataURIs ||
                    outputDocumentType == Core.Types.DocumentType.MHTML)
                {
                    // A GUID-named folder keeps concurrent conversions from sharing files.
                    var intermediatePath = Path.Combine(TemporaryFilesPath, string.Format("{0}_tmp",
                        Guid.NewGuid()));
                    Directory.CreateDirectory(intermediatePath);

                    try
                    {
                        var intermediateHtmlFilePath = Path.Combine(intermediatePath,
                            string.Format("{0}{1}",
                                Guid.NewGuid(),
                                Util.GetFileExt(outputFileType)));

                        InProcessConverter.ConvertFile(inputDocument, inputFileType, intermediateHtmlFilePath,
                            conversionOptions);

                        //We always pass back as a memory stream

                        string htmlString = null;
                        // The data-URI variant embeds the images referenced by the intermediate
                        // HTML into the markup; MHTML packs the HTML as multipart MIME text
                        // instead.
                        if (outputDocumentType == Core.Types.DocumentType.HTMLwDataURIs)
                        {
                            htmlString = CoreUtils.EmbedImagesInURIs(intermediateHtmlFilePath);
                        }
                        else
                        {
                            htmlString = CoreUtils.HtmlToMultiPartMime(intermediateHtmlFilePath);
                        }

                        // The whole result is held in memory, so nothing on disk has to outlive
                        // the finally block that deletes the folder.
                        var htmlResult = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(htmlString));

                        Logger.Log.Debug(SubSystem.PostDocumentAssembly, "Finished document conversion from {InputDocumentType:l} to {OutputDocumentType:l}.",
                            Util.GetFileTypeName(inputFileType), Util.GetFileTypeName(outputFileType));

                        return Task.FromResult<Stream>(htmlResult);
                    }
                    finally
                    {
                        // The recursive delete runs even after the return value is built or an
                        // exception is thrown, removing the HTML and any files written beside it.
                        if (Directory.Exists(intermediatePath))
                        {
                            Directory.Delete(intermediatePath, true);
                        }
                    }
                }

                // Other outputs are written as a single GUID-named file directly in the working
                // path.
                outputFilePath = Path.Combine(TemporaryFilesPath, string.Format("{0}{1}",
                    Guid.NewGuid(), Util.GetFileExt(outputFileType)));

                InProcessConverter.ConvertFile(inputDocument, inputFileType, outputFilePath,
                    conversionOptions);

                // DeleteOnClose hands the temporary file to the caller: once the stream is
                // disposed, the file is removed.
                var result = new FileStream(outputFilePath, FileMode.Open, FileAccess.Read,
                    FileShare.None, 4096, FileOptions.Asynchronous | FileOptions.DeleteOnClose |
                    FileOptions.SequentialScan);

                Logger.Log.Debug(SubSystem.PostDocumentAssembly, "Finished document conversion from {InputDocumentType:l} to {OutputDocumentType:l}.",
                    Util.GetFileTypeName(inputFileType), Util.GetFileTypeName(outputFileType));

                return Task.FromResult<Stream>(result);
            }
            catch (ConversionTimeoutException e)
            {
                // On a timeout, any partial output is removed and the error is rethrown with a
                // message that names the timeout.
                if (outputFilePath != null)
                {
                    File.Delete(outputFilePath);
                }
                throw new Exception("Failed to convert a document. Conversion process took longer than expected.", e);
            }
            catch (Exception exception)
            {
                // Other failures are logged before the partial output is removed and the error is
                // wrapped.
                Logger.Log.Exception(exception);

                if (outputFilePath != null)
                {
                    File.Delete(outputFilePath);
                }

                throw new Exception("Failed to convert a document. See the inner exception for details.", exception);
            }
        }

        /// <summary>
        /// The only awaited step is copying the input to disk; the rest runs synchronously before
        /// the returned task completes.
        /// </summary>
        public async Task<Stream> UpdateDocumentFields(Core.Types.DocumentType inputDocumentType, Stream inputDocument)
        {
            // Only Docx is accepted, and this is checked before the stream is checked for null.
            if (inputDocumentType != Core.Types.DocumentType.Docx)
            {
                throw new ArgumentOutOfRangeException(nameof(inputDocumentType),
                    "Only docx documents can have fields updated.");
            }

            if (inputDocument == null)
            {
                throw new ArgumentNullException(nameof(inputDocument));
            }

            string inputFilePath = null;
            try
            {
                var inputFileType = DocumentTypeToFileType(inputDocumentType);
                Logger.Log.Info(SubSystem.PostDocumentAssembly, "Updating fields in {InputDocumentType:l} document.",
                    Util.GetFileTypeName(inputFileType));

                // The path is assigned before any file exists, so the catch block can delete a
                // partly copied input.
                inputFilePath = Path.Combine(TemporaryFilesPath, string.Format("{0}{1}",
                    Guid.NewGuid(), Util.GetFileExt(inputFileType)));

                // Disposing the write stream before the update lets the converter open the file by
                // path.
                using (var inputFileStream = new FileStream(inputFilePath, FileMode.Create,
                    FileAccess.Write, FileShare.None, 4096, true))
                {
                    await inputDocument.CopyToAsync(inputFileStream);
                }

                // Fields and the table of contents are updated in the same file, which is then
                // reopened for reading.
                InProcessConverter.UpdateTOCAndFields(inputFilePath);

                // As in ConvertDocument, disposing the returned stream deletes the updated file.
                var result = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read,
                    FileShare.None, 4096, FileOptions.Asynchronous | FileOptions.DeleteOnClose |
                    FileOptions.SequentialScan);

                Logger.Log.Debug(SubSystem.PostDocumentAssembly, "Finished updating fields {InputDocumentType:l} document.",
                    Util.GetFileTypeName(inputFileType));

                return result;
            }
            catch (Exception exception)
            {
                Logger.Log.Exception(exception);

                // The file is removed whether the copy or the field update failed.
                if (inputFilePath != null)
                {
                    File.Delete(inputFilePath);
                }

                throw new Exception("Failed to update document fields. See the inner exception for details.", exception);
            }
        }

        #endregion Public Methods


        #region Private Methods

        /// <summary>
        ///     Converts a document type to a file type.
        /// </summary>
        /// <param name="documentType">The document type to convert.</param>
        /// <returns>The file type equivalent of the input.</returns>
        private static FileType DocumentTypeToFileType(Core.Types.DocumentType documentType)
        {
            // The three HTML variants all map to HtmlDocument; ConvertDocument handles their
            // differences after conversion. Undefined and any type not listed here throw.
            switch (documentType)
            {
                case Core.Types.DocumentType.Docx:
                    return FileType.MSWordDocumentX;

                case Core.Types.DocumentType.PDF:
                    return FileType.PdfDocument;

                case Core.Types.DocumentType.HTML:
                    return FileType.HtmlDocument;

                case Core.Types.DocumentType.HTMLwDataURIs:
                    return FileType.HtmlDocument;

                case Core.Types.DocumentType.MHTML:
                    return FileType.HtmlDocument;

                case Core.Types.DocumentType.PlainText:
                    return FileType.PlainTextDocument;

                default:
                    throw new ArgumentOutOfRangeException(nameof(documentType),
                        $"A document type of '{documentType}' is not supported for conversion.");
            }
        }

        #endregion Private Methods
    }
}
