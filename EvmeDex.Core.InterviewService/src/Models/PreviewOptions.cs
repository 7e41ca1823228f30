/*
 * Preview settings: a typed preview format, a template name and a format given as a plain string.
 */
using EvmeDex.Core.Types;

namespace EvmeDex.Core.InterviewService.Models
{
    public class PreviewOptions
    {
        public PreviewFormatType PreviewFormat { get; set; }
        public string TemplateName { get; set; }
        public string Format { get; set; }
    }
}
