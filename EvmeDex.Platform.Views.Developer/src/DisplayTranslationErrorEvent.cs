/*
 * Prism event carrying a translation error message to be displayed.
 */
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	public class DisplayTranslationErrorEvent : PubSubEvent<string>
	{ }
}
