/*
 * Names the template and output format to assemble during an ongoing interview.
 */
using EvmeDex.Core.Types;

namespace EvmeDex.Core.InterviewService.Models
{
	public class OngoingInterviewAssemblyOptions
	{
        public string TemplateName { get; set; }
        public FormatType Format { get; set; }
    }
}
