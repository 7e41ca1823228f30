/*
 * Names the two kinds of undone template property change: setting and removing.
 */
namespace EvmeDex.Platform.Components
{
	public enum TemplatePropertiesUndoneKind
	{
		SetProperty,
		RemoveProperty
	}
}
