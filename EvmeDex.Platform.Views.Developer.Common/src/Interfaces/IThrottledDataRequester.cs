using System;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// An interface to be implemented by UI controls that interact with data sources and that support the capability of
	/// displaying throttled data requests with delay counters and cancellation.
	/// </summary>
	public interface IThrottledDataRequester
	{
		/// <summary>
		/// This event signals that an asynchronous request for data has arrived from the UI control. The relevant event
		/// arguments carry state information for a progress counter and a cancellation token.
		/// </summary>
		event EventHandler<System.EventArgs> ThrottledDataRequested;
	}
}
