/*
 * Names the three ways a dialog's contents can be shown: as a list, a layout or a script.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public enum DialogContentView
	{
		List,
		Layout,
		Script
	}
}
