/*
 * Prism aggregator event whose payload pairs a command string with a sequence of string
 * parameters, both plain settable properties.
 */
using System.Collections.Generic;
using Prism.Events;

namespace EvmeDex.Platform.Author.Events
{
	public class RaiseSourceControlCommandEvent : PubSubEvent<SourceControlCommandArgs>
	{
	}

    public class SourceControlCommandArgs
    {
        public string Command { get; set; }
        public IEnumerable<string> Parameters { get; set; }
    }
}
