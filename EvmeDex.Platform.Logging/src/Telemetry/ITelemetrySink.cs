namespace EvmeDex.Platform.Logging.Telemetry
{
    /// <summary>
    /// Receives the named events and metrics that Logger.Event, Logger.Metric and TimedLogEvent report.
    /// </summary>
    public interface ITelemetrySink
    {
        void RaiseEvent(SubSystem subSystem, string eventName, params (string Key, object value)[] attributes);

        void CollectMetric(SubSystem subSystem, string metricName, double value);
    }
}
