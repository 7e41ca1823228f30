using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvmeDex.Core;

public interface IContentPathProvider<TKey> where TKey : IPackageIdentifier
{
  /// <summary>
  /// Resolves the folder holding the unpacked content of one package.
  /// </summary>
  Task<string> GetContentFolderAsync(TKey packageIdentifier);

  /// <summary>
  /// Gets the path to a location that HDA can write data to as part of a single document assembly.
  /// The client is responsible for cleaning up this path and its content when done with it.
  /// </summary>
  string AssemblyWorkingPath { get; }

	/// <summary>
	/// Working folder for format conversion, kept apart from the assembly working path.
	/// </summary>
	string ConversionWorkingPath { get; }

  /// <summary>
  /// Deletes every content folder whose package is not in the given set, so the set must be
  /// complete.
  /// </summary>
  Task RemoveUnusedContentFoldersAsync(IEnumerable<TKey> inUsePackages);
}
