/*
 * Copies tutorial files from a source folder into a destination workspace folder. Before copying
 * it runs three checks in order: the destination is a workspace, every source file exists, and the
 * user agrees to overwrite any destination files already there. A failed check reports through
 * TutorialUser and stops the install without copying. An exception is reported through
 * TutorialUser.NotifyOfException. InstallTutorial copies a tutorial's three related files and, on
 * success, publishes an event with the destination path. InstallDocument runs the same checks for
 * one document copied into a fixed subfolder of the destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Utility;
using Prism.Events;

namespace EvmeDex.Platform.Views
{
	/// <summary>
	/// TutorialUser and TutorialDestinationFolder must be set before InstallTutorial or
	/// InstallDocument is called.
	/// </summary>
	public class TutorialCopier : Common.Interfaces.ITutorialCopier
	{
		private IEventAggregator _eventAggregator;

		/// <summary>
		/// Default instance; the setter lets another implementation be supplied.
		/// </summary>
		public IFileManager FileManager { get; set; } = new FileManager();

		/// <summary>
		/// Supplies the source folders and decides whether a destination counts as a workspace.
		/// </summary>
		public Common.Interfaces.ITutorialFolderLocator TutorialFolderLocator { get; set; } = new Common.TutorialFolderLocator();

		/// <summary>
		/// Only the event aggregator is required; the header flag is just stored and exposed to the
		/// view model.
		/// </summary>
		public TutorialCopier(IEventAggregator eventAggregator, bool showTutorialPaneHeader = true)
		{
			if (eventAggregator == null) throw new ArgumentNullException(nameof(eventAggregator));

			_eventAggregator = eventAggregator;
			ShowTutorialPaneHeader = showTutorialPaneHeader;
		}

		public bool ShowTutorialPaneHeader { get; }

		public void CloseTutorialPane()
		{
			// Only publishes the event; closing the pane is left to its subscribers.
			_eventAggregator.GetEvent<CloseTutorialPaneEvent>().Publish();
		}

		public Common.Interfaces.ITutorialUser TutorialUser { get; set; }

		public string TutorialDestinationFolder { get; set; }

		public void InstallTutorial(string tutorialFileName)
		{
			// Thrown outside the try block, so it reaches the caller instead of being reported
			// through the user, which is null here.
			if (TutorialUser == null) throw new MissingUserException();

			try
			{
				//filenames:
				string luiFileName = System.IO.Path.ChangeExtension(tutorialFileName, ".cmp");
				string configFileName = tutorialFileName + ".config";

				var tutorialFiles = new List<string> { luiFileName, tutorialFileName, configFileName };

				// Each check notifies the user itself before returning false, except the overwrite
				// check when the user answers No, which stops silently.
				if (!CheckForTutorialWorkspace(tutorialFiles)) { return; }
				if (!CheckForMissingSourceFiles(GetTemplateSourcePaths(tutorialFiles))) { return; }
				if (!CheckForExistingFiles(GetTemplateDestPaths(tutorialFiles))) { return; }

				// If copying fails partway, files already copied stay in the destination and the
				// exception is reported below.
				CopyTutorialFiles(tutorialFiles);

			}
			catch (Exception ex)
			{
				TutorialUser.NotifyOfException(ex);
				return;
			}

			TutorialUser.NotifyInstallationSucceeded(tutorialFileName);
			// The published path is for the main tutorial file, not for the .cmp or .config file.
			_eventAggregator.GetEvent<CleanTemplateInstalledEvent>().Publish(GetDestPath(tutorialFileName));
		}

		private IEnumerable<string> GetTemplateSourcePaths(IEnumerable<string> documentFileNames)
		{
			// Deferred Select; the paths are built when the check enumerates them.
			return documentFileNames.Select(f => GetSourcePath(f));
		}

		private IEnumerable<string> GetTemplateDestPaths(IEnumerable<string> documentFileNames)
		{
			return documentFileNames.Select(f => GetDestPath(f));
		}

		private bool CheckForTutorialWorkspace(IEnumerable<string> tutorialFiles)
		{
			// A null folder fails here before it can reach the locator or Path.Combine.
			if (TutorialDestinationFolder == null || !TutorialFolderLocator.IsTutorialWorkspaceFolder(TutorialDestinationFolder))
			{
				TutorialUser.NotifyOfNonWorkspaceTarget();
				return false;
			}
			return true;
		}

		private bool CheckForMissingSourceFiles(IEnumerable<string> tutorialFilePaths)
		{
			var missingFiles = GetMissingSourceFiles(tutorialFilePaths);
			if (missingFiles.Count > 0)
			{
				TutorialUser.NotifySourceFilesMissing(missingFiles);
				return false;
			}
			return true;
		}

		private bool CheckForExistingFiles(IEnumerable<string> tutorialFilePaths)
		{
			var existingFiles = GetExistingDestFiles(tutorialFilePaths);
			if (existingFiles.Count > 0 && !TutorialUser.AskPermissionToOverwrite(existingFiles))
			{
				return false;
			}
			return true;
		}

		private IList<string> GetMissingSourceFiles(IEnumerable<string> filePaths)
		{
			var missingFiles = new List<string>();
			foreach (string filePath in filePaths)
			{
				if (!FileManager.FileExists(filePath))
				{
					// Only the bare file name is reported, not the full path.
					missingFiles.Add(System.IO.Path.GetFileName(filePath));
				}
			}
			return missingFiles;
		}

		private string GetSourcePath(string fileName)
		{
			return System.IO.Path.Combine(TutorialFolderLocator.TutorialSourceFolder, fileName);
		}

		private IList<string> GetExistingDestFiles(IEnumerable<string> filePaths)
		{
			var existingFiles = new List<string>();
			foreach (var filePath in filePaths)
			{
				if (FileManager.FileExists(filePath))
				{
					existingFiles.Add(System.IO.Path.GetFileName(filePath));
				}
			}
			return existingFiles;
		}

		private string GetDestPath(string fileName)
		{
			return System.IO.Path.Combine(TutorialDestinationFolder, fileName);
		}

		private void CopyTutorialFiles(IEnumerable<string> tutorialFiles)
		{
			foreach (string file in tutorialFiles)
			{
				// Overwrite is passed as true because permission was already granted in
				// CheckForExistingFiles.
				FileManager.Copy(GetSourcePath(file), GetDestPath(file), true);
			}
		}

		public void InstallDocument(string tutorialFileName, bool suppressNotification = false)
		{
			if (TutorialUser == null) throw new MissingUserException();

			try
			{
				var documentFiles = new List<string> { tutorialFileName };

				if (!CheckForTutorialWorkspace(documentFiles)) { return; }
				if (!CheckForMissingSourceFiles(GetDocumentSourcePaths(documentFiles))) { return; }
				if (!CheckForExistingFiles(GetDocumentDestinationPaths(documentFiles))) { return; }

				// The subfolder is created only after the checks, so the overwrite check looks for
				// files in it before it is created.
				CreateTutorialDocumentDirectory();
				CopyTutorialDocuments(documentFiles);
			}
			catch (Exception ex)
			{
				TutorialUser.NotifyOfException(ex);
				return;
			}

			// Only the success message is suppressed; failures are still reported.
			if (!suppressNotification)
				TutorialUser.NotifyDocumentInstallationSucceeded(tutorialFileName);
		}

		/// <summary>
		/// Subfolder name under TutorialDestinationFolder; both the destination paths and the
		/// created directory read this field.
		/// </summary>
		public static string TUTORIAL_DOCUMENT_SUB_DIR = "Tutorials Documents";

		private void CopyTutorialDocuments(IEnumerable<string> documentFileNames)
		{
			foreach (string file in documentFileNames)
			{
				FileManager.Copy(GetDocumentSourcePath(file), GetDocumentDestPath(file), true);
			}
		}

		private string GetDocumentSourcePath(string fileName)
		{
			return System.IO.Path.Combine(TutorialFolderLocator.TutorialDocumentSourceFolder, fileName);
		}

		private string GetDocumentDestPath(string fileName)
		{
			return System.IO.Path.Combine(TutorialDestinationFolder, TUTORIAL_DOCUMENT_SUB_DIR, fileName);
		}

		private void CreateTutorialDocumentDirectory()
		{
			FileManager.CreateDirectory(System.IO.Path.Combine(TutorialDestinationFolder, TUTORIAL_DOCUMENT_SUB_DIR));
		}

		private IEnumerable<string> GetDocumentSourcePaths(IEnumerable<string> documentFileNames)
		{
			return documentFileNames.Select(f => GetDocumentSourcePath(f));
		}

		private IEnumerable<string> GetDocumentDestinationPaths(IEnumerable<string> documentFileNames)
		{
			return documentFileNames.Select(f => GetDocumentDestPath(f));
		}
	}
}
