/*
 * Serves the documents an interview session produces over HTTP, both as finished downloads and as
 * previews of templates while the interview is still in progress. Every action takes a session ID
 * and passes it, with a document or template name, to the injected session manager. The manager
 * returns a stream, which the action wraps in a response with a MIME type and file name worked out
 * from that name. The private CanConvertToPdf check decides whether a requested format means
 * converting a DOCX file to PDF; that choice changes the stream requested, the content type and
 * the download file name together. AssembleForOngoingInterview queues assembly for an unfinished
 * interview and returns links that route back to GetOngoingSessionDocument.
 */
using EvmeDex.Core.Exceptions;
using EvmeDex.Core.InterviewService.Models.Responses;
using EvmeDex.Core.Swagger;
using EvmeDex.Core.Types;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using EvmeDex.Core.InterviewService.Models;

namespace EvmeDex.Core.InterviewService.Controllers
{
    /// <summary>
    /// This is the main EvmeDex Cloud API.
    /// <para>You can create multiple interview sessions, each of which represents
    /// a single interview by a single user.  You use the session management API
    /// to create, resume and destroy interview sessions and to provide any initial and final
    /// answers for an interview.  The <see cref="AnswerController">answer controller</see> handles
    /// retrieval and modification of individual answers, while the <see cref="DocumentController">document
    /// controller</see> allows you to view the documents that are being produced as a 
    /// result of the current interview session.</para>
    /// </summary>
    [RoutePrefix("ipi/session")]
    public partial class DocumentController : ApiController
    {
        /// <summary>
        /// The name associated with this route will be used for the <see cref="RouteAttribute.RouteName"/>
        /// when creating the calls that handle any <see cref="Uri"/>s when creating <see cref="EvmeDex.Core.InterviewService.Models.Responses.SessionResponse"/> objects.
        /// </summary>
        public const string AssembledDocumentRouteName = "AssembledDocumentRoute";

        /// <summary>
        /// The name associated with the document download for an ongoing session.
        /// <para>When using this <see cref="RouteAttribute.RouteName"/>, you must pass a document name.
        /// </para>
        /// </summary>
        public const string OngoingSessionsDocumentRouteName = "PendingInterviewAssembleDocumentRoute";

        /// <summary>
        /// Every action reads its document streams, session data and assembly results through this
        /// manager; the constructor guarantees it is never null.
        /// </summary>
        private readonly IInterviewSessionManager _assemblySessionManager;

        /// <summary>
        /// Creates a new instance of the DocumentController class.
        /// </summary>
        /// <param name="assemblySessionManager">A valid instance of an <see cref="IInterviewSessionManager"/> implementation.</param>
        public DocumentController(IInterviewSessionManager assemblySessionManager)
        {
            // A missing dependency fails here, when the controller is built, rather than as a
            // NullReferenceException inside the first request.
            _assemblySessionManager = assemblySessionManager ?? throw new ArgumentNullException(nameof(assemblySessionManager));
        }

        #region navigation api's

        /// <summary>
        /// Names the route of GetDocumentPreview so that links to previews can be built by name.
        /// </summary>
        public const string PreviewDocumentRouteName = "PreviewDocumentRoute";

        #endregion navigation api's



        #region assembled document rendering and downloading api's

