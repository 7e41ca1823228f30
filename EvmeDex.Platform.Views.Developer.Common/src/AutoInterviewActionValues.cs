/*
 * Closes the generic EnumValues base over the AutoInterviewAction enum, adding nothing.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public class AutoInterviewActionValues : EnumValues<Components.AutoInterviewAction>
	{
	}
}
