namespace EvmeDex.Platform.Views.Common.Interfaces
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides tutorial installation services for the tutorial installation host.
    /// </summary>
    public interface ITutorialUser
    {
        /// <summary>
        /// Notifies the user that the specified tutorial file was installed successfully.
        /// </summary>
        /// <param name="fileName">Path to file that may have been installed.</param>
        void NotifyInstallationSucceeded(string fileName);

        /// <summary>
        /// Notifies the user that the specified document AND its resources folder were installed
        /// successfully.
        /// </summary>
        /// <param name="fileName">Path to document file that was installed..</param>
        void NotifyDocumentInstallationSucceeded(string fileName);

        /// <summary>
        /// Asks for permission to overwrite one or more files that already exist at the tutorial copy target.
        /// </summary>
        /// <param name="fileNames">A list of filenames that already exist at the target.</param>
        /// <returns>True to overwrite those files; otherwise False.</returns>
        bool AskPermissionToOverwrite(IList<string> fileNames);

        /// <summary>
        /// Notifies the user that one or more tutorial files were not found.
        /// </summary>
        /// <param name="fileNames">A list of filenames of tutorial files that were not found.</param>
        void NotifySourceFilesMissing(IList<string> fileNames);

        /// <summary>
        /// Notifies the user of an exception thrown by an underlying operation.
        /// </summary>
        /// <param name="ex">The exception.</param>
        void NotifyOfException(Exception ex);

        /// <summary>
        /// Notifies the user that the selected folder is not a tutorial workspace folder yet.
        /// </summary>
        void NotifyOfNonWorkspaceTarget();
    }
}
