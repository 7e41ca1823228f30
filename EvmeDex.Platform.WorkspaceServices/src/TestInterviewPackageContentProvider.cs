/*
 * Serves a test interview package straight from an author workspace folder. Each stream comes from
 * a file opened read-only, with shared read access and asynchronous I/O. The path is built from
 * the workspace folder in TestMainTemplatePath plus a template or image file name. Template title
 * and main-template properties come from opening the manifest stream and deserializing it, and the
 * stream is disposed afterward. Version data is not read from the package: the product version is
 * always ProductVersion.Any, and the runtime number is the executing assembly's major version.
 */
using EvmeDex.Core;
using EvmeDex.Platform.Parser.Manifest;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvmeDex.Platform.Utility;
using System.Reflection;
using System.Threading.Tasks;
using TargetInterviewVersion = EvmeDex.Platform.Components.TargetInterviewVersion;

namespace EvmeDex.Platform.WorkspaceServices {
    // Provides access to the raw components of interview templates. It's used for testing interviews in Author.
    class TestInterviewPackageContentProvider : IPackageContentProvider<TestMainTemplatePath>
    {
        public static int EvmeDexVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.Major;

        /// <summary>
        /// Constant true, so every package from this provider reports that its HTTP content must
        /// not be cached.
        /// </summary>
        public bool DisallowHTTPContentCaching { get => true; }

        public Task<Stream> GetImageAsync(TestMainTemplatePath mainTemplateId, string imageFileName) {
            if (mainTemplateId == null) throw new ArgumentNullException(nameof(mainTemplateId));
            if (imageFileName == null) throw new ArgumentNullException(nameof(imageFileName));

            // The file is opened before the task is created, so a missing file throws from this
            // call rather than faulting the task. The caller owns the returned stream and must
            // dispose it.
            return Task.FromResult<Stream>(new FileStream(
                Path.Combine(mainTemplateId.WorkspaceFolderPath, imageFileName),
                FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true));
        }

        public Task<Stream> GetInterviewDefinitionAsync(TestMainTemplatePath mainTemplateId, string templateFileName) {
            if (mainTemplateId == null) throw new ArgumentNullException(nameof(mainTemplateId));
            if (templateFileName == null) throw new ArgumentNullException(nameof(templateFileName));

            return Task.FromResult<Stream>(new FileStream(
                AuthorWorkspaceUtilities.GetTemplateInterviewFilePath(mainTemplateId.WorkspaceFolderPath, templateFileName),
                FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true));
        }

        public async Task<(string, ProductVersion, TargetInterviewVersion)> GetMainTemplatePropertiesAsync(TestMainTemplatePath mainTemplateId) {
            if (mainTemplateId == null) throw new ArgumentNullException(nameof(mainTemplateId));

            // Only the template-info part of the manifest is requested, which is all this method
            // and GetTemplateTitleAsync need.
            TemplateManifest man = await GetDeserializedTemplateManifestAsync(mainTemplateId, mainTemplateId.TemplateFileName, ManifestReadFlags.ReadTemplateInfo);

            // Parsing ignores case. A missing or unrecognised manifest value falls back to
            // TargetInterviewVersion.Default. Enum.TryParse also accepts a numeric string, even
            // one that matches no named member.
            return (
                    mainTemplateId.TemplateFileName,
                    ProductVersion.Any,
                    Enum.TryParse(man.TargetInterviewVersion, true, out TargetInterviewVersion iv) ? iv : TargetInterviewVersion.Default
                    );
        }

        public Task<Stream> GetManifestAsync(TestMainTemplatePath mainTemplateId, string templateFileName) {
            if (mainTemplateId == null) throw new ArgumentNullException(nameof(mainTemplateId));
            if (templateFileName == null) throw new ArgumentNullException(nameof(templateFileName));

            return Task.FromResult<Stream>(new FileStream(
                AuthorWorkspaceUtilities.GetTemplateManifestFilePath(mainTemplateId.WorkspaceFolderPath, templateFileName),
                FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true));
        }

        public async Task<string> GetTemplateTitleAsync(TestMainTemplatePath mainTemplateId, string templateFileName) {
            if (mainTemplateId == null) throw new ArgumentNullException(nameof(mainTemplateId));
            if (templateFileName == null) throw new ArgumentNullException(nameof(templateFileName));
            TemplateManifest manifest = await GetDeserializedTemplateManifestAsync(mainTemplateId, templateFileName, ManifestReadFlags.ReadTemplateInfo);
            return manifest.Title;
        }

        /// <summary>
        /// The templates of a test package are the templates in its workspace folder.
        /// </summary>
        public Task<List<string>> GetTemplateNames(TestMainTemplatePath mainTemplateId) {
            if (mainTemplateId == null) throw new ArgumentNullException(nameof(mainTemplateId));
            // Only the folder's top level is searched, and files whose type Util.GetTemplateType
            // cannot classify are dropped. Bare file names are returned, without folder paths, in
            // the order the file system enumerates them.
            return Task.FromResult(Directory.EnumerateFiles(mainTemplateId.WorkspaceFolderPath)
                .Where(f => Util.GetTemplateType(f) != FileType.UnknownFileType)
                .Select(Path.GetFileName).ToList());
        }

        public Task<RuntimeVersion> GetRuntimeVersionAsync(TestMainTemplatePath mainTemplateId) {
            // mainTemplateId is neither checked nor used, because the result depends only on the
            // running assembly.
            return Task.FromResult(new RuntimeVersion(ProductVersion.Any, EvmeDexVersion));
        }

        // ✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱
        // ✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱ P R I V A T E ✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱
        // ✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱✱
        private async Task<TemplateManifest> GetDeserializedTemplateManifestAsync(
            TestMainTemplatePath mainTemplateId,
            string templateFileName,
            ManifestReadFlags readFlag) {
            using Stream stream = await GetManifestAsync(mainTemplateId, templateFileName);
            // The using declaration keeps the manifest stream open until deserialization
            // completes, then disposes it as the method returns, including when deserialization
            // throws.
            return await TemplateManifestXmlSerializer.DeserializeManifestAsync(stream, readFlag);
        }
    }
}
