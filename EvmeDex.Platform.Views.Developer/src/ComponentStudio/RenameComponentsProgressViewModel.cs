/*
 * Drives a modal progress dialog for renaming components from reports raised by the context's
 * reporter. OnDialogOpened subscribes to the reporter's ProgressChanged event, and OnDialogClosed
 * removes that subscription. A report flagged StartNewRename resets counters, error flag and text
 * and enters the begin state, which disables closing. Later reports add to the counts and
 * accumulate header and message text, and a Completed report returns to the close state so the
 * close command is enabled again. Closing stores the show-details choice, which the next rename
 * start reads back.
 */
using System;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Triggers;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public sealed class RenameComponentsProgressViewModel : DialogViewModelBase<RenameComponentsProgressRequestContext>
    {
        private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");

        /// <summary>
        /// BeginState blocks closing while a rename runs; CloseState allows it.
        /// </summary>
        enum RenameState
        {
            BeginState,
            CloseState
        }

        private RenameState _renameState;
        private bool _hasRenameError;
        private int _renameProgressCount;
        private int _renameProgressTotal;

        private string _progressHeaderText;
        private string _progressMessageText;
        private bool _showRenameDetails;

        public RenameComponentsProgressViewModel()
        {
            CloseCommand = new DelegateCommand(CloseCmd, CanClose);
            // Starting in CloseState lets the dialog be closed before any report arrives.
            _renameState = RenameComponentsProgressViewModel.RenameState.CloseState;
            UpdateFocusRequest = new UpdateFocusRequest();
        }

        public DelegateCommand CloseCommand { get; }

        public UpdateFocusRequest UpdateFocusRequest { get; }

        public int RenameProgressCount
        {
            get
            {
                return _renameProgressCount;
            }
            set
            {
                if (_renameProgressCount != value)
                {
                    _renameProgressCount = value;
                    RaisePropertyChanged(nameof(RenameProgressCount));
                }
            }
        }

        public int RenameProgressTotal
        {
            get
            {
                return _renameProgressTotal;
            }
            set
            {
                if (_renameProgressTotal != value)
                {
                    _renameProgressTotal = value;
                    RaisePropertyChanged(nameof(RenameProgressTotal));
                }
            }
        }

        public bool HasRenameError
        {
            get
            {
                return _hasRenameError;
            }
            set
            {
                if (value != _hasRenameError)
                {
                    _hasRenameError = value;
                    RaisePropertyChanged(nameof(HasRenameError));
                }
            }
        }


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

        public string ProgressMessageText
        {
            get
            {
                return _progressMessageText;
            }
            set
            {
                if (value != _progressMessageText)
                {
                    _progressMessageText = value;
                    RaisePropertyChanged(nameof(ProgressMessageText));
                }
            }
        }

        public bool ShowRenameDetails
        {
            get
            {
                return _showRenameDetails;
            }
            set
            {
                if (value != _showRenameDetails)
                {
                    _showRenameDetails = value;
                    RaisePropertyChanged(nameof(ShowRenameDetails));
                }
            }
        }

        public bool EnableClose => State == RenameState.CloseState;

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            // A missing context or reporter leaves the dialog without progress updates.
            if (Context != null && Context.Reporter != null)
            {
                Context.Reporter.ProgressChanged += Reporter_ProgressChanged;
            }
        }

        private void Reporter_ProgressChanged(object sender, RenameComponentsProgressReport e)
        {
            Report(e);
        }

        /// <summary>
        /// Unsubscribes from the reporter; like the subscription, this skips a missing Context or
        /// Reporter.
        /// </summary>
        public override void OnDialogClosed()
        {
            if (Context != null && Context.Reporter != null)
            {
                Context.Reporter.ProgressChanged -= Reporter_ProgressChanged;
            }
        }

        private RenameComponentsProgressViewModel.RenameState State
        {
            get
            {
                return _renameState;
            }
            // EnableClose and CloseCommand's availability both derive from the state, so each
            // change re-announces them.
            set
            {
                if (_renameState != value)
                {
                    _renameState = value;
                    RaisePropertyChanged(nameof(EnableClose));
                    CloseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private void CloseCmd()
        {
            // Persists the show-details choice so StartRenaming can restore it for the next
            // rename.
            Util.WriteHDRegBool("Internal", "Rename Show Details", _showRenameDetails);
            Proceed();
        }

        private bool CanClose()
        {
            return State == RenameState.CloseState;
        }

        /// <summary>
        /// Resets the dialog for a new rename: begin state, error cleared, details choice read
        /// back, total seeded from Context.TotalCount (0 without a context), count and texts
        /// emptied. An exception is logged and not rethrown, so any resets after the failing step
        /// are skipped.
        /// </summary>
        void StartRenaming()
        {
            try
            {
                SetBeginState();

                HasRenameError = false;

                ShowRenameDetails = Util.GetHDRegBool("Internal", "Rename Show Details", false);
                RenameProgressTotal = Context == null ? 0 : Context.TotalCount;

                RenameProgressCount = 0;

                ProgressHeaderText = string.Empty;
                ProgressMessageText = string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        public void Report(RenameComponentsProgressReport value)
        {
            // The reset runs before the counts are added, so a starting report keeps its own Total
            // and Count; e.g. TotalCount 10 and a starting report with Total 2 and Count 1 give 12
            // and 1.
            if (value.StartNewRename)
            {
                StartRenaming();
            }
            // Zero or negative values are ignored, so the counts only grow within a rename.
            if (value.Total > 0)
            {
                RenameProgressTotal += value.Total;
            }
            if (value.Count > 0)
            {
                RenameProgressCount += value.Count;
            }

            ProgressHeaderText = value.Header;

            // The error flag is only ever set here, never cleared, so one failing report keeps it
            // true until the next rename starts.
            if (value.HasError)
            {
                HasRenameError = value.HasError;
            }


            // Append to, so that we can show all errors in one place.
            AppendToProgressText(value.Header);
            AppendToProgressText(value.Message);

            // Closing stays disabled until a Completed report arrives.
            if (value.Completed)
            {
                SetCloseState();
            }


            // Raised once per report, after all properties above are updated.
            UpdateFocusRequest.Raise();
        }

        void SetProgressText(string text)
        {
            ProgressMessageText = text;
        }

        /// <summary>
        /// Null or empty text is skipped. Otherwise the text is joined with a newline, unless the
        /// existing text already ends with two newlines; e.g. "Renamed A" then "Renamed B" gives
        /// "Renamed A", a newline, then "Renamed B".
        /// </summary>
        void AppendToProgressText(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                ProgressMessageText =
                    string.IsNullOrEmpty(ProgressMessageText) ?
                    text :

                    //If the current text ends with 2 New lines dont append.
                    ProgressMessageText.EndsWith(Environment.NewLine + Environment.NewLine) ?
                    ProgressMessageText + text :

                    // ..otherwise append by declaring a new line.
                    ProgressMessageText + Environment.NewLine + text;
            }
        }

        internal void SetCloseState()
        {
            State = RenameComponentsProgressViewModel.RenameState.CloseState;
        }

        internal void SetBeginState()
        {
            State = RenameComponentsProgressViewModel.RenameState.BeginState;
        }
    }
}
