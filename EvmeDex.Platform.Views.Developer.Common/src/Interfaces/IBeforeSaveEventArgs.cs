/*
 * Adds a ShowSaveAsDialog flag to the inherited Cancel flag for before-save event data.
 */
namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IBeforeSaveEventArgs : IBeforeCloseEventArgs
	{
		bool ShowSaveAsDialog { get; set; }
	}
}
