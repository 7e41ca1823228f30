/*
 * Before a file opens, checks whether it is an existing Automator PDF template with a valid path;
 * if so, it checks the file out for edit and reports it as a template.
 */
using System.IO;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Automator
{
    internal class AutomatorHotFormsApp : HotFormsApp
    {
        public override void PreOpen(string filePath, out bool isTpl, out string warnMsg)
        {
            isTpl = false;
            warnMsg = string.Empty;
            // Other file types and missing files return with isTpl false and an empty warning.
            if (Util.GetFileType(filePath) != FileType.AutomatorPdfTemplate || !File.Exists(filePath))
                return;

            // An invalid path leaves isTpl false and keeps the warning this check returned.
            if (AuthorWorkspaceUtilities.IsTemplateFilePathValid(filePath, out warnMsg))
            {
                // Ensure current tpl is checked-out for edit.
                FormDocument.ContentRepository.CheckoutForEdit(filePath);

                isTpl = true;
                warnMsg = string.Empty;
            }
        }
    }
}
