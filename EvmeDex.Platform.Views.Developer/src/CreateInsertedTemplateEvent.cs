/*
 * Prism event requesting an inserted template, carrying its creation parameters.
 */
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	public class CreateInsertedTemplateEvent : PubSubEvent<CreateInsertedTemplateEventParam>
	{ }
}
