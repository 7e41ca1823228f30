/*
 * Prism pub-sub event that delivers a single string payload to its subscribers.
 */
using Prism.Events;

namespace EvmeDex.Platform.Views
{
	public class SplashStatusUpdateMessageEvent: PubSubEvent<string>
	{
	}
}
