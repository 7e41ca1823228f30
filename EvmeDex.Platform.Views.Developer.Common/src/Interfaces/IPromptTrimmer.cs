/*
 * Shortens a prompt string into a title string.
 */
namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IPromptTrimmer
	{
		string TrimPromptToTitle(string prompt);
	}
}
