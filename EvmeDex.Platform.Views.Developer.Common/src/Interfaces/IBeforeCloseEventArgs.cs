/*
 * Gives before-close event data a settable Cancel flag, which IBeforeSaveEventArgs inherits.
 */
namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IBeforeCloseEventArgs
	{
		bool Cancel { get; set; }
	}
}
