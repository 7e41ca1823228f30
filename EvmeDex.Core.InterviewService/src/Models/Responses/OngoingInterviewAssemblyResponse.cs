/*
 * Reports an assembly done during an ongoing interview: documents, errors, unanswered and pending
 * indicators and download expiry, without the status and navigation URLs of
 * FinishInterviewResponse.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace EvmeDex.Core.InterviewService.Models.Responses
{
    public class OngoingInterviewAssemblyResponse
    {
		public IEnumerable<DocumentInfo> AvailableDocuments { get; set; }
        public IEnumerable<string> AssemblyErrors { get; set; }
        public int UnansweredVariables { get; set; }
        public bool HasPendingItems { get; set; }
        public DateTime? DownloadExpireTime { get; set; }
	}
}
