/*
 * Contract for editing templates. It lists file types editable in process and opens a template for
 * editing. It runs a find-and-replace over references in a template, given name and template
 * lists, option flags and a native window handle. It can also jump to a parser stack location.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Views.Developer
{
    public interface IEditTemplateService
    {
        IEnumerable<FileType> InProcessEditableTemplateTypes { get; }

        Task EditTemplateAsync(string templateFilePath);

        Task<FindReplaceRefsResult> FindReplaceRefsAsync(string templateFilePath,
            FindReplaceNameList findReplaceNameList,
            FindReplaceTmplList findReplaceTmplList,
            string parentComponentName, bool convertMultipleChoice, bool createTextVar,
            bool readOnly, System.IntPtr windowHandle);

        void GotoParseLocation(ParserStackEntry parserStackEntry);
    }
}
