/*
 * Logging contract with two initialization forms (an identity object, or identifier and specifier
 * strings) and error, exception, info and debug output.
 */
using System;

namespace EvmeDex.Platform.SourceControl
{
    public interface ILogger
    {
        void Initialize(ISourceControlIdentity pluginIdentity);
        void Initialize(string identifier, string specifier);
        void LogError(string message);
        void LogException(Exception ex);
        void LogInfo(string message);
        void LogDebug(string message);
    }
}
