/*
 * Dialog request context that holds a fixed title plus the import version that the import dialog's
 * view model reads and writes.
 */
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Author.Views.Import
{
    public sealed class ImportTemplatesRequestContext : RequestContextBase
    {
        public ImportTemplatesRequestContext(string title)
        {
            this.Title = title;
        }

        public override string Title { get; }

        internal TemplateImportVersion TemplateImportVersion { get; set; }
    }
}
