namespace EvmeDex.Platform.Views.Common.Interfaces
{
    /// <summary>
    /// Provides services to the tutorial installation host.
    /// </summary>
    public interface ITutorialCopier
    {
        /// <summary>
        /// Indicates whether the tutorial pane header should be shown while tutorial
        /// documents are presented.
        /// </summary>
        bool ShowTutorialPaneHeader { get; }

        /// <summary>
        /// Causes the tutorial pane to be closed.
        /// </summary>
        void CloseTutorialPane();

        /// <summary>
        /// Installs a tutorial script (template file) into the specified target folder.
        /// Any identically-named tutorial file that already exists at the target will
        /// be replaced if the user grants permission.
        /// </summary>
        /// <param name="tutorialFileName">The filename of the tutorial script (template file) to install.</param>
        void InstallTutorial(string tutorialFileName);

        /// <summary>
        /// Installs a document file into the specified target folder. A subfolder of the
        /// specified target is created with the base name of the filename argument, which
        /// is not required to be the full path of the document file. Any identically named
        /// document file that already existing in the subfolder will be replaced if the
        /// user grants permission.
        /// </summary>
        /// <param name="tutorialFileName">The filename of the document file to install.</param>
        /// <param name="suppressNotification">Indicates whether a notification should be shown of success or failure.</param>
        void InstallDocument(string tutorialFileName, bool suppressNotification = false);

        /// <summary>
        /// Specifies the tutorial workspace destination.
        /// </summary>
        string TutorialDestinationFolder { set; }
    }
}
