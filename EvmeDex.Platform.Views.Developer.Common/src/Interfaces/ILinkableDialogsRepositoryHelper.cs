using System.Threading.Tasks;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// Queries linkable dialog descriptors asynchronously, applying the given query constraints.
	/// </summary>
	public interface ILinkableDialogsRepositoryHelper
	{
		Task<IQueryResult<IComponentDescriptor>> GetLinkableDialogsAsync(IQueryConstraints<IComponentDescriptor> constraints);
	}
}
