/*
 * Computes the tutorial folders once, at construction. The source folder is
 * Tutorials\CleanTemplates under the ProgramFiles directory reported by HdDir, and the documents
 * folder is "Tutorials Documents" inside it. Both properties stay settable afterwards, and the
 * workspace check is delegated to AuthorWorkspaceUtilities.
 */
using System.IO;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common.Interfaces;

namespace EvmeDex.Platform.Views.Common
{
    public class TutorialFolderLocator : ITutorialFolderLocator
    {
        public TutorialFolderLocator()
		{
			TutorialSourceFolder = GetSourceFolder();
			// Must follow the line above, since it builds on TutorialSourceFolder.
			TutorialDocumentSourceFolder = Path.Combine(TutorialSourceFolder, "Tutorials Documents");
		}

        private string GetSourceFolder()
        {
	        return Path.Combine(HdDir.GetDirectory(EvmeDexDirectories.ProgramFiles), "Tutorials", "CleanTemplates");
        }

        public bool IsTutorialWorkspaceFolder(string folderPath)
        {
            return AuthorWorkspaceUtilities.IsTutorialWorkspace(folderPath);
        }

		public string TutorialSourceFolder { get; set; }

		public string TutorialDocumentSourceFolder { get; set; }
	}
}
