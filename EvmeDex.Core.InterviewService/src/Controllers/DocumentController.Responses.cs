using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace EvmeDex.Core.InterviewService.Controllers
{
    public partial class DocumentController
    {
        /// <summary>
        /// The answer to a request for a document: OK, the content with its type, offered as an attachment under the given name.
        /// </summary>
        private static HttpResponseMessage GetDocumentResponseMessage(HttpRequestMessage request, HttpContent content, MediaTypeHeaderValue contentType, string fileName)
        {
            var message = request.CreateResponse(HttpStatusCode.OK);
            message.Content = content;
            message.Content.Headers.ContentType = contentType;
            message.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileNameStar = fileName };
            return message;
        }
    }
}
