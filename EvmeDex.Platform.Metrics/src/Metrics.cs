/*
 * Builds analytics track events from incoming HTTP requests and passes them to one shared Pendo
 * sender. Each public method takes the bearer token from the Authorization header and reads it as
 * a JWT without validating it, to get the subject and tenancy claims. It then fills the event with
 * host, format and a timestamp. The account identity comes from PendoContextData, which hashes the
 * tenancy URL. Exceptions thrown while building or sending are logged here and are not passed on
 * to the caller.
 */
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Metrics.Pendo;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Metrics
{
    public class Metrics : IMetrics
    {
        /// <summary>
        /// The single instance, exposed through Tracker. The private constructor prevents any other
        /// instance from being created.
        /// </summary>
        private static readonly IMetrics s_instance = new Metrics();
        /// <summary>
        /// The one sender for every event. Creating it reads the Pendo settings from environment
        /// variables and configures the shared HttpClient when this type is first used.
        /// </summary>
        private static readonly IPendoService s_pendoService = new PendoService();
        /// <summary>
        /// Header names are compared to this value case-insensitively and by substring, so any
        /// header whose name contains it matches.
        /// </summary>
        private const string AdvanceCustomTenancyMonikerHeader = "Hda-Tenancy-Moniker";

        public static IMetrics Tracker => s_instance;

        private Metrics() { }

        /// <summary>
        /// Building the event sits inside the try, so a failure there is logged as well, such as a
        /// null RequestUri when the endpoint is read.
        /// </summary>
        public async Task TrackEventAsync(HttpRequestMessage requestMessage, string eventName, string assemblyOutputType, string queueState = "")
        {
            try
            {
                var trackEventData = CreatePendoTrackEventData(requestMessage, queueState, eventName, assemblyOutputType);
                await s_pendoService.SendTrackEventAsync(trackEventData);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(SubSystem.Metrics, ex, "Exception when trying to send track assembly event to Pendo");
            }           
        }

        public async Task TrackLegacyEventAsync(HttpRequest httpRequest, string eventName, string assemblyOutputType)
        {
            try
            {
                var trackEventData = CreatePendoTrackLegacyEventData(httpRequest, eventName, assemblyOutputType);
                await s_pendoService.SendTrackEventAsync(trackEventData);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(SubSystem.Metrics, ex, "Exception when trying to send track legacy assembly event to Pendo");
            }          
        }

        private PendoTrackEventData CreatePendoTrackEventData(HttpRequestMessage requestMessage, string queueState, string eventName, string assemblyOutputType)
        {
            // The lookup ignores case. When the header is missing, FirstOrDefault returns a
            // default pair with a null Value, and ?. then makes authTokenHeader null.
            var authTokenHeader = requestMessage.Headers.FirstOrDefault(x => x.Key.ToLower() == "authorization").Value?.ElementAtOrDefault(0);

            JwtSecurityToken advanceJwtData = GetJwt(authTokenHeader);
            var visitorId = GetVisitorId(advanceJwtData);
            var pendoContextData = new PendoContextData
            {
                TenancyMoniker = GetTenancyMonikerFromJwtTokenOrRequest(advanceJwtData, requestMessage),
                TenancyUrl = GetTenancyUrlFromRequest(requestMessage)
            };
            // queueState defaults to the empty string. Host is the request's Host header, not the
            // URI.
            var properties = new Dictionary<string, string>
                {
                    { "core_environment", requestMessage.Headers.Host },
                    { "core_service", "Core Assembly Service"},
                    { "core_endpoint", requestMessage.RequestUri.ToString()},
                    { "core_assembly_queue_state", queueState},
                    { "core_assembly_file_format", assemblyOutputType}
                };

            // AccountId copies the context's Id, so it is derived from TenancyUrl, not from the
            // moniker. For example, eventName "Start" gives "evmedexcore_Start".
            var trackEventData = new PendoTrackEventData
            {
                Event = "evmedexcore_" + eventName,
                VisitorId = visitorId,
                AccountId = pendoContextData.Id,
                Timestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds(),
                Properties = properties,
                Context = pendoContextData
            };

            return trackEventData;
        }

        private PendoTrackEventData CreatePendoTrackLegacyEventData(HttpRequest request, string eventName, string assemblyOutputType)
        {
            var authTokenHeader = request.Headers.FirstOrDefault(x => x.Key.ToLower() == "authorization");

            // Header values are StringValues, a struct. A missing header therefore gives empty
            // values, and ElementAtOrDefault returns null, which GetJwt treats as no token.
            var advanceJwtData = GetJwt(authTokenHeader.Value.ElementAtOrDefault(0));
            var visitorId = GetVisitorId(advanceJwtData);

            // Here the moniker comes only from the custom header, never from JWT claims, and it is
            // null if that header is absent. The URL is the host with its port removed, so
            // "host:8443" gives "host".
            var pendoContextData = new PendoContextData
            {
                TenancyMoniker = request.Headers.FirstOrDefault(x => x.Key.ToLower().Contains(AdvanceCustomTenancyMonikerHeader.ToLower())).Value.ElementAtOrDefault(0),
                TenancyUrl = request.Host.Value.Split(':')[0]
            };

            var properties = new Dictionary<string, string>
                {
                    { "core_environment", request.Host.Value },
                    { "core_service", "Legacy Assembly Service"},
                    { "core_assembly_file_format", assemblyOutputType}
                };

            var trackEventData = new PendoTrackEventData
            {
                Event = "evmedexcorelegacy_" + eventName,
                VisitorId = visitorId,
                AccountId = pendoContextData.Id,
                Timestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds(),
                Properties = properties,
                Context = pendoContextData
            };

            return trackEventData;
        }

        /// <summary>
        /// Takes the first claim whose type contains "sub" in any case. With no token or no match,
        /// it returns the text of Guid.Empty.
        /// </summary>
        private string GetVisitorId(JwtSecurityToken advanceJwtData)
        {
            return advanceJwtData?.Claims.FirstOrDefault(x => x.Type.ToLower().Contains("sub"))?.Value ?? Guid.Empty.ToString();
        }

        /// <summary>
        /// The JWT claim comes first. Only when that claim is absent is the custom header tried,
        /// and then the literal placeholder.
        /// </summary>
        private string GetTenancyMonikerFromJwtTokenOrRequest(JwtSecurityToken advanceJwtData, HttpRequestMessage request)
        {
            var tenancyMoniker = advanceJwtData?.Claims.FirstOrDefault(x => x.Type.ToLower().Contains("tenancymoniker"))?.Value;
            if (tenancyMoniker == null)
            {
                // A missing header leaves Value null, so the ?. chain falls through to
                // "TenancyMonikerNotFound".
                var headersTenancyMoniker = request.Headers.FirstOrDefault(x => x.Key.ToLower().Contains(AdvanceCustomTenancyMonikerHeader.ToLower())).Value;
                tenancyMoniker = headersTenancyMoniker?.ElementAtOrDefault(0) ?? "TenancyMonikerNotFound";
            }

            return tenancyMoniker;
        }

        private string GetTenancyUrlFromRequest(HttpRequestMessage request)
        {
            // Uri.Host leaves out the port. The Split keeps the text before the first colon.
            return request.RequestUri.Host.Split(':')[0];
        }

        /// <summary>
        /// Decodes the token's structure only; the signature and expiry are not checked. A missing
        /// or unreadable token gives null after logging, so callers fall back to their defaults.
        /// </summary>
        private static JwtSecurityToken GetJwt(string authToken)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                return null;
            }

            try
            {
                // Removes the case-sensitive "Bearer " prefix. A token without that prefix passes
                // through unchanged.
                var readableToken = authToken.Replace("Bearer ", "");

                JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
                return handler.ReadJwtToken(readableToken);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(SubSystem.Metrics, ex, "Exception when trying to read jwt token.");
                return null;
            }
        }
    }
}
