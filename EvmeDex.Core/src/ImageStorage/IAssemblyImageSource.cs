using EvmeDex.Core.FileStorage;
using System;
using System.Threading.Tasks;

namespace EvmeDex.Core.ImageStorage
{
	/// <summary>
	/// Provides methods for the runtime or Assembly Engine Web Service to retieve image resources
	/// </summary>
	public interface IAssemblyImageSource
	{
		/// <summary>
		/// Retrieve an image stored by the IAssemblyImageSource
		/// </summary>
		/// <param name="id">The unique image id</param>
		/// <param name="asThumbnail">The size of the image requested</param>
		/// <returns>A refernce to the requested image file</returns>
		Task<StoredFile> GetImageAsync(Guid id, bool asThumbnail, System.Threading.CancellationToken cancellationToken);
	}
}
