/*
 * Chooses whether externally inserted content is a template or an image; Template is the default.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public enum InsertExternalContentOptionType
	{
		Template,
		Image
	}
}
