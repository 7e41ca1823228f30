using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// A delegate for a function that asynchronously produces a component collection given a path to a component file.
	/// </summary>
	public delegate Task<ComponentCollection> ComponentCollectionFactoryAsync(string componentFilePath, AccessMode accessMode, CancellationToken cancellationToken);
}
