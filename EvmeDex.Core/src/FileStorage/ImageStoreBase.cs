/*
 * Saves a session's images together with a thumbnail. The public SaveImageAsAsync reads the
 * full-size stream into bytes, and reads the given thumbnail too or else makes one with
 * MakeThumbnail. It then passes both to the protected abstract overload, which each store
 * implements to persist the bytes. SaveImageAsync draws a fresh Guid, saves under it and returns
 * it to the caller. Fetching, listing and removal are left wholly to the stores.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core.ImageStorage;

namespace EvmeDex.Core.FileStorage;

/// <summary>
/// Common part of the image stores: reads the stored files into bytes, makes the thumbnail when none is given,
/// and hands both to the store's own SaveImageAsAsync.
/// </summary>
public abstract class ImageStoreBase : IImageStore
{
  protected const int ThumbnailSize = 150;

  public async Task SaveImageAsAsync(string sessionId, Guid imageId, StoredFile fullSizeImage, StoredFile thumbnailImage = null, CancellationToken cancellationToken = default)
  {
    var full = await ReadAllBytesAsync(fullSizeImage.File, cancellationToken).ConfigureAwait(false);
    // The full image is read first because MakeThumbnail needs its bytes. Only the full image's
    // MIME type is passed on, so a supplied thumbnail's MetaInfo is not used.
    var thumbnail = thumbnailImage != null ? await ReadAllBytesAsync(thumbnailImage.File, cancellationToken).ConfigureAwait(false) : MakeThumbnail(full);
    await SaveImageAsAsync(sessionId, imageId, fullSizeImage.MetaInfo.MimeType, full, thumbnail, cancellationToken).ConfigureAwait(false);
  }

  public async Task<Guid> SaveImageAsync(string sessionId, StoredFile image, CancellationToken cancellationToken = default)
  {
    var imageId = Guid.NewGuid();
    await SaveImageAsAsync(sessionId, imageId, image, null, cancellationToken).ConfigureAwait(false);
    return imageId;
  }

  public abstract Task<StoredFile> GetImageAsync(string sessionId, Guid imageId, CancellationToken cancellationToken = default);

  public abstract Task<StoredFile> GetThumbnailImageAsync(string sessionId, Guid imageId, CancellationToken cancellationToken = default);

  public abstract Task RemoveExcessSessionImagesAsync(string sessionId, IEnumerable<Guid> imagesToKeep, CancellationToken cancellationToken = default);

  public abstract Task RemoveSessionStoreAsync(string sessionId, CancellationToken cancellationToken = default);

  public abstract Task<ISet<Guid>> GetImageIdentifiersAsync(string sessionId);

  protected abstract Task SaveImageAsAsync(string sessionId, Guid imageId, string mimeType, byte[] fullSizeImage, byte[] thumbnailImage, CancellationToken cancellationToken = default);

  private static async Task<byte[]> ReadAllBytesAsync(Stream stream, CancellationToken cancellationToken)
  {
    using (var memory = new MemoryStream())
    {
      // The copy starts at the stream's current position, so a stream already read past its start
      // yields only the remaining bytes.
      await stream.CopyToAsync(memory, 81920, cancellationToken).ConfigureAwait(false);
      return memory.ToArray();
    }
  }

  /// <summary>Scales the image down to fit ThumbnailSize, keeping its format; a smaller image is kept as it is.</summary>
  protected static byte[] MakeThumbnail(byte[] image)
  {
    using (var input = new MemoryStream(image))
    using (var source = Image.FromStream(input))
    {
      // The smaller ratio fits both sides within the limit. For example, 600x300 gives min(0.25,
      // 0.5) = 0.25, which makes a 150x75 thumbnail. A 100x80 image gives a scale of at least 1
      // and keeps its original bytes.
      var scale = Math.Min((double)ThumbnailSize / source.Width, (double)ThumbnailSize / source.Height);
      if (scale >= 1) return image;
      // Math.Max keeps a thin image at least one pixel wide: 3000x10 scales by 0.05 to a height of
      // 0.5, which truncates to 0 and becomes 1.
      using (var thumbnail = new Bitmap(source, Math.Max(1, (int)(source.Width * scale)), Math.Max(1, (int)(source.Height * scale))))
      using (var output = new MemoryStream())
      {
        // Saving in the source's RawFormat keeps the thumbnail in the same format as the full
        // image, whose MIME type is stored for both.
        thumbnail.Save(output, source.RawFormat);
        return output.ToArray();
      }
    }
  }
}
