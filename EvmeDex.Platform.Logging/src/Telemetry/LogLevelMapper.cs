using System;
using Serilog.Events;

namespace EvmeDex.Platform.Logging.Telemetry
{
    /// <summary>
    /// Maps a level name from settings to a Serilog level. Besides Serilog's own names it takes the
    /// usual other spellings (Trace, Info, Warn, Critical); anything else gives Information.
    /// </summary>
    public static class LogLevelMapper
    {
        public static LogEventLevel ConvertLevel(string level)
        {
            switch ((level ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "verbose":
                case "trace":
                case "all":
                    return LogEventLevel.Verbose;
                case "debug":
                    return LogEventLevel.Debug;
                case "information":
                case "info":
                    return LogEventLevel.Information;
                case "warning":
                case "warn":
                    return LogEventLevel.Warning;
                case "error":
                    return LogEventLevel.Error;
                case "fatal":
                case "critical":
                    return LogEventLevel.Fatal;
                default:
                    return LogEventLevel.Information;
            }
        }
    }
}
