/*
 * Five template filter options, with All as the default zero value.
 */
namespace EvmeDex.Platform.Author.Views.Templates
{
    public enum TemplateFilterTypeOption
    {
        All,
        DOCX,
        Interview,
        Text,
        HPT
    }
}
