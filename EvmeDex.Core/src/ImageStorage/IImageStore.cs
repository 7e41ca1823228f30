using EvmeDex.Core.FileStorage;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Core.ImageStorage
{
	/// <summary>
	/// Provides methods for creating and maintaining a store of images tied to individual assembly sessions
	/// </summary>
	public interface IImageStore
	{
		/// <summary>
		/// Saves an image with a provided globally unique id
		/// </summary>
		/// <param name="sessionId">The id of the assembly session this image is being saved for</param>
		/// <param name="imageId">A unique id for the image</param>
		/// <param name="fullSizeImage">The image as a file stream</param>
		/// <param name="thumbnailImage">An optional thumbnail image</param>
		Task SaveImageAsAsync(string sessionId, Guid imageId, StoredFile fullSizeImage, StoredFile thumbnailImage = null, CancellationToken cancellationToken = default);

		/// <summary>
		/// Saves an image generating a globally unique id for the image
		/// </summary>
		/// <param name="sessionId">The id of the assembly session this image is being saved for</param>
		/// <param name="image">The image as a file stream</param>
		/// <returns>The unique id assigned to the image</returns>
		Task<Guid> SaveImageAsync(string sessionId, StoredFile image, CancellationToken cancellationToken = default);

		/// <summary>
		/// Retrieve an image stored by the IImageStore
		/// </summary>
		/// <param name="sessionId">The id of the assembly session this image is being saved for</param>
		/// <param name="imageId">The unique image id</param>
		/// <returns>A refernce to the requested image file</returns>
		Task<StoredFile> GetImageAsync(string sessionId, Guid imageId, CancellationToken cancellationToken = default);

		/// <summary>
		/// Retrieve a thumbnail image by <see cref="IImageStore"/>
		/// </summary>
		/// <param name="sessionId">The id of the assembly session this image is being saved for</param>
		/// <param name="imageId">The unique image id</param>
		/// <returns>A refernce to the requested thumbnail image file</returns>
		Task<StoredFile> GetThumbnailImageAsync(string sessionId, Guid imageId, CancellationToken cancellationToken = default);

		/// <summary>
		/// Removes any images that aren't listed as used by the session.
		/// </summary>
		/// <param name="sessionId">The id of the assembly session this image is being saved for</param>
		/// <param name="imagesToKeep">An enumeration of unique image the session is still using</param>
		Task RemoveExcessSessionImagesAsync(string sessionId, IEnumerable<Guid> imagesToKeep, CancellationToken cancellationToken = default);

		/// <summary>
		/// Removes information about the session from the image store.
		/// </summary>
		/// <param name="sessionId">The id of the assembly session</param>
		Task RemoveSessionStoreAsync(string sessionId, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets a list of all Image Identifiers for a session
		/// </summary>
		/// <param name="sessionId">The id of the assembly session</param>
		/// <returns>List of image GUIDs</returns>
		Task<ISet<Guid>> GetImageIdentifiersAsync(string sessionId);
	}
}
