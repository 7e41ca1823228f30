/*
 * Template version states, where Deleted is the zero value that an unset status takes.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	public enum VersionStatus
	{
		Deleted,
		Pending,
		Live,
		Expired
	}
}
