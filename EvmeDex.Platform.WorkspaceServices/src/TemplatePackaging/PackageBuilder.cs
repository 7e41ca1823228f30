using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Database.DataObjects;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Manifest;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WorkspaceServices.Properties;
using Newtonsoft.Json;

namespace EvmeDex.Platform.WorkspaceServices.TemplatePackaging
{
    /// <summary>
    /// Writes a template's package where Author uploads it from (&lt;GetLocalTemplatePackagesPath&gt;/&lt;template&gt;.hdpkg):
    /// the templates DependencyVisitor found (the main template first), each with the files it depends on, its additional
    /// files and its generated interview and manifest, all under "Templates/"; the PackageManifest, signed over those
    /// files; and the VariableManifest made from it.
    /// </summary>
    internal static class PackageBuilder
    {
        /// <summary>A missing file or a variable manifest that cannot be made fails with PackageBuilderException's errors, and no package is written.</summary>
        public static async Task<string> WritePackageAsync(string workspaceFolderPath, PackageCreationMetadata[] templates, CancellationToken cancellation)
        {
            var main = templates[0];
            var manifest = new PackageManifest
            {
                EvmeDexVersion = WorkspaceManager.EvmeDexVersion,
                MainTemplate = main.ToTemplateInfo(),
                OtherTemplates = templates.Skip(1).Select(t => t.ToTemplateInfo()).ToList()
            };

            string generatedFilesPath = AuthorWorkspaceUtilities.GetGeneratedFilesPath(workspaceFolderPath);
            var files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var infos = new[] { manifest.MainTemplate }.Concat(manifest.OtherTemplates).ToList();
            for (int i = 0; i < templates.Length; i++)
            {
                foreach (string name in new[] { infos[i].FileName }.Concat(infos[i].FileDependencies.Select(d => d.FileName))
                    .Concat(templates[i].AdditionalFiles.Select(Path.GetFileName)))
                    files[name] = Path.Combine(workspaceFolderPath, name);
                foreach (var generated in infos[i].GeneratedHDFiles)
                    files[generated.FileName] = Path.Combine(generatedFilesPath, generated.FileName);
            }

            var errors = files.Where(f => !File.Exists(f.Value)).Select(f => $"{main.TemplateFileName}: the file '{f.Key}' is missing.").ToList();
            string variableManifest = null;
            if (errors.Count == 0)
            {
                try
                {
                    var variables = new VariableManifest(workspaceFolderPath);
                    variables.Create(manifest);
                    variableManifest = JsonConvert.SerializeObject(variables);
                }
                catch (Exception ex)
                {
                    errors.Add(string.Format(Resources.PackagingProgress_ErrorCreatingVariableManifest, main.TemplateFileName, ex.Message));
                }
            }
            if (errors.Count > 0)
            {
                throw new PackageBuilderException(errors);
            }

            manifest.Signature = await PackageSigner.GenerateSignatureAsync(files.Values, cancellation).ConfigureAwait(false);
            string packageFilePath = Path.Combine(AuthorWorkspaceUtilities.GetLocalTemplatePackagesPath(workspaceFolderPath), main.TemplateFileName + ".hdpkg");
            await TemplatePackage.CreateAsync(packageFilePath, manifest, variableManifest,
                files.Select(f => new KeyValuePair<string, string>("Templates/" + f.Key, f.Value))).ConfigureAwait(false);
            return packageFilePath;
        }
    }
}
