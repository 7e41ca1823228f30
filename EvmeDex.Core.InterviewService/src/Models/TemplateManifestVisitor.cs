/*
 * Loads template manifests through the ParallelTemplateVisitor base. VisitManifestsRecursiveAsync
 * passes straight to the base's recursive visit, which calls OnVisitTemplateAsync for each
 * template path. Each visit asks the content provider for a manifest stream by file name alone and
 * deserializes it with the read flags fixed at construction. The provider and flags are set once
 * and shared by every visit.
 */
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Manifest;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Core.InterviewService.Models
{
    sealed class TemplateManifestVisitor : ParallelTemplateVisitor<TemplateManifest, string>
    {
        private ITemplateContentProvider _interviewContentProvider;
        private ManifestReadFlags _readFlags;

        public TemplateManifestVisitor(ITemplateContentProvider interviewContentProvider, ManifestReadFlags readFlags)
        {
            // A null provider is rejected here, so later visits never need to check it.
            _interviewContentProvider = interviewContentProvider ?? throw new ArgumentNullException(nameof(interviewContentProvider));
            _readFlags = readFlags;
        }

        public Task<TemplateManifest[]> VisitManifestsRecursiveAsync(string templateFilePath, CancellationToken cancellationToken = default(CancellationToken), IProgress<string> progress = null) => base.VisitTemplateRecursiveAsync(templateFilePath, cancellationToken, progress);

        protected override async Task<TemplateManifest> OnVisitTemplateAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<string> progress)
        {
            // Cancellation is checked only once, before fetching. The token is not passed to the
            // fetch or the deserializer, so a cancel after this point does not stop them.
            cancellationToken.ThrowIfCancellationRequested();

            // Only the file name is sent, so two paths ending in the same file name fetch the same
            // manifest. The using block disposes the stream once deserialization finishes.
            using (var stream = await _interviewContentProvider.GetManifestAsync(Path.GetFileName(templateFilePath)))
            {
                return await TemplateManifestXmlSerializer.DeserializeManifestAsync(stream, _readFlags);
            }
        }
    }
}
