/*
 * Stores session images as files under a root directory, with one subfolder per session id, saving
 * each image as "{id}.{ext}" and its thumbnail as "{id}_thumbnail.{ext}". Saving writes both files
 * at once and skips any file that already exists, while lookups find a file by wildcard pattern
 * and open it as a StoredFile with its MIME type. Listing parses file names back to Guids, and
 * pruning deletes files whose path holds none of the kept ids. Files outlive the session, because
 * removing the session store does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.ImageStorage;

namespace EvmeDex.Platform.WorkspaceServices
{
    public class TestImageStore : ImageStoreBase
    {
        public TestImageStore(string storageDirectory)
        {
            _storageDirectory = storageDirectory;
        }

        public override Task<StoredFile> GetImageAsync(string sessionId, Guid imageId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The pattern "{id}.*" cannot match the thumbnail, whose name has "_thumbnail" before
            // the dot.
            return Task.FromResult(GetSessionImage(sessionId, $"{imageId}.*"));
        }

        public override Task<StoredFile> GetThumbnailImageAsync(string sessionId, Guid imageId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult(GetSessionImage(sessionId, $"{imageId}{ThumbnailFileSuffix}.*"));
        }

        public override Task RemoveExcessSessionImagesAsync(string sessionId, IEnumerable<Guid> imagesToKeep, CancellationToken cancellationToken = default(CancellationToken))
        {
            var sessionImageDirectory = GetSessionImageDirectory(sessionId);
            if (!Directory.Exists(sessionImageDirectory))
            {
                return Task.CompletedTask;
            }

            var images = Directory.EnumerateFiles(sessionImageDirectory);
            // A null keep list becomes an empty one, so every file in the session folder is then
            // deleted.
            var imagesToKeepArray = imagesToKeep?.ToArray() ?? new Guid[0];

            foreach (var filepath in images)
            {
                // Matching is by substring of the full path, so one kept id keeps both the image
                // and its thumbnail file.
                var keep = imagesToKeepArray.Any(imageIdToKeep => filepath.Contains(imageIdToKeep.ToString()));
                if (!keep)
                {
                    File.Delete(filepath);
                }
            }

            return Task.CompletedTask;
        }

        public override Task<ISet<Guid>> GetImageIdentifiersAsync(string sessionId)
        {
            return Task.FromResult(GetImageIdentifiersFromDirectory(sessionId));
        }

        private ISet<Guid> GetImageIdentifiersFromDirectory(string sessionId)
        {
            var sessionImageDirectory = GetSessionImageDirectory(sessionId);
            if (!Directory.Exists(sessionImageDirectory))
            {
                return new HashSet<Guid>();
            }

            // Thumbnails are left out: for "{id}_thumbnail.png" the name without its extension is
            // not a Guid, so only full-size files yield ids. Each name is parsed twice, once to
            // filter and once to convert.
            return Directory.EnumerateFiles(sessionImageDirectory)
                .Where(image => Guid.TryParse(Path.GetFileNameWithoutExtension(image), out _))
                .Select(image => Guid.Parse(Path.GetFileNameWithoutExtension(image)))
                .ToHashSet();
        }

        protected override async Task SaveImageAsAsync(string sessionId, Guid imageId, string mimeType, byte[] fullSizeImage, byte[] thumbnailImage, CancellationToken cancellationToken = default(CancellationToken))
        {
            var sessionImageDirectory = GetSessionImageDirectory(sessionId);
            // This creates the session folder on the first save and does nothing if the folder
            // already exists.
            Directory.CreateDirectory(sessionImageDirectory);
            var imageExtension = CoreUtils.GetPreferredFileExtension(mimeType);
            var fullFilepath = Path.Combine(sessionImageDirectory, $"{imageId}.{imageExtension}");
            var thumbnailFilepath = Path.Combine(sessionImageDirectory, $"{imageId}{ThumbnailFileSuffix}.{imageExtension}");
            var task1 = WriteBytesToFileAsync(fullFilepath, fullSizeImage, cancellationToken);
            var task2 = WriteBytesToFileAsync(thumbnailFilepath, thumbnailImage, cancellationToken);
            // Both writes run at the same time, and the method completes only when both have
            // finished.
            await Task.WhenAll(task1, task2);
        }

        public override Task RemoveSessionStoreAsync(string sessionId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // This storage scheme persists after the session.
            return Task.CompletedTask;
        }

        private StoredFile GetSessionImage(string sessionId, string imageIdPattern)
        {
            var sessionImageDirectory = GetSessionImageDirectory(sessionId);
            if (!Directory.Exists(sessionImageDirectory))
            {
                return null;
            }

            // If several files share the id with different extensions, the first match is taken.
            var filepath = Directory.EnumerateFiles(sessionImageDirectory, imageIdPattern).FirstOrDefault();
            if (string.IsNullOrEmpty(filepath))
            {
                return null;
            }

            // The stream opened here is handed to the StoredFile, and this method does not close
            // it.
            return new StoredFile(CoreUtils.GetMimeType(filepath, true), File.OpenRead(filepath));
        }

        private async Task WriteBytesToFileAsync(string filepath, byte[] data, CancellationToken cancellationToken)
        {
            // An existing file is kept as it is, so saving the same id twice leaves the first
            // bytes in place.
            if (File.Exists(filepath))
            {
                return;
            }

            using (var fileStream = File.Open(filepath, FileMode.Create, FileAccess.Write))
            {
                await fileStream.WriteAsync(data, 0, data.Length, cancellationToken);
            }
        }

        private string GetSessionImageDirectory(string sessionId)
        {
            return Path.Combine(_storageDirectory, sessionId);
        }

        private readonly string _storageDirectory;
        private const string ThumbnailFileSuffix = "_thumbnail";
    }
}
