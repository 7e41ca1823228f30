/*
 * Checks that a timed event from Logger.Log reaches the telemetry sink only when disposed, once
 * per event. The event carries its start attributes, the attributes passed to Complete, a
 * Completed flag and ElapsedMilliseconds. The sink is static state, so a recording sink is swapped
 * in with Logger.SetTelemetry and the log-backed sink is put back in finally.
 */
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Logging.Telemetry;
using Xunit;

namespace EvmeDex.Tests.Logging
{
	public class LoggerTelemetryTests
	{
		private sealed class RecordingSink : ITelemetrySink
		{
			public readonly List<(string Name, Dictionary<string, object> Attributes)> Events = new List<(string, Dictionary<string, object>)>();

			public void RaiseEvent(SubSystem subSystem, string eventName, params (string Key, object value)[] attributes)
			{
				Events.Add((eventName, attributes.ToDictionary(a => a.Key, a => a.value)));
			}

			public void CollectMetric(SubSystem subSystem, string metricName, double value)
			{
			}
		}

		[Fact]
		public void TimedEvent_IsRaisedOnceWhenDisposed_WithItsAttributesAndOutcome()
		{
			var sink = new RecordingSink();
			Logger.SetTelemetry(sink);
			try
			{
				using (var timed = Logger.Log.StartTimedEvent(SubSystem.InterviewService, "GetDocument", ("SessionID", "s1")))
				{
					Assert.Empty(sink.Events);
					timed.Complete(("Assembled", true));
					// Disposing here and again at the end of the using block still raises one
					// event, as the count of two below shows.
					timed.Dispose();
				}
				using (Logger.Log.StartTimedEvent(SubSystem.InterviewService, "Abandoned"))
				{
				}

				Assert.Equal(2, sink.Events.Count);
				var done = sink.Events[0].Attributes;
				Assert.Equal("GetDocument", sink.Events[0].Name);
				Assert.Equal("s1", done["SessionID"]);
				Assert.Equal(true, done["Assembled"]);
				Assert.Equal(true, done["Completed"]);
				Assert.True((double)done["ElapsedMilliseconds"] >= 0);
				Assert.Equal(false, sink.Events[1].Attributes["Completed"]);
			}
			finally
			{
				Logger.SetTelemetry(new LogTelemetrySink((Logger)Logger.Log));
			}
		}
	}
}
