/*
 * Tells whether a reference names a template or a component; Template is zero, the default.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public enum ComponentReferenceType
	{
		Template,
		Component
	}
}
