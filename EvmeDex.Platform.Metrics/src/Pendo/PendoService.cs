/*
 * Posts track events as JSON to /data/track on the configured base address, using the process-wide
 * shared HttpClient. Settings are read once per instance from PendoServiceConfiguration. A
 * successful response returns at once. A failed post is retried with a growing delay, unless the
 * status is 400, 401 or 422 or a non-HTTP exception occurs. In every other case, the loop ends by
 * logging the payload that was not delivered.
 */
using System;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Metrics.Http;
using Newtonsoft.Json;

using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Net.Http;

namespace EvmeDex.Platform.Metrics.Pendo
{
    public class PendoService : IPendoService
    {
        private readonly PendoServiceConfiguration _pendoConfiguration;
        private readonly HttpClient _httpClient = HttpClientService.Instance;
       
        /// <summary>
        /// Each construction sets the base address on the shared client and appends the
        /// integration-key header to it, which affects every user of HttpClientService.Instance.
        /// </summary>
        public PendoService()
        {
            _pendoConfiguration = new PendoServiceConfiguration();
            _httpClient.BaseAddress = _pendoConfiguration.BaseAddress;
            _httpClient.DefaultRequestHeaders.Add("x-pendo-integration-key", _pendoConfiguration.PendoKey);   
        }

        public async Task SendTrackEventAsync(PendoTrackEventData trackEventData)
        {
            // Enabled is false unless the setting parses as true, so sending only happens when it
            // is switched on.
            if (!_pendoConfiguration.Enabled)
            {
                Logger.Log.Verbose(SubSystem.Metrics, "Pendo disabled; will not send track event.");
                return;
            }

            int attempts = 0;
            do
            {
                var statusCode = 0;
                try
                {
                    Logger.Log.Verbose(SubSystem.Metrics, "Sending to Pendo: " + JsonConvert.SerializeObject(trackEventData, Formatting.Indented));
                    var response = await _httpClient.PostAsJsonAsync("/data/track", trackEventData);
                    statusCode = (int)response.StatusCode;
                    Logger.Log.Verbose(SubSystem.Metrics, $"Response code is: {statusCode}");
                    // Non-2xx codes throw HttpRequestException with statusCode already captured.
                    // Network failures reach the same catch with statusCode still 0.
                    response.EnsureSuccessStatusCode();
                    return;
                }
                catch (HttpRequestException ex)
                {
                    Logger.Log.Error(SubSystem.Metrics, ex, "Exception at Pendo tracking event with response code: {statusCode} 400,401 and 422 will break", statusCode);

                    // These three codes end the loop without retrying. Any other code, including
                    // 0, is retried.
                    if (statusCode == 400 || statusCode == 401 || statusCode == 422)
                    {
                        Logger.Log.Error(SubSystem.Metrics, ex, "Exception at PendoService.TrackingEvent, statusCode: {statusCode}", statusCode);
                        break;
                    }

                    Logger.Log.Error(SubSystem.Metrics, ex, "HttpRequestException at PendoService.TrackingEvent, will retry");
                    attempts++;
                    // The delay grows linearly: 250, 500 and 750 ms after failures 1, 2 and 3.
                    // With RetryAttempts 5 there are at most five posts. Because do-while checks
                    // at the end, a value of 0 still posts once.
                    await Task.Delay(250 * attempts);
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(SubSystem.Metrics, ex, "Exception at PendoService.TrackingEvent, will NOT retry");
                    break;
                }
            } while (attempts < _pendoConfiguration.RetryAttempts);
            
            // Reached only after a break or after all retries are used up. A successful post
            // returns earlier.
            Logger.Log.Error(SubSystem.Metrics, "Failed to trackEventData Pendo event for object: {trackEventData}", JsonConvert.SerializeObject(trackEventData, Formatting.Indented));
        }
    }
}
