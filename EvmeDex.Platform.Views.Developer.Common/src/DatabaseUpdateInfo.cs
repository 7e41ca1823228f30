/*
 * Pairs one template file path with an array of component file paths.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
    public class DatabaseUpdateInfo
    {
        public string TemplateFilePath { get; set; }

        public string[] EffectedComponentFilePaths { get; set; }
    }
}
