/*
 * Exposes one read-write AutoChoose flag; IFieldPropertyGovernor extends it, and
 * IFieldEditorRegistry reads and writes a flag of the same name.
 */
namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IAutoChoose
	{
		bool AutoChoose { get; set; }
	}
}
