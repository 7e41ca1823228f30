/*
 * Separates a field's enter event from its exit event; Enter is the zero default.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public enum FieldEvent
	{
		Enter,
		Exit
	}
}
