/*
 * A Web API 200 OK result that negotiates content like its base class, then marks the response as
 * not cacheable.
 */
namespace EvmeDex.Core.InterviewService
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http.Results;

    public class NoCacheOkResult<T> : OkNegotiatedContentResult<T>
    {
        public NoCacheOkResult(T content, System.Web.Http.ApiController controller) : base(content, controller)
        {
        }

        public NoCacheOkResult(T content, IContentNegotiator contentNegotiator, HttpRequestMessage request, IEnumerable<MediaTypeFormatter> formatters) : base(content, contentNegotiator, request, formatters)
        {
        }

        public override async Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            HttpResponseMessage result = await base.ExecuteAsync(cancellationToken);
            // The header is set after the base result builds the response, so it replaces any
            // Cache-Control value produced there.
            result.Headers.CacheControl = new CacheControlHeaderValue() { NoCache = true };
            return result;
        }
    }
}
