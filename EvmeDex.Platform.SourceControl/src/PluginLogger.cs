/*
 * A logger exported through MEF with a fresh instance per import. It tags every message with a
 * source control plugin's identity string and then forwards the message to the platform's shared
 * log. Initialize sets that tag; until it is called, messages carry "<unknown>".
 */
using EvmeDex.Platform.Logging;
using System;
using System.ComponentModel.Composition;

namespace EvmeDex.Platform.SourceControl
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ILogger))]
    public class PluginLogger : ILogger
    {
        private string _pluginIdentityString = "<unknown>";

        public void Initialize(ISourceControlIdentity pluginIdentity)
        {
            // A null identity, or one whose ToString returns null, falls back to the default tag,
            // so the tag is never null.
            _pluginIdentityString = pluginIdentity?.ToString() ?? "<unknown>";
        }

        public void Initialize(string identifier, string specifier)
        {
            Initialize(new SourceControlIdentity(identifier, specifier));
        }

        public void LogDebug(string message)
        {
            Platform.Logging.Logger.Log.SourceControlPluginDebug(_pluginIdentityString, message);
        }

        public void LogInfo(string message)
        {
            Platform.Logging.Logger.Log.SourceControlPluginInfo(_pluginIdentityString, message);
        }

        public void LogError(string message)
        {
            Platform.Logging.Logger.Log.SourceControlPluginError(_pluginIdentityString, message);
        }

        public void LogException(Exception ex)
        {
            Platform.Logging.Logger.Log.SourceControlPluginException(_pluginIdentityString, ex);
        }
    }
}
