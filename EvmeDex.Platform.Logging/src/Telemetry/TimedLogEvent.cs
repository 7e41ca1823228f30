using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace EvmeDex.Platform.Logging.Telemetry
{
    /// <summary>
    /// An event whose duration is measured from its start until it is disposed. Disposing raises the
    /// event on the sink with the attributes given at the start and at Complete, plus
    /// "ElapsedMilliseconds" and "Completed" (false when Complete was never called).
    /// </summary>
    public sealed class TimedLogEvent : IDisposable
    {
        private readonly ITelemetrySink _sink;
        private readonly SubSystem _subSystem;
        private readonly string _eventName;
        private readonly List<(string Key, object value)> _attributes;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private bool _completed;
        private bool _disposed;

        public TimedLogEvent(ITelemetrySink sink, SubSystem subSystem, string eventName, params (string Key, object value)[] attributes)
        {
            _sink = sink;
            _subSystem = subSystem;
            _eventName = eventName;
            _attributes = new List<(string Key, object value)>(attributes ?? Array.Empty<(string, object)>());
        }

        public TimeSpan Elapsed => _stopwatch.Elapsed;

        /// <summary>Marks the event as completed successfully and adds the given attributes.</summary>
        public void Complete(params (string Key, object value)[] attributes)
        {
            if (attributes != null)
                _attributes.AddRange(attributes);
            _completed = true;
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _stopwatch.Stop();
            _attributes.Add(("ElapsedMilliseconds", _stopwatch.Elapsed.TotalMilliseconds));
            _attributes.Add(("Completed", _completed));
            _sink?.RaiseEvent(_subSystem, _eventName, _attributes.ToArray());
        }
    }
}
