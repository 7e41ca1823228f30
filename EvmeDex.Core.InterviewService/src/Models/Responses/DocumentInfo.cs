using System.Collections.Generic;
using System.Web;

namespace EvmeDex.Core.InterviewService.Models.Responses
{
    /// <summary>
    /// Describes one assembled document and whether it may be incomplete.
    /// </summary>
    public class DocumentInfo
    {
        public string Title { get; set; }
        public string Url { get; set; }

        // The following are informational properties that might
        // make it easier for a user interface to provide indication
        // that a given document is "incomplete".
        public bool AllReferencedVariablesAnswered { get; set; }
        /// <summary>
        /// Names of variables the document references that have no answer.
        /// </summary>
        public IEnumerable<string> UnansweredVariables { get; set; }

    }
}
