/*
 * Serves images for the current assembly session by forwarding each request to the image store
 * with that session's id, choosing the thumbnail or full-size lookup by the asThumbnail flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core.DependencyInjection;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.ImageStorage;

namespace EvmeDex.Platform.WorkspaceServices
{
    public class TestAssemblyImageSource : IAssemblyImageSource
    {
        public TestAssemblyImageSource(ICurrentAssemblySessionIdentifier currentAssemblySessionToken, IImageStore imageStore)
        {
            _currentAssemblySessionToken = currentAssemblySessionToken;
            _imageStore = imageStore;
        }

        public Task<StoredFile> GetImageAsync(Guid id, bool asThumbnail, CancellationToken cancellationToken)
        {
            // The session id is read from the identifier on each call rather than stored, so each
            // lookup uses whatever id the identifier reports at that moment.
            return asThumbnail
                ? _imageStore.GetThumbnailImageAsync(_currentAssemblySessionToken.AssemblySessionId, id, cancellationToken)
                : _imageStore.GetImageAsync(_currentAssemblySessionToken.AssemblySessionId, id, cancellationToken);
        }

        private readonly ICurrentAssemblySessionIdentifier _currentAssemblySessionToken;
        private readonly IImageStore _imageStore;
    }
}
