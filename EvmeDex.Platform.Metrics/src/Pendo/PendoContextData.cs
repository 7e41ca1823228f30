/*
 * Tenancy context sent with each event, using the JSON names id, name and tenancy_url. Id is
 * computed again on every read as the lowercase hex SHA-256 of the lowercased tenancy URL.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Text;

namespace EvmeDex.Platform.Metrics.Pendo
{
    public class PendoContextData
    {
        [JsonProperty("id")]
        public string Id
        {
            get
            {
                var sha256 = SHA256.Create();
                // A null TenancyUrl hashes the empty string, so Id is never null.
                var bytes = Encoding.UTF8.GetBytes(TenancyUrl?.ToLowerInvariant() ?? "");
                return BitConverter.ToString(sha256.ComputeHash(bytes))
                    .Replace("-", "")
                    .ToLower();
            }
        }

        [JsonProperty("name")]
        public string TenancyMoniker { get; set; }

        [JsonProperty("tenancy_url")]
        public string TenancyUrl { get; set; }
    }
}
