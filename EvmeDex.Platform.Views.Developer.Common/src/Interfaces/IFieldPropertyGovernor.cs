/*
 * Adds a read-only LoadingFieldProperties flag to the AutoChoose setting.
 */
namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IFieldPropertyGovernor : IAutoChoose
	{
		bool LoadingFieldProperties { get; }
	}
}
