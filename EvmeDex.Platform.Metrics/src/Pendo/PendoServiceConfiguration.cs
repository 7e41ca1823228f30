using EvmeDex.Platform.Logging;
using System;

namespace EvmeDex.Platform.Metrics.Pendo
{
    /// <summary>
    /// Reads settings once, at construction; later environment changes are ignored.
    /// </summary>
    public class PendoServiceConfiguration
    {
        private readonly Uri _defaultBaseAddress = new Uri("https://app.pendo.io");
        private const int DefaultRetryAttempts = 5;

        public readonly bool Enabled;
        public readonly int RetryAttempts;
        public readonly Uri BaseAddress;
        public readonly string PendoKey;

        public PendoServiceConfiguration()
        {
            // A missing or non-boolean value leaves Enabled false, so sending is off by default.
            bool.TryParse(GetEnvironmentVariable("AppSettingPendoEnabled"), out Enabled);
            Logger.Log.Info(SubSystem.Metrics, "Configuring Pendo service; enabled: {enabled}", Enabled);

            // A missing or non-numeric value gives 5 attempts; zero or negative values still allow
            // one attempt, because the send loop checks the count afterwards.
            if (!int.TryParse(GetEnvironmentVariable("AppSettingPendoRetry"), out RetryAttempts))
            {
                RetryAttempts = DefaultRetryAttempts;
            }

            var baseUrlSetting = GetEnvironmentVariable("AppSettingPendoUrl");
            if (!string.IsNullOrEmpty(baseUrlSetting))
            {
                // A malformed URL throws here, which fails construction of the service.
                BaseAddress = new Uri(baseUrlSetting);
            }
            else
            {
                BaseAddress = _defaultBaseAddress;
            }

            // An empty key is only logged; the service is still built and sends requests with an
            // empty integration key header.
            PendoKey = GetEnvironmentVariable("AppSettingPendoKey");
            if (string.IsNullOrEmpty(PendoKey))
            {
                Logger.Log.Info(SubSystem.Metrics, "Configuring Pendo service; PendoKey setting is empty.");
            }
        }

        /// <summary>
        /// Gets the value of the specified environment variable in accordance with the cascading
        /// hierarchy of environment variables.  First, process-level environment variables are searched; if
        /// not found, machine-level variables are next; and finally, user-level variables.
        /// </summary>
        /// <param name="varName">The name of the desired environment variable</param>
        /// <returns>The value of the first environment variable found, in order, or null if not found</returns>
        private static string GetEnvironmentVariable(string varName)
        {
            string retVal;

            retVal = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.Process);
            if (retVal == null)
            {
                retVal = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.Machine);

                if (retVal == null)
                    retVal = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.User);
            }

            return retVal;
        }
    }
}
