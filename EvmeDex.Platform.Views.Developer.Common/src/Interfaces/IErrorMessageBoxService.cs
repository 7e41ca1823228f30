/*
 * Shows an error message given as a single string.
 */
namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IErrorMessageBoxService
	{
		void Show(string message);
	}
}
