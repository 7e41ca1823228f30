/*
 * Sends telemetry to the application's Logger, each event or metric as one Info entry. An event's
 * attributes are pushed onto Serilog's LogContext only for the length of that single call.
 */
using System;
using System.Collections.Generic;
using Serilog.Context;

namespace EvmeDex.Platform.Logging.Telemetry
{
    /// <summary>
    /// The default telemetry sink: writes each event and metric to the log, the event's attributes as
    /// log properties.
    /// </summary>
    public sealed class LogTelemetrySink : ITelemetrySink
    {
        private readonly Logger _logger;

        public LogTelemetrySink(Logger logger)
        {
            _logger = logger;
        }

        public void RaiseEvent(SubSystem subSystem, string eventName, params (string Key, object value)[] attributes)
        {
            // Each pushed property is kept so it can be popped again. If a push or the log call
            // throws, the finally block still disposes the ones already pushed, in reverse order,
            // so the context stack unwinds as it was built and no attribute lingers on later
            // entries.
            var pushed = new List<IDisposable>();
            try
            {
                foreach (var attribute in attributes ?? Array.Empty<(string, object)>())
                    pushed.Add(LogContext.PushProperty(attribute.Key, attribute.value));
                _logger.Info(subSystem, "Event {EventName}", eventName);
            }
            finally
            {
                for (int i = pushed.Count - 1; i >= 0; i--)
                    pushed[i].Dispose();
            }
        }

        public void CollectMetric(SubSystem subSystem, string metricName, double value)
        {
            _logger.Info(subSystem, "Metric {MetricName} = {MetricValue}", metricName, value);
        }
    }
}
