/*
 * Reports the result of finishing an interview: the documents and errors from assembly, whether
 * anything is still unanswered or pending, where to continue or return, and an optional download
 * expiry time.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace EvmeDex.Core.InterviewService.Models.Responses
{
    public class FinishInterviewResponse
    {
        public FinishInterviewStatus Status { get; set; }
		public IEnumerable<DocumentInfo> AvailableDocuments { get; set; }
        public IEnumerable<string> AssemblyErrors { get; set; }
        public int UnansweredVariables { get; set; }
        public bool HasPendingItems { get; set; }
        public string ContinueNextInterviewUrl { get; set; }
        public string ReturnToInterviewUrl { get; set; }
        public DateTime? DownloadExpireTime { get; set; }
    }
}
