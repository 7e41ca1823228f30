using System.Collections;
using Serilog.Core;
using Serilog.Events;

namespace EvmeDex.Platform.Logging.Telemetry
{
    /// <summary>
    /// Adds the entries of a logged exception's Data dictionary to the event as properties
    /// (an existing property of the same name is kept).
    /// </summary>
    public sealed class ExceptionDataEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            var data = logEvent.Exception?.Data;
            if (data == null || data.Count == 0)
                return;
            foreach (DictionaryEntry entry in data)
            {
                string name = entry.Key?.ToString();
                if (!string.IsNullOrEmpty(name))
                    logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty(name, entry.Value, destructureObjects: true));
            }
        }
    }
}
