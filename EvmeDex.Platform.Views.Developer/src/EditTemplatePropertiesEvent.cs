using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Event used to edit properties of a template
	/// </summary>
	public class EditTemplatePropertiesEvent : PubSubEvent<string>
	{ }
}
