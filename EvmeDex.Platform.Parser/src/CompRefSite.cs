/*
 * Describes a place that refers to a component by name, where that name can be read and rewritten.
 */
namespace EvmeDex.Platform.Parser
{
	public abstract class CompRefSite
	{
		public abstract RefSiteType RefSiteType { get; }

		public abstract string RefSiteName { get; }

		public abstract string GetCompName();

		public abstract void SetCompName(string compName);
	}
}