        /// <summary>
        /// Returns the header information of the specified assembled document.
        /// </summary>
        /// <param name="sessionID">The unique session ID.</param>
        /// <param name="documentName">The document name, including its extension (${TemplateName}.docx).</param>
        /// <param name="format">The requested output format</param>
        /// <returns>The document's HTTP header information.</returns>
        [Route("{sessionID}/docs")]
        [SwaggerResponseFileContent(HttpStatusCode.OK, ContentTypes = new[] { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/rtf", "application/wordperfect", "application/pdf", "text/plain" }, Description = "The assembled by during this session")]
        public async Task<HttpResponseMessage> HeadDocument(string sessionID, string documentName, string format = null)
        {
            // The using block keeps the timed event open across the awaited calls and disposes it
            // on every exit, including a thrown exception.
            using (Logger.Log.StartTimedEvent(SubSystem.InterviewService, "HeadDocument", ("SessionID", sessionID), ("Document", documentName), ("Format", format)))
            {
                // This can throw NotImplementedException for an unknown or unsupported format,
                // before the session manager is called at all.
                var canConvertToPdf = CanConvertToPdf(documentName, format);
                // The conversion flag goes to the manager so that it returns a PDF stream instead
                // of the stored document when conversion was chosen.
                Stream content = await _assemblySessionManager.GetDocumentStreamAsync(sessionID, documentName, canConvertToPdf);
                // In the PDF case the lookup key is the original extension with ".pdf" appended,
                // so "Letter.docx" gives ".docx.pdf". Its last extension is .pdf, and the lookup
                // yields the PDF MIME type.
                var contentType = new MediaTypeHeaderValue(canConvertToPdf ? MimeTypes.GetMimeType($"{Path.GetExtension(documentName)}.pdf") : MimeTypes.GetMimeType(documentName));
                // GetFileName drops any directory part of the name, and ChangeExtension turns
                // "Letter.docx" into "Letter.pdf" whenever the stream was converted.
                return GetDocumentResponseMessage(Request, new StreamContent(content), contentType, canConvertToPdf ? System.IO.Path.ChangeExtension(System.IO.Path.GetFileName(documentName), ".pdf") : System.IO.Path.GetFileName(documentName));
            }
        }


        /// <summary>
        /// Returns the header information of the specified assembled document.
        /// </summary>
        /// <param name="sessionID">The unique session ID.</param>
        /// <param name="documentName">The document name, including its extension (${TemplateName}.docx).</param>
        /// <returns>The document's HTTP header information.</returns>
        [Route("{sessionID}/docs/{documentName}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [SwaggerResponseFileContent(HttpStatusCode.OK, ContentTypes = new[] { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/rtf", "application/wordperfect", "application/pdf", "text/plain" }, Description = "The assembled by during this session")]
        [Obsolete("This method is deprecated.", false)]
        public async Task<HttpResponseMessage> HeadDocumentDeprecated(string sessionID, string documentName)
        {
            // The logged ApiMethod names the replacement action, so calls through the old path can
            // be counted against it.
            Logger.Log.Event(SubSystem.InterviewService, "DeprecatedApi",
                ("Controller", nameof(DocumentController)),
                ("ApiMethod", nameof(HeadDocument)));

            // No format is passed, so the format is null, CanConvertToPdf returns false, and the
            // document comes back in its stored format.
            return await HeadDocument(sessionID, documentName);
        }

        /// <summary>
        /// Returns the specified assembled document.
        /// <para>The document is returned in compressed zip format if it is being 
        /// requested before the current interview session has finished.</para>
        /// </summary>
        /// <param name="sessionID">The unique session ID.</param>
        /// <param name="documentName">The document name, including its extension (${TemplateName}.docx).</param>
        /// <param name="format">The requested output format</param>
        /// <returns>The assembled document.</returns>
        [Route("{sessionID}/docs", Name = AssembledDocumentRouteName)]
        [SwaggerResponseFileContent(HttpStatusCode.OK, ContentTypes = new[] { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/rtf", "application/wordperfect", "application/pdf", "text/plain" }, Description = "The assembled by during this session")]
        [SwaggerResponseFileContent(HttpStatusCode.PartialContent, ContentTypes = new[] { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/rtf", "application/wordperfect", "application/pdf", "text/plain" })]
        public async Task<HttpResponseMessage> GetDocument(string sessionID, string documentName, string format = null)
        {
            // This shares the route of HeadDocument; Web API tells the two apart by the Get and
            // Head prefixes of the method names.
            using (Logger.Log.StartTimedEvent(SubSystem.InterviewService, "GetDocument", ("SessionID", sessionID), ("Document", documentName), ("Format", format)))
            {
                // The document name comes from the query string here, not from a route segment as
                // in the deprecated route.
                var canConvertToPdf = CanConvertToPdf(documentName, format);
                Stream content = await _assemblySessionManager.GetDocumentStreamAsync(sessionID, documentName, canConvertToPdf);
                var contentType = new MediaTypeHeaderValue(canConvertToPdf ? MimeTypes.GetMimeType($"{Path.GetExtension(documentName)}.pdf") : MimeTypes.GetMimeType(documentName));
                // The status is always 200 when the manager returns a stream; errors from the
                // manager or from the format check surface as exceptions.
                HttpResponseMessage message = Request.CreateResponse(HttpStatusCode.OK);
                // StreamContent disposes the stream along with the response, so the stream belongs
                // to the response from here on.
                message.Content = new StreamContent(content);

                message.Content.Headers.ContentType = contentType;
                // FileNameStar writes the RFC 5987 filename* parameter, which lets names with
                // non-ASCII characters reach the client intact.
                message.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileNameStar = canConvertToPdf ? System.IO.Path.ChangeExtension(System.IO.Path.GetFileName(documentName), ".pdf") : System.IO.Path.GetFileName(documentName)
                };
                return message;
            }
        }


        /// <summary>
        /// The Url.Link call in AssembleForOngoingInterview builds its links from this route's
        /// name. That call passes documentName as a value that is not in the template, so it
        /// arrives as a query string value and binds to the parameter below.
        /// </summary>
        [Route("{sessionID}/ongoing-session/docs", Name = OngoingSessionsDocumentRouteName)]
        [SwaggerResponseFileContent(HttpStatusCode.OK, ContentTypes = new[] { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/rtf", "application/wordperfect", "application/pdf", "text/plain" }, Description = "The assembled by during this session")]
        [SwaggerResponseFileContent(HttpStatusCode.PartialContent, ContentTypes = new[] { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/rtf", "application/wordperfect", "application/pdf", "text/plain" })]
        public async Task<HttpResponseMessage> GetOngoingSessionDocument(string sessionID, string documentName)
        {
            // No format parameter exists here, so the document is never converted to PDF and keeps
            // its own MIME type and file name.
            using (Logger.Log.StartTimedEvent(SubSystem.InterviewService, "GetOngoingSessionDocument", ("SessionID", sessionID), ("Document", documentName)))
            {
                // This reads through a separate manager call from GetDocument, for documents
                // assembled while the interview is still open.
                Stream content = await _assemblySessionManager.GetOngoingDocumentStreamAsync(sessionID, documentName);
                // The content type comes only from the document name's extension, for example
                // application/pdf for "Letter.pdf".
                var contentType = new MediaTypeHeaderValue(MimeTypes.GetMimeType(documentName));
                HttpResponseMessage message = Request.CreateResponse(HttpStatusCode.OK);
                message.Content = new StreamContent(content);

                message.Content.Headers.ContentType = contentType;
                message.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileNameStar = System.IO.Path.GetFileName(documentName)
                };
                // The response carries the full stream with a 200 status and an attachment
                // disposition using only the file part of the name.
                return message;
            }
        }

        /// <summary>
        /// Returns the specified assembled document.
        /// <para>The document is returned in compressed zip format if it is being 
        /// requested before the current interview session has finished.</para>
        /// </summary>
        /// <param name="sessionID">The unique session ID.</param>
        /// <param name="documentName">The document name, including its extension (${TemplateName}.docx).</param>
        /// <returns>The assembled document.</returns>
        [Route("{sessionID}/docs/{documentName}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [SwaggerResponseFileContent(HttpStatusCode.OK, ContentTypes = new[] { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/rtf", "application/wordperfect", "application/pdf", "text/plain" }, Description = "The assembled by during this session")]
        [SwaggerResponseFileContent(HttpStatusCode.PartialContent, ContentTypes = new[] { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/rtf", "application/wordperfect", "application/pdf", "text/plain" })]
        [Obsolete("This method is deprecated.", false)]
        public async Task<HttpResponseMessage> GetDocumentDeprecated(string sessionID, string documentName)
        {
            // This follows the same pattern as HeadDocumentDeprecated: the call is logged under
            // the replacement action's name, then passed on unchanged.
            Logger.Log.Event(SubSystem.InterviewService, "DeprecatedApi",
                ("Controller", nameof(DocumentController)),
                ("ApiMethod", nameof(GetDocument)));

            // The format is left null, so this path never converts to PDF.
            return await GetDocument(sessionID, documentName);
        }

        /// <summary>
        /// The options are bound from the query string; their TemplateName and Format drive the PDF
        /// decision, and PreviewFormat is passed separately to the manager.
        /// </summary>
        [Route("{sessionID}/previews")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<HttpResponseMessage> HeadDocumentPreview(string sessionID, [FromUri] PreviewOptions previewOptions)
        {
            using (Logger.Log.StartTimedEvent(SubSystem.InterviewService, "HeadDocumentPreview", ("SessionID", sessionID)))
            {
                // A previewOptions value that fails to bind would make this line throw, because
                // its members are read without a null check.
                var canConvertToPdf = CanConvertToPdf(previewOptions.TemplateName, previewOptions.Format);
                Stream content = await _assemblySessionManager.GetPreviewStreamAsync(sessionID, previewOptions.TemplateName, previewOptions.PreviewFormat, canConvertToPdf);
                var contentType = new MediaTypeHeaderValue(canConvertToPdf ? MimeTypes.GetMimeType($"{Path.GetExtension(previewOptions.TemplateName)}.pdf") : MimeTypes.GetMimeType(previewOptions.TemplateName));

                // The result is built the same way as in HeadDocument, with the template name in
                // place of the document name.
                return GetDocumentResponseMessage(Request, new StreamContent(content), contentType, canConvertToPdf ? System.IO.Path.ChangeExtension(System.IO.Path.GetFileName(previewOptions.TemplateName), ".pdf") : System.IO.Path.GetFileName(previewOptions.TemplateName));
            }
        }

        /// <summary>
        /// The templateName route segment is not passed on; only the bound options reach
        /// HeadDocumentPreview.
        /// </summary>
        [Route("{sessionID}/previews/{templateName}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete("This method is deprecated.", false)]
        public async Task<HttpResponseMessage> HeadDocumentPreviewDeprecated(string sessionID, string templateName, [FromUri] PreviewOptions previewOptions)
        {
            // The logged ApiMethod is the replacement action, matching the other deprecated
            // routes.
            Logger.Log.Event(SubSystem.InterviewService, "DeprecatedApi",
                ("Controller", nameof(DocumentController)),
                ("ApiMethod", nameof(HeadDocumentPreview)));

            // The bound previewOptions are forwarded unchanged, so the template they carry decides
            // the preview returned.
            return await HeadDocumentPreview(sessionID, previewOptions);
        }


        /// <summary>
        /// This shares the previews route with HeadDocumentPreview, again told apart by the Get and
        /// Head method name prefixes.
        /// </summary>
        [Route("{sessionID}/previews", Name = PreviewDocumentRouteName)]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<HttpResponseMessage> GetDocumentPreview(string sessionID, [FromUri] PreviewOptions previewOptions)
        {
            using (Logger.Log.StartTimedEvent(SubSystem.InterviewService, "GetDocumentPreview", ("SessionID", sessionID)))
            {
                // The PDF decision uses the template name and Format from the options, the same
                // rules as for assembled documents.
                var canConvertToPdf = CanConvertToPdf(previewOptions.TemplateName, previewOptions.Format);
                // The stream is requested before the branch below, so the manager is asked for it
                // even when the reply turns out to be a URI.
                Stream content = await _assemblySessionManager.GetPreviewStreamAsync(sessionID, previewOptions.TemplateName, previewOptions.PreviewFormat, canConvertToPdf);
                var contentType = new MediaTypeHeaderValue(canConvertToPdf ? MimeTypes.GetMimeType($"{Path.GetExtension(previewOptions.TemplateName)}.pdf") : MimeTypes.GetMimeType(previewOptions.TemplateName));

                // Any failure raised by the manager for this session ID surfaces here as an
                // exception, before the response is created.
                IInterviewSession session = await _assemblySessionManager.GetSessionAsync(sessionID);

                HttpResponseMessage message = Request.CreateResponse(HttpStatusCode.OK);

                // A template name that IsAbsoluteImageUri accepts is answered with the URI text
                // itself instead of file content.
                bool isAbsoluteUri = previewOptions.TemplateName.IsAbsoluteImageUri();
                if (isAbsoluteUri)
                {
                    // Building a Uri normalizes the text, and it throws UriFormatException if the
                    // string does not parse as an absolute URI.
                    var redirectionUri = new Uri(previewOptions.TemplateName);

                    // The body is plain text holding the normalized URI, with no content
                    // disposition, so the client receives a link rather than a download.
                    message.Content = new StringContent(redirectionUri.ToString());
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                }
                else
                {
                    message.Content = new StreamContent(content);
                    message.Content.Headers.ContentType = contentType;
                    // This branch sets the plain FileName parameter, unlike GetDocument, which
                    // sets FileNameStar.
                    message.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = canConvertToPdf ? Path.ChangeExtension(Path.GetFileName(previewOptions.TemplateName), ".pdf") : Path.GetFileName(previewOptions.TemplateName)
                    };
                }
                // Both branches return 200; only the content differs.
                return message;
            }
        }


        /// <summary>
        /// The parameter is spelled sessionId while the route token is sessionID; Web API binds
        /// parameters by name without regard to case, so the token still reaches it.
        /// </summary>
        [Route("{sessionID}/assemble")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [ResponseType(typeof(AssemblePendingInterviewQueueResult))]
        public async Task<IHttpActionResult> AssembleForOngoingInterview(string sessionId, [FromUri]OngoingInterviewAssemblyOptions ongoingInterviewAssemblyOptions)
        {


            // The debug text names a different action from this one; the timed event below carries
            // the real name through nameof.
            Logger.Log.Debug(SubSystem.InterviewService, "PostFinishCurrentInterview: started");
            // The event is kept in a variable so that Complete can attach the result to it on
            // success; error paths dispose it without that call.
            using (var timedEvent = Logger.Log.StartTimedEvent(SubSystem.InterviewService, nameof(AssembleForOngoingInterview), ("SessionID", sessionId)))
            {

                // Only the manager call and the response mapping are inside the try, so its
                // handlers cover failures from assembly and from link building.
                try
                {
                    Logger.Log.Debug(SubSystem.InterviewService, $"AssembleForOngoingInterview: calling AssembleForOngoingInterview");
                    // A missing options object or Format falls back to the preferred output format,
                    // and a missing TemplateName is passed through as null.
                    AssemblePendingInterviewQueueResult result = await _assemblySessionManager.AssembleForOngoingInterview(sessionId, ongoingInterviewAssemblyOptions?.TemplateName, ongoingInterviewAssemblyOptions?.Format ?? FormatType.Preferred);
                    // A null result is reported as 404 with the same text that was logged, rather
                    // than being treated as an error.
                    if (result == null)
                    {
                        Logger.Log.Debug(SubSystem.InterviewService, $"AssembleForOngoingInterview: calling AssembleForOngoingInterview returned null");

                        return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, $"AssembleForOngoingInterview: calling AssembleForOngoingInterview returned null"));
                    }

                    // The response is built from result fields; a null AssembledDocuments would
                    // throw and be answered by the general handler as a 500.
                    Logger.Log.Debug(SubSystem.InterviewService, $"AssembleForOngoingInterview: queueing response");
                    // AvailableDocuments is a lazy Select, so the link for each document is built
                    // when the response is serialized, not at this point.
                    var response = new OngoingInterviewAssemblyResponse()
                    {
                        AvailableDocuments = result.AssembledDocuments.Select(doc => new DocumentInfo()
                        {
                            Title = doc.Title,
                            Url = Url.Link(OngoingSessionsDocumentRouteName, new { isOngoingSession = true, sessionID = sessionId, documentName = doc.FileName }),
                            AllReferencedVariablesAnswered = doc.AllReferencedVariablesAnswered,
                            UnansweredVariables = doc.UnansweredVariables
                        }),
                        AssemblyErrors = result.AssemblyErrors,
                        UnansweredVariables = result.UnansweredVariables,
                        HasPendingItems = result.HasPendingAssemblies,
                        DownloadExpireTime = result.DownloadExpireTime
                    };

                    // The Assembled value given to Complete is HasPendingAssemblies, the same flag
                    // returned to the client as HasPendingItems.
                    Logger.Log.Debug(SubSystem.InterviewService, $"AssembleForOngoingInterview: okay");
                    timedEvent.Complete(("Assembled", result.HasPendingAssemblies));

                    // The 200 response carries the mapping, with a download link for each
                    // assembled document that points at GetOngoingSessionDocument.
                    return Ok(response);
                }
                catch (InvalidStateException ex)
                {
                    // The doubled braces become a literal {Message} placeholder, which the logger
                    // fills from FriendlyMessage.
                    Logger.Log.Error(SubSystem.InterviewService, $"AssembleForOngoingInterview: calling AssembleForOngoingInterview threw InvalidStateException: {{Message}}", ex.FriendlyMessage);

                    // An invalid session state is treated as a client error, and only the friendly
                    // message is returned to the caller.
                    return BadRequest(ex.FriendlyMessage);
                }
                catch (Exception ex)
                {
                    // The placeholders are filled from the exception type name and the session ID;
                    // the logged text describes a preview although this action assembles
                    // documents.
                    Logger.Log.Error(SubSystem.InterviewService, ex, $"An {{ExceptionType}} occurred while retrieving a preview of the document for session with Id {{sessionId}}.",
                        ex.GetType().Name, sessionId);
                    // Any other exception becomes a 500 whose text holds the exception message,
                    // and the exception itself is passed to CreateErrorResponse as well.
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, $"Unexpected error occurred while retrieving a preview of the document for session with Id {sessionId} : {ex.Message}", ex));
                }
            }


        }

        /// <summary>
        /// This delegates in the same way as HeadDocumentPreviewDeprecated, and the templateName
        /// route value is likewise not forwarded.
        /// </summary>
        [Route("{sessionID}/previews/{templateName}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete("This method is deprecated.", false)]
        public async Task<HttpResponseMessage> GetDocumentPreviewDeprecated(string sessionID, string templateName, [FromUri] PreviewOptions previewOptions)
        {
            Logger.Log.Event(SubSystem.InterviewService, "DeprecatedApi",
                ("Controller", nameof(DocumentController)),
                ("ApiMethod", nameof(GetDocumentPreview)));

            return await GetDocumentPreview(sessionID, previewOptions);
        }
        #endregion assembled document rendering and downloading api's

        #region private helper methods
        /// <summary>
        /// The check returns true only when a DOCX document is asked for as PDF. It returns false
        /// when no conversion is needed, and it throws for any other combination.
        /// </summary>
        private static bool CanConvertToPdf(string documentName, string outputFormat)
        {
            // The type is worked out before the format check, so it is computed even for a blank
            // format.
            FileType documentType = Util.GetDocumentType(documentName);

            // A null, empty or blank format means the document is served as stored, so no PDF
            // conversion takes place.
            if (string.IsNullOrWhiteSpace(outputFormat))
                return false;

            // Parsing ignores case, so "pdf" and "PDF" match alike. A name that matches no member,
            // for example "html", throws here.
            if (!Enum.TryParse<DocumentOutputFormat>(outputFormat, true, out DocumentOutputFormat outputFormatEnum))
                throw new NotImplementedException($"Requested output format {outputFormat} is invalid");

            // Example: "Letter.docx" with format "pdf" returns true, provided IsDocxFileType
            // accepts the type that GetDocumentType reports for it.
            if (Util.IsDocxFileType(documentType) && outputFormatEnum == DocumentOutputFormat.PDF)
                return true;

            // The && operators bind tighter than ||, so this reads as Preferred, or Docx with a
            // DOCX document, or PDF with a document that is already PDF.
            if (outputFormatEnum == DocumentOutputFormat.Preferred || outputFormatEnum == DocumentOutputFormat.Docx && Util.IsDocxFileType(documentType) || outputFormatEnum == DocumentOutputFormat.PDF && documentType == FileType.PdfDocument)
                return false;

            // Any other combination, such as format "docx" for a PDF document, reaches this line
            // and fails the request.
            throw new NotImplementedException("Cannot convert the document to the requested output format");
        }
        #endregion
    }
}
