/*
 * Runs a publish in two phases, packaging templates locally and then uploading the packages to the
 * chosen hub, and reports both phases in one progress log. Opening the dialog starts the run, and
 * StartPublishing chains packaging, an optional comment prompt for Advance hubs, and the upload.
 * Packaging progress comes in through model events, and upload progress comes in through the
 * IProgress Report method. A three-value state picks which single button (Cancel, Continue or
 * Close) is shown and enabled. PackagingInProgress and the upload token source are the shared
 * flags that cancellation flips.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EvmeDex.Platform.Author.Models;
using EvmeDex.Platform.Author.Triggers;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Triggers;
using EvmeDex.Platform.WorkspaceServices.Client;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using Prism.Commands;
using Prism.Services.Dialogs;
using static System.Environment;

namespace EvmeDex.Platform.Author.Views.Publishing
{
    /// <summary>
    /// Passes itself as the IProgress sink to the model's upload methods, so each upload report
    /// arrives in Report.
    /// </summary>
    public sealed class PublishTemplatesViewModel : DialogViewModelBase<PublishTemplatesRequestContext>, IProgress<UploadProgressReport>
    {
        private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("PublishTemplatesViewResources");

        /// <summary>
        /// Each value shows exactly one of the Cancel, Close or Continue buttons and enables only
        /// the matching command.
        /// </summary>
        private enum PublishState
        {
            CancelState,
            CloseState,
            ContinueState
        }

        /// <summary>
        /// Used only to show the comment prompt before an Advance upload.
        /// </summary>
        private readonly IDialogService _dialogService;

        public PublishTemplatesViewModel(IDialogService dialogService)
        {
            OpenInWindowsExplorerCommand = new DelegateCommand(OpenInWindowsExplorer, CanOpenInWindowsExplorer);
            // The async lambda runs as a fire-and-forget call, so any exception is caught and
            // logged here rather than escaping the command.
            CancelUploadCommand = new DelegateCommand(async () => { try { await CancelUploadAsync(); } catch (Exception ex) { Logging.Logger.Log.Exception(ex); } }, CanCancelUpload);
            ContinueToHubCommand = new DelegateCommand(ContinueToHub, CanContinueToHub);
            CloseCommand = new DelegateCommand(() => Proceed(), CanClose);
            UpdateTextRequest = new UpdateTextRequest();
            MessageBoxRequest = new MessageBoxRequest();
            // Starts in CancelState, so Cancel is the only action available while publishing
            // starts.
            _publishState = PublishState.CancelState;
            _dialogService = dialogService;
        }

        public DelegateCommand OpenInWindowsExplorerCommand { get; }
        public DelegateCommand CancelUploadCommand { get; }
        public DelegateCommand ContinueToHubCommand { get; }
        public DelegateCommand CloseCommand { get; }
        public UpdateTextRequest UpdateTextRequest { get; }
        public MessageBoxRequest MessageBoxRequest { get; }

        private bool _packagingInProgress;
        /// <summary>
        /// Also acts as the cancel flag for packaging: CancelUploadAsync clears it, and
        /// PackageTemplatesAsync checks it after the model returns. Changing it re-evaluates the
        /// explorer command, which stays disabled while packaging runs.
        /// </summary>
        public bool PackagingInProgress
        {
            get
            {
                return _packagingInProgress;
            }
            set
            {
                if (value != _packagingInProgress)
                {
                    _packagingInProgress = value;
                    RaisePropertyChanged(nameof(PackagingInProgress));
                    OpenInWindowsExplorerCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private int _publishProgressCount;
        /// <summary>
        /// Absolute progress bar value. It is reset to 0 at the start of packaging and again at the
        /// start of upload.
        /// </summary>
        public int PublishProgressCount
        {
            get
            {
                return _publishProgressCount;
            }
            set
            {
                if (_publishProgressCount != value)
                {
                    _publishProgressCount = value;
                    RaisePropertyChanged(nameof(PublishProgressCount));
                }
            }
        }

        private int _publishProgressTotal;
        /// <summary>
        /// Progress bar maximum. Packaging uses the template count, and uploads use the package
        /// count (plus one for Classic hubs).
        /// </summary>
        public int PublishProgressTotal
        {
            get
            {
                return _publishProgressTotal;
            }
            set
            {
                if (_publishProgressTotal != value)
                {
                    _publishProgressTotal = value;
                    RaisePropertyChanged(nameof(PublishProgressTotal));
                }
            }
        }

        private bool _hasPublishError;
        public bool HasPublishError
        {
            get
            {
                return _hasPublishError;
            }
            set
            {
                if (value != _hasPublishError)
                {
                    _hasPublishError = value;
                    RaisePropertyChanged(nameof(HasPublishError));
                }
            }
        }

        private string _progressHeaderText;
        public string ProgressHeaderText
        {
            get
            {
                return _progressHeaderText;
            }
            set
            {
                if (value != _progressHeaderText)
                {
                    _progressHeaderText = value;
                    RaisePropertyChanged(nameof(ProgressHeaderText));
                }
            }
        }

        private bool _showUploadDetails;
        /// <summary>
        /// Drives the window resize in the view. It also decides whether a cancel closes the dialog
        /// at once or leaves the log open.
        /// </summary>
        public bool ShowUploadDetails
        {
            get
            {
                return _showUploadDetails;
            }
            set
            {
                if (value != _showUploadDetails)
                {
                    _showUploadDetails = value;
                    RaisePropertyChanged(nameof(ShowUploadDetails));
                }
            }
        }

        /// <summary>
        /// These three derived flags have no backing field. The State setter raises change
        /// notifications for all of them.
        /// </summary>
        public bool ShowCancel => State == PublishState.CancelState;

        public bool ShowContinue => State == PublishState.ContinueState;

        public bool ShowClose => State == PublishState.CloseState;

        private PublishState _publishState;
        private string _jobId;
        /// <summary>
        /// Counts for the current packaging run only, reset before each run and incremented by the
        /// progress handler.
        /// </summary>
        private int _successfulPackageCount;
        private int _failedPackageCount;
        /// <summary>
        /// Hub URL returned by the upload, opened by ContinueToHub when it is not empty.
        /// </summary>
        private string _redirectUrl;
        /// <summary>
        /// Non-null only while an upload runs; CancelUploadAsync cancels it if set.
        /// </summary>
        private CancellationTokenSource _uploadCancellation;

        /// <summary>
        /// StartPublishing is async void, so the dialog finishes opening while publishing continues
        /// in the background.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            StartPublishing(Context.TemplateFilePaths, Context.PackageTemplatesModel);
        }

        private PublishState State
        {
            get
            {
                return _publishState;
            }

            // Commands and visibility flags all derive from State, so every change re-raises the
            // three Show properties and all three commands' CanExecute.
            set
            {
                if (_publishState != value)
                {
                    _publishState = value;
                    RaisePropertyChanged(nameof(ShowCancel));
                    RaisePropertyChanged(nameof(ShowContinue));
                    RaisePropertyChanged(nameof(ShowClose));
                    CancelUploadCommand.RaiseCanExecuteChanged();
                    ContinueToHubCommand.RaiseCanExecuteChanged();
                    CloseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private bool CanOpenInWindowsExplorer()
        {
            return PackagingInProgress == false;
        }

        /// <summary>
        /// The /root, switch makes Explorer open with the local packages folder of the workspace as
        /// its root.
        /// </summary>
        private void OpenInWindowsExplorer()
        {
            var arg = "/root," + AuthorWorkspaceUtilities.GetLocalTemplatePackagesPath(Context.PackageTemplatesModel.WorkspaceFolderPath);
            System.Diagnostics.Process.Start("explorer.exe", arg);
        }

        private bool CanCancelUpload()
        {
            return State == PublishState.CancelState;
        }

        /// <summary>
        /// Cancels whichever phase is active. During packaging, clearing the flag first makes the
        /// progress handler drop further events. It also makes PackageTemplatesAsync treat even a
        /// Completed result as cancelled. The remote job is cancelled only when a job id has
        /// already been reported. During upload, cancelling the token source is meant to end
        /// UploadPackagesAsync through OperationCanceledException.
        /// </summary>
        internal async Task CancelUploadAsync()
        {
            if (PackagingInProgress)
            {
                PackagingInProgress = false;
                if (string.IsNullOrEmpty(JobId) == false)
                {
                    try
                    {
                        await Context.PackageTemplatesModel.CancelTemplatePackagingAsync(JobId);
                    }
                    catch (Exception ex)
                    {
                        // A failed remote cancel is only logged, because the local flag is already
                        // cleared and the UI treats packaging as cancelled.
                        Logging.Logger.Log.Exception(ex);
                    }
                }
            }
            else
            {
                _uploadCancellation?.Cancel();
            }

            // With the details hidden, nothing worth reading is in the log, so the dialog closes
            // at once. Otherwise it stays open, and the cancelled branches switch to CloseState.
            if (ShowUploadDetails == false)
            {
                Cancel();
            }
        }

        /// <summary>
        /// Holds the packaging job id from InProgress status updates. It is cleared at the start
        /// and end of packaging, and an empty value means no remote job can be cancelled yet.
        /// </summary>
        private string JobId
        {
            get
            {
                return _jobId;
            }

            set
            {
                if (value != _jobId)
                {
                    _jobId = value;
                    CancelUploadCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Each of the three CanX methods enables its command in exactly one state.
        /// </summary>
        private bool CanContinueToHub()
        {
            return State == PublishState.ContinueState;
        }

        /// <summary>
        /// Closes the dialog first, then hands the hub URL from the upload to the shell so it opens
        /// in the default handler. An empty URL just closes the dialog.
        /// </summary>
        private void ContinueToHub()
        {
            Proceed();
            if (string.IsNullOrEmpty(_redirectUrl) == false)
            {
                var uri = new Uri(_redirectUrl);
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
            }
        }

        private bool CanClose()
        {
            return State == PublishState.CloseState;
        }

        /// <summary>
        /// Top-level driver, declared async void. Its catch handles packaging and comment-prompt
        /// errors, including the exception thrown for an unexpected packaging state. Those errors
        /// get a modal message, an error flag and CloseState.
        /// </summary>
        private async void StartPublishing(IEnumerable<string> templateFileNames, IPackageTemplatesModel packageTemplatesModel)
        {
            try
            {
                // Resets everything for a fresh run, so a reopened dialog starts from CancelState
                // with hidden details and no previous URL or token source.
                SetCancelState();
                HasPublishError = false;
                ShowUploadDetails = false;
                _redirectUrl = string.Empty;
                _uploadCancellation = null;

                if (await PackageTemplatesAsync(templateFileNames, packageTemplatesModel))
                {
                    string comment = string.Empty;
                    // Only Advance hubs get the comment prompt; Classic uploads always pass an
                    // empty comment.
                    if (Context.PublishDestination.HubProductType == TemplateHubType.EvmeDexAdvance)
                    {
                        var commentRequest = new PublishCommentRequestContext(s_resourceAccessor.GetLocalizedString("Publishing_CommentDialogTitle"));
                        _dialogService.ShowNotification("PublishCommentView", commentRequest, r =>
                        {
                            if (!commentRequest.Confirmed)
                            {
                                Cancel();
                            }
                        });

                        // The declined prompt has closed the publish dialog, so nothing is uploaded.
                        if (!commentRequest.Confirmed)
                        {
                            return;
                        }

                        // A blank entry leaves the comment as string.Empty.
                        if (!string.IsNullOrEmpty(commentRequest.Comment))
                        {
                            comment = commentRequest.Comment;
                        }
                    }

                    // Not awaited. UploadPackagesAsync catches its own errors, so upload failures
                    // never reach the catch below.
                    UploadPackagesAsync(templateFileNames, packageTemplatesModel, comment);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Log.Exception(ex);
                DisplayModalErrorMessage(s_resourceAccessor.GetLocalizedString("Publishing_Error"), ex);
                HasPublishError = true;
                SetCloseState();
            }
        }

        /// <summary>
        /// Returns true only when the model reports Completed, the user has not cancelled, and no
        /// template failed. For example, 5 templates with 4 successes and 1 failure still complete,
        /// but the failure count of 1 sets the failed header and CloseState and returns false.
        /// </summary>
        private async Task<bool> PackageTemplatesAsync(IEnumerable<string> templateFileNames, IPackageTemplatesModel packageTemplatesModel)
        {
            Logger.Log.BeginTemplatePackaging(packageTemplatesModel.WorkspaceFolderPath);
            bool uploadPackages = false;
            try
            {
                PackagingInProgress = true;
                JobId = null;

                PublishProgressCount = 0;
                PublishProgressTotal = templateFileNames.Count();
                _successfulPackageCount = 0;
                _failedPackageCount = 0;

                ProgressHeaderText = s_resourceAccessor.GetLocalizedString("Publishing_PreparingTemplatesForUpload");
                // Setting empty text clears the log left by any earlier run before new lines are
                // appended.
                SetProgressText(string.Empty);
                AppendToProgressText(s_resourceAccessor.GetLocalizedString("Publishing_PreparingTemplatesForUpload"));

                // Handlers are attached only for this call and removed in finally, so a repeated
                // run does not count events twice.
                packageTemplatesModel.PackageCreationStatusUpdate += PackageTemplatesModel_PackageCreationStatusUpdate;
                packageTemplatesModel.PackageCreationProgressUpdate += PackageTemplatesModel_PackageCreationProgressUpdate;

                PackageCreationStatus packageCreationStatus = await packageTemplatesModel.PackageTemplatesAsync(templateFileNames);
                // The flag check catches a cancel made while the await was pending. If the flag
                // was cleared, a Completed result falls through to the cancelled branch.
                if (packageCreationStatus.CurrentState == PackageCreationState.Completed && PackagingInProgress == true)
                {
                    Logger.Log.PackagingSucceeded(packageTemplatesModel.WorkspaceFolderPath, _successfulPackageCount, PublishProgressTotal);
                    AppendToProgressText(new string('=', 35));
                    AppendToProgressText(string.Format(s_resourceAccessor.GetLocalizedString("Publishing_PackagingSucceeded"),
                        _successfulPackageCount, PublishProgressTotal));

                    if (_failedPackageCount == 0)
                    {
                        uploadPackages = true;
                    }
                    else
                    {
                        ProgressHeaderText = s_resourceAccessor.GetLocalizedString("Publishing_PackagingFailed");
                        AppendToProgressText(" ");
                        AppendToProgressText(s_resourceAccessor.GetLocalizedString("Publishing_PackagingFailed"));

                        SetCloseState();
                    }
                }
                else if (packageCreationStatus.CurrentState == PackageCreationState.Cancelled || PackagingInProgress == false)
                {
                    Logger.Log.PackagingCancelled(packageTemplatesModel.WorkspaceFolderPath);
                    // With details hidden, CancelUploadAsync has already closed the dialog, so no
                    // cancellation text is written.
                    if (ShowUploadDetails == true)
                    {
                        ProgressHeaderText = s_resourceAccessor.GetLocalizedString("Publishing_PackagingCancelled");
                        AppendToProgressText(" ");
                        AppendToProgressText(s_resourceAccessor.GetLocalizedString("Publishing_PackagingCancelled"));

                        SetCloseState();
                    }
                }
                else
                {
                    Logger.Log.PackagingFailed(packageTemplatesModel.WorkspaceFolderPath);
                    // Any other final state is treated as failure and thrown with the model's
                    // message, for StartPublishing to report.
                    throw new Exception(packageCreationStatus.CurrentMessage);
                }
            }
            finally
            {
                // Runs on every path, including the throw. Clearing the flag re-enables the
                // explorer command.
                Logger.Log.EndTemplatePackaging(packageTemplatesModel.WorkspaceFolderPath);
                packageTemplatesModel.PackageCreationStatusUpdate -= PackageTemplatesModel_PackageCreationStatusUpdate;
                packageTemplatesModel.PackageCreationProgressUpdate -= PackageTemplatesModel_PackageCreationProgressUpdate;
                PackagingInProgress = false;
                JobId = null;
            }

            return uploadPackages;
        }

        /// <summary>
        /// Only InProgress updates matter here: they supply the job id that cancellation needs, and
        /// they keep the Cancel button active.
        /// </summary>
        private void PackageTemplatesModel_PackageCreationStatusUpdate(object sender, PackageCreationStatus e)
        {
            if (e.CurrentState == PackageCreationState.InProgress)
            {
                JobId = e.JobId;
                SetCancelState();
            }
        }

        /// <summary>
        /// Ignores events once packaging is cancelled or finished. Successes and failures advance
        /// the counter, but warnings do not. A failure or warning expands the details so the window
        /// grows and shows the log. Each event's message is logged, and any details follow,
        /// indented three spaces.
        /// </summary>
        private void PackageTemplatesModel_PackageCreationProgressUpdate(object sender, PackageCreationProgress e)
        {
            if (PackagingInProgress)
            {
                if (e.ProgressType == PackageCreationProgressType.PackageCreationSuccessful
                    || e.ProgressType == PackageCreationProgressType.PackageCreationFailed
                    || e.ProgressType == PackageCreationProgressType.PackageCreationWarning)
                {
                    if (e.ProgressType == PackageCreationProgressType.PackageCreationSuccessful)
                    {
                        PublishProgressCount++;
                        _successfulPackageCount++;
                        Logger.Log.PackageCreationSuccessful(e.TemplateFileName);
                    }
                    else if (e.ProgressType == PackageCreationProgressType.PackageCreationFailed)
                    {
                        PublishProgressCount++;
                        _failedPackageCount++;
                        ShowUploadDetails = true;
                        HasPublishError = true;
                        Logger.Log.PackageCreationFailed(e.TemplateFileName);
                    }
                    else if (e.ProgressType == PackageCreationProgressType.PackageCreationWarning)
                    {
                        ShowUploadDetails = true;
                    }

                    AppendToProgressText(e.Message);
                    if (e.MessageDetails != null)
                    {
                        e.MessageDetails.ForEach(md => AppendToProgressText("   " + md));
                    }
                }
            }
        }

        /// <summary>
        /// Declared async void and catches everything itself. Success ends in ContinueState, while
        /// cancellation and errors end in CloseState. Package paths are built from template names,
        /// so "Invoice" becomes Invoice.hdpkg in the local packages folder.
        /// </summary>
        private async void UploadPackagesAsync(IEnumerable<string> templateFileNames, IPackageTemplatesModel packageTemplatesModel, string comment)
        {
            try
            {
                SetCancelState();
                _uploadCancellation = new CancellationTokenSource();

                AppendToProgressText(" ");
                AppendToProgressText(string.Format(s_resourceAccessor.GetLocalizedString("ProgressText_InitiatingUploadDestination"), Context.PublishDestination.Name));

                ProgressHeaderText = s_resourceAccessor.GetLocalizedString("Publishing_UploadingPackages");
                PublishProgressCount = 0;

                string localTemplatePackagesPath = AuthorWorkspaceUtilities.GetLocalTemplatePackagesPath(packageTemplatesModel.WorkspaceFolderPath);
                var packageFilePaths = templateFileNames.Select(t => Path.Combine(localTemplatePackagesPath, t + ".hdpkg")).ToArray();

                if (Context.PublishDestination.HubProductType == TemplateHubType.EvmeDexClassic)
                {
                    // For Classic hubs the total is one more than the package count, so 3 packages
                    // give a progress total of 4.
                    PublishProgressTotal = packageFilePaths.Count() + 1;
                    _redirectUrl = await packageTemplatesModel.UploadPackagesAsync(packageFilePaths, Context.PublishDestination, this, _uploadCancellation.Token);
                }
                else // Advance type
                {
                    PublishProgressTotal = packageFilePaths.Count();
                    _redirectUrl = await packageTemplatesModel.UploadPackagesToAdvanceAsync(packageFilePaths, Context.PublishDestination, this, Context.AdvanceAuthorization, comment, _uploadCancellation.Token);
                }

                AppendToProgressText(new string('=', 35));
                // Both format arguments are the package count.
                AppendToProgressText(string.Format(s_resourceAccessor.GetLocalizedString("Publishing_PackagesUploaded"), packageFilePaths.Count(), packageFilePaths.Count()));
                ProgressHeaderText = s_resourceAccessor.GetLocalizedString("Publishing_UploadComplete");
                AppendToProgressText(" ");
                AppendToProgressText(s_resourceAccessor.GetLocalizedString("Publishing_UploadComplete"));
                SetContinueState();
            }
            catch (OperationCanceledException)
            {
                AppendToProgressText(s_resourceAccessor.GetLocalizedString("Publishing_UploadCancelled"));
                AppendToProgressText(" ");
                ProgressHeaderText = s_resourceAccessor.GetLocalizedString("Publishing_UploadCancelled");
                SetCloseState();
            }
            catch (Exception ex)
            {
                AppendToProgressText(new string('=', 35));
                AppendToProgressText(s_resourceAccessor.GetLocalizedString("Publishing_UploadPackagesFailed"));
                ProgressHeaderText = s_resourceAccessor.GetLocalizedString("Publishing_UploadFailed");
                Logger.Log.Exception(ex);
                SetCloseState();
                HasPublishError = true;
            }
            finally
            {
                // Disposed and cleared after every outcome, so a later cancel finds null and does
                // nothing.
                if (_uploadCancellation != null)
                {
                    _uploadCancellation.Dispose();
                    _uploadCancellation = null;
                }
            }
        }

        /// <summary>
        /// Each report overwrites the error flag and sets the counter to an absolute value. A later
        /// report with HasError false therefore clears the flag. A null Header keeps the current
        /// header, and an empty Message adds no line.
        /// </summary>
        public void Report(UploadProgressReport value)
        {
            HasPublishError = value.HasError;
            PublishProgressCount = value.Count;

            if (value.Header != null)
            {
                ProgressHeaderText = value.Header;
            }

            AppendToProgressText(value.Message);
        }

        private void SetProgressText(string text)
        {
            UpdateTextRequest.Raise(new UpdateTextRequestContext(UpdateOperation.Set, text));
        }

        /// <summary>
        /// Null or empty text is skipped, and every appended text gets a newline. That is why " "
        /// is used to produce a blank separator line.
        /// </summary>
        private void AppendToProgressText(string text)
        {
            if (string.IsNullOrEmpty(text) == false)
            {
                UpdateTextRequest.Raise(new UpdateTextRequestContext(UpdateOperation.Append, text + NewLine));
            }
        }

        /// <summary>
        /// errorMessageFormat must contain a {0} placeholder for the message. Service faults
        /// carrying ExceptionDetail contribute their detail type and message, while other
        /// exceptions contribute their Message. The box title comes from the workspace resources'
        /// ApplicationName.
        /// </summary>
        private void DisplayModalErrorMessage(string errorMessageFormat, Exception ex)
        {
            var resourceAccessor = new ResourceAccessor("WorkspaceViewResources");
            string errorMessage;

            if (ex is FaultException<ExceptionDetail> faultException)
            {
                Logger.Log.FaultException(faultException.Detail.Type, faultException.Detail.Message, faultException.Detail.StackTrace);
                errorMessage = $"Exception type: {faultException.Detail.Type.ToString()}\nError message: {faultException.Detail.Message}";
            }
            else
            {
                Logger.Log.Exception(ex);
                errorMessage = ex.Message;
            }

            var messageBoxEventArgs = new MessageBoxRequestContext(string.Format(errorMessageFormat, errorMessage), resourceAccessor.GetLocalizedString("ApplicationName"))
            {
                Button = MessageBoxButton.OK,
                Image = MessageBoxImage.Error
            };

            MessageBoxRequest.Raise(messageBoxEventArgs);
        }

        internal void SetCancelState()
        {
            State = PublishState.CancelState;
        }

        internal void SetContinueState()
        {
            State = PublishState.ContinueState;
        }

        /// <summary>
        /// Expands the details first so the log is visible when Close is the only action left.
        /// </summary>
        internal void SetCloseState()
        {
            ShowUploadDetails = true;
            State = PublishState.CloseState;
        }
    }
}
