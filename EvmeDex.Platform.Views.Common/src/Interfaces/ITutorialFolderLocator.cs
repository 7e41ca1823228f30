namespace EvmeDex.Platform.Views.Common.Interfaces
{
    /// <summary>
    /// Provides details about the tutorial folder locations.
    /// </summary>
    public interface ITutorialFolderLocator
    {
        /// <summary>
        /// The folder containing templates used for tutorials.
        /// </summary>
        string TutorialSourceFolder { get; }

        /// <summary>
        /// The folder containing the documents used in templates for tutorials.
        /// </summary>
        string TutorialDocumentSourceFolder { get; }

        /// <summary>
        /// Indicates whether given folder path is the tutorial workspace folder.
        /// </summary>
        /// <param name="folderPath">A path to a potential tutorial folder.</param>
        /// <returns>True, if the given folder is currently the tutorial folder; otherwise false.</returns>
        bool IsTutorialWorkspaceFolder(string folderPath);
    }
}
