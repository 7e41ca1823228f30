/*
 * Lists the choices for saving a change: Cancel, Update, Create or Default, with Cancel as zero.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public enum MCChangeSaveOption
	{
		Cancel,
		Update,
		Create,
		Default
	}
}
