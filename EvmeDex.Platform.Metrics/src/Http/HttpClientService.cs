/*
 * Holds one lazily created HttpClient that the whole process shares. Constructing an instance
 * overwrites the shared client's base address with the given string.
 */
using System;
using System.Net.Http;

namespace EvmeDex.Platform.Metrics.Http
{
    public sealed class HttpClientService
    {
        private static readonly Lazy<HttpClient> s_httpClientInstance = new Lazy<HttpClient>(() => new HttpClient());

        public static HttpClient Instance => s_httpClientInstance.Value;

        public HttpClientService(string baseAddress)
        {
            Instance.BaseAddress = new Uri(baseAddress);
        }
    }
}
