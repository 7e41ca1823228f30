/*
 * Connects the tutorial view to an ITutorialCopier. Its commands forward install and close
 * requests to the copier. It also implements ITutorialUser, so the copier calls back into it, and
 * each callback raises a MessageBoxRequest for the view to display. AskPermissionToOverwrite is
 * the only callback that returns an answer. It reads the result from the request context right
 * after raising it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Common.LocalResources;
using EvmeDex.Platform.Views.Triggers;
using Prism.Commands;

namespace EvmeDex.Platform.Views
{
	/// <summary>
	/// Passes itself to no one; whoever builds it must also assign it as the copier's TutorialUser
	/// for the callbacks to reach it.
	/// </summary>
	public class TutorialViewModel : ITutorialViewModel, ITutorialUser
	{
		private ITutorialCopier _model;

		public MessageBoxRequest NotifyInstallationSucceededInteractionRequest { get; } = new MessageBoxRequest();

		public MessageBoxRequest NotifyDocumentInstallationSucceededInteractionRequest { get; } = new MessageBoxRequest();

		public MessageBoxRequest NotifySourceFilesMissingInteractionRequest { get; } = new MessageBoxRequest();

		public MessageBoxRequest AskPermissionToOverwriteInteractionRequest { get; } = new MessageBoxRequest();

		public MessageBoxRequest NotifyOfExceptionInteractionRequest { get; } = new MessageBoxRequest();

		public MessageBoxRequest NotifyOfNonWorkspaceTargetInteractionRequest { get; } = new MessageBoxRequest();

		public TutorialViewModel(ITutorialCopier model, Uri baseWebServiceUrl)
		{
			if (model == null) throw new ArgumentNullException(nameof(model));
			if (baseWebServiceUrl == null) throw new ArgumentNullException(nameof(baseWebServiceUrl));

			// Relative resolution against the base: a base path ending in a slash keeps its last
			// segment, while one without a trailing slash drops it.
			TutorialStartUri = new Uri(baseWebServiceUrl, "hd/Tutorials/Tutorials_Table_of_Contents.htm").ToString();

			InstallTutorialTemplateCommand = new DelegateCommand<TutorialInstallationRequestEventArgs>(InstallTutorial);
			InstallTutorialDocumentCommand = new DelegateCommand<TutorialInstallationRequestEventArgs>(InstallDocument);
			CloseTutorialPaneCommand = new DelegateCommand(CloseTutorialPane);

			_model = model;
		}

		public string TutorialStartUri { get; }

		/// <summary>
		/// Read from the model on each access.
		/// </summary>
		public bool ShowTutorialPaneHeader => _model.ShowTutorialPaneHeader;

		public DelegateCommand<TutorialInstallationRequestEventArgs> InstallTutorialTemplateCommand { get; }

		public DelegateCommand<TutorialInstallationRequestEventArgs> InstallTutorialDocumentCommand { get; }

		public DelegateCommand CloseTutorialPaneCommand { get; }

		private void InstallTutorial(TutorialInstallationRequestEventArgs args)
		{
			_model.InstallTutorial(args.TutorialFileName);
		}

		private void InstallDocument(TutorialInstallationRequestEventArgs args)
		{
			// Uses the copier's default, so a success notice is shown for documents.
			_model.InstallDocument(args.TutorialFileName);
		}

		private void CloseTutorialPane()
		{
			_model.CloseTutorialPane();
		}

		public void NotifyInstallationSucceeded(string fileName)
		{
			string message = String.Format(ViewsResources.Tutorial_SuccessNotice, fileName);
			NotifyInstallationSucceededInteractionRequest.Raise(new MessageBoxRequestContext(message) { Image = MessageBoxImage.Asterisk });
		}

		public void NotifyDocumentInstallationSucceeded(string fileName)
		{
			string message = String.Format(ViewsResources.Tutorial_Document_SuccessNotice, fileName);
			NotifyDocumentInstallationSucceededInteractionRequest.Raise(new MessageBoxRequestContext(message) { Image = MessageBoxImage.Asterisk });
		}

		public bool AskPermissionToOverwrite(IList<string> fileNames)
		{
			// The message is the question text followed by one formatted list line for each
			// existing file.
			string message = ViewsResources.Tutorial_OverwriteQuestion;
			foreach (string file in fileNames)
			{
				message += String.Format(ViewsResources.Tutorial_FileListItem, file);
			}

			var context = new MessageBoxRequestContext(message) { Image = MessageBoxImage.Exclamation, Button = MessageBoxButton.YesNo };
			// The handler must set Result on the context before Raise returns, because it is read
			// immediately afterwards.
			AskPermissionToOverwriteInteractionRequest.Raise(context);

			if (context.Result == MessageBoxResult.Yes) { return true; }
			else if (context.Result == MessageBoxResult.No) { return false; }

			// Any result other than Yes or No, including an unset one, ends up here.
			throw new Exception("The result for the DisplayMessageBox event must be Yes or No.");
		}

		public void NotifySourceFilesMissing(IList<string> fileNames)
		{
			// Each missing file name is appended as one formatted list line.
			string message = "The following files for the clean tutorial template are missing:\n";
			foreach (string file in fileNames)
			{
				message += String.Format(ViewsResources.Tutorial_FileListItem, file);
			}
			NotifySourceFilesMissingInteractionRequest.Raise(new MessageBoxRequestContext(message) { Image = MessageBoxImage.Hand });
		}

		public void NotifyOfException(Exception ex)
		{
			// Only the exception's Message is shown; its type and stack trace are dropped.
			string message = String.Format(ViewsResources.Tutorial_GeneralExceptionNotice, ex.Message);
			NotifyOfExceptionInteractionRequest.Raise(new MessageBoxRequestContext(message) { Image = MessageBoxImage.Hand });
		}

		public void NotifyOfNonWorkspaceTarget()
		{
			string message = ViewsResources.Tutorial_CopyToNonWorkspaceError;
			NotifyOfNonWorkspaceTargetInteractionRequest.Raise(new MessageBoxRequestContext(message) { Image = MessageBoxImage.Hand });
		}
	}
}
