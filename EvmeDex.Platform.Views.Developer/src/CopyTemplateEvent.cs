using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Event used to copy a template
	/// </summary>
	public class CopyTemplateEvent : PubSubEvent<string>
	{ }
}
