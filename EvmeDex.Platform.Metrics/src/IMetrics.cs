/*
 * Contract for recording named assembly events taken from either an HttpRequestMessage or an
 * ASP.NET Core HttpRequest, with an output format and an optional queue state.
 */
using Microsoft.AspNetCore.Http;
using System.Net.Http;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Metrics
{
    public interface IMetrics
    {
        Task TrackEventAsync(HttpRequestMessage httpRequestMessage, string eventName, string assembledDocumentFormat, string queueState = "");
        Task TrackLegacyEventAsync(HttpRequest requestMessage, string eventName, string assembledDocumentFormat);
    }
}
