/*
 * Holds a session's interview progress, its answers and any pending finish result. Answers is a
 * sequence of strings written and read through AnswerJsonStringConverter instead of the default
 * handling for a string sequence.
 */
using EvmeDex.Core.InterviewService.Models.Responses;
using EvmeDex.Core.Types;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvmeDex.Core.InterviewService.Models
{
    public class AssemblySessionState
    {
        public string SessionID { get; set; }
        public ProcessQueueState Status { get; set; }
        public string CurrentInterview { get; set; }
        public string CurrentDialog { get; set; }
        public int InterviewTimezoneOffset { get; set; }
        [JsonConverter(converterType: typeof(AnswerJsonStringConverter))]
        public IEnumerable<string> Answers { get; set; }
        public FinishInterviewResponse PendingEndOfInterview { get; set; }
    }
}
