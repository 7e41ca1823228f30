using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Event used to edit a template
	/// </summary>
	public class EditTemplateEvent : PubSubEvent<string>
	{ }
}
