using System.Collections.Generic;
using EvmeDex.Platform.Parser;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer
{
    public sealed class FindReplaceRefsResultDTO
    {
        public FindReplaceRefsResultDTO()
        {
            // Both lists start empty rather than null, so a DTO built without setting them still
            // converts back to a successful result with no formats.
            ParserErrors = new List<ParserErrorInfoDTO>();
            MCFormats = new List<string>();
        }

        public string TemplateFilePath { get; set; }
        public List<ParserErrorInfoDTO> ParserErrors { get; set; }
        public List<string> MCFormats { get; set; }

        /// <summary>
        /// Gets a copy of the current data transfer object as an object for the purpose of usage by clients.
        /// </summary>
        /// <returns>A copy of the current data transfer object in the form of an object.</returns>
        public FindReplaceRefsResult ToFindReplaceRefsResult()
        {
            // The constructor rules still apply here: a DTO with a null or empty TemplateFilePath,
            // or null ParserErrors, throws instead of producing a result.
            return new FindReplaceRefsResult(this.TemplateFilePath, this.ParserErrors.Select(e => e.ToParserErrorInfo()), this.MCFormats);
        }
    }
}
