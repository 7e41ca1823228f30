/*
 * Describes a command's name, label and icon, and whether it targets the repository, one file or
 * several.
 */
namespace EvmeDex.Platform.SourceControl
{
	public interface ISourceOperation
	{
		string Command { get; }

		string DisplayName { get; }

		string CommandIcon { get; }

		bool IsGlobal { get; }

		bool IsSingleFile { get; }

		bool IsMultipleFile { get; }
	}
}
