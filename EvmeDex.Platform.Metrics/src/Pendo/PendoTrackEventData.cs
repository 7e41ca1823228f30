/*
 * Track event payload for the analytics service. It holds the event name, visitor and account ids,
 * a Unix-millisecond timestamp, string properties and the tenancy context.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.Metrics.Pendo
{
    public class PendoTrackEventData
    {
        public string Type { get; set; } = "track";

        public string Event { get; set; }

        public string VisitorId { get; set; } = string.Empty;

        public string AccountId { get; set; } = string.Empty;

        public long Timestamp { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        public PendoContextData Context { get; set; }
    }
}
