using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvmeDex.Core;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// Content paths of test assemblies: a test template's content is its workspace folder itself (the templates
    /// are assembled where the author keeps them); assembly and conversion work in their own folders under
    /// the working folder given.
    /// </summary>
    internal sealed class TestContentPathProvider : IContentPathProvider<TestMainTemplatePath>
    {
        private TestContentPathProvider(string workingFolder)
        {
            AssemblyWorkingPath = Path.Combine(workingFolder, "Assembly");
            ConversionWorkingPath = Path.Combine(workingFolder, "Conversion");
        }

        /// <summary>Creates the provider and its working folders under <paramref name="workingFolder"/>.</summary>
        public static TestContentPathProvider Create(string workingFolder)
        {
            if (string.IsNullOrWhiteSpace(workingFolder)) throw new ArgumentNullException(nameof(workingFolder));
            var provider = new TestContentPathProvider(workingFolder);
            Directory.CreateDirectory(provider.AssemblyWorkingPath);
            Directory.CreateDirectory(provider.ConversionWorkingPath);
            return provider;
        }

        public string AssemblyWorkingPath { get; }

        public string ConversionWorkingPath { get; }

        public Task<string> GetContentFolderAsync(TestMainTemplatePath packageIdentifier)
        {
            if (packageIdentifier == null) throw new ArgumentNullException(nameof(packageIdentifier));
            return Task.FromResult(packageIdentifier.WorkspaceFolderPath);
        }

        /// <summary>The content folders are the authors' workspaces: none is ever removed.</summary>
        public Task RemoveUnusedContentFoldersAsync(IEnumerable<TestMainTemplatePath> inUsePackages) => Task.CompletedTask;
    }
}
