/*
 * Collects package-creation metadata for a template and its dependencies by plugging a
 * caller-supplied lookup into the parallel template visitor. VisitDependenciesAsync hands the
 * starting template path to the base class's recursive visit. The OnVisitTemplateAsync override
 * answers each visit by forwarding the path and cancellation token to the stored delegate.
 */
using EvmeDex.Platform.Database.DataObjects;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Manifest;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.XPath;

namespace EvmeDex.Platform.WorkspaceServices.TemplatePackaging {
    class DependencyVisitor : ParallelTemplateVisitor<PackageCreationMetadata, string> {
        /// <summary>
        /// Supplies the metadata for one template path; the constructor sets it and it is the only
        /// source of visit results.
        /// </summary>
        private Func<string, CancellationToken, Task<PackageCreationMetadata>> _retrieveMetadata;

        public DependencyVisitor(Func<string, CancellationToken, Task<PackageCreationMetadata>> retrieveMetadata) {
            _retrieveMetadata = retrieveMetadata;
        }

        public Task<PackageCreationMetadata[]> VisitDependenciesAsync(string templateFilePath, CancellationToken cancellationToken) =>
            VisitTemplateRecursiveAsync(templateFilePath, cancellationToken);

        /// <summary>
        /// The progress reporter is passed in but not written to here.
        /// </summary>
        protected override Task<PackageCreationMetadata> OnVisitTemplateAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<string> progress) =>
            _retrieveMetadata(templateFilePath, cancellationToken);
    }
}
