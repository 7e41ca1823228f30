/*
 * Reads and writes field editor preferences: the auto-choose flag, a suggestion flag and any
 * boolean by section and entry.
 */
namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IFieldEditorRegistry
	{
		bool ReadAutoChoose();
		void WriteAutoChoose(bool autoChoose);
		void WriteHDRegBool(string section, string entry, bool val);
		bool ReadShowSuggestion();
	}
}
