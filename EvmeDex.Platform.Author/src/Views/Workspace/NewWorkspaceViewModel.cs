/*
 * Drives the new-workspace dialog, where the user types or browses to a parent folder and enters a
 * folder name. MvvmValidation rules check each field and then the combined path. Each setter
 * reruns its own field rule and then the whole-object rule. Validator result changes update
 * ErrorMessage, which in turn gates HasWorkspaceFolderPath. Source-control options are read from
 * and written straight to the request context. On OK, every rule is forced to run if any of them
 * has not run since opening. Only a valid form writes trimmed values back to the context and
 * closes.
 */
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Triggers;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Utility;
using MvvmValidation;
using Prism.Commands;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    public class NewWorkspaceViewModel : DialogViewModelBase<NewWorkspaceRequestContext>
    {
        /// <summary>
        /// The backing fields are loaded from the context on open without going through the
        /// setters, so no rule runs until the user edits a field or presses OK.
        /// </summary>
        private string _workspaceFolderLocation = null;
        private string _workspaceFolderName = null;
        private string _errorMessage = null;

        public NewWorkspaceViewModel() 
        {
            BrowseWorkspaceFolderLocationCommand = new DelegateCommand(BrowseWorkspaceFolderLocation);
            OpenFileDialogRequest = new OpenFileDialogRequest();

            // The two field rules are keyed by property so each setter can revalidate its own
            // field alone; the third rule is bound to the whole object and checks the combined
            // path.
            Validator.AddRule(() => WorkspaceFolderLocation, ValidateWorkspaceFolderLocation);
            Validator.AddRule(() => WorkspaceFolderName, ValidateWorkspaceFolderName);
            Validator.AddRule(this, ValidateWorkspaceFolderPath);

            // Every change in the validator's results recomputes ErrorMessage.
            Validator.ResultChanged += Validator_ResultChanged; 
        }

        public DelegateCommand BrowseWorkspaceFolderLocationCommand { get; private set; }
        public OpenFileDialogRequest OpenFileDialogRequest { get; private set; }

        public string WorkspaceFolderLocation
        {
            get
            {
                return _workspaceFolderLocation;
            }
            set
            {
                // The comparison ignores case, so changing only letter case, e.g. c:\docs to
                // C:\Docs, keeps the old value and raises no validation or notifications.
                if (!(value.Equals(_workspaceFolderLocation, StringComparison.OrdinalIgnoreCase)))
                {
                    _workspaceFolderLocation = value;
                    // The field rule runs before the object rule because the path rule reads this
                    // field's stored result and must see the updated outcome.
                    Validator.Validate(() => WorkspaceFolderLocation);
                    Validator.Validate(this);
                    // PropertyChanged notify
                    RaisePropertyChanged(nameof(WorkspaceFolderLocation));
                    RaisePropertyChanged(nameof(HasWorkspaceFolderPath));
                    RaisePropertyChanged(nameof(WorkspaceFolderPath));
                    // OK enablement comes from CanProceed, which reads the validator's overall
                    // result, so it is re-queried after every validated change.
                    OkCommand.RaiseCanExecuteChanged();
                }
            }
        }
        public string WorkspaceFolderName
        {
            get
            {
                return _workspaceFolderName;
            }
            set
            {
                // Same case-insensitive guard and validation order as WorkspaceFolderLocation: the
                // field rule runs first, then the combined-path rule.
                if (!(value.Equals(_workspaceFolderName, StringComparison.OrdinalIgnoreCase)))
                {
                    _workspaceFolderName = value;
                    Validator.Validate(() => WorkspaceFolderName);
                    Validator.Validate(this);
                    // PropertyChanged notify
                    RaisePropertyChanged(nameof(WorkspaceFolderName));
                    RaisePropertyChanged(nameof(HasWorkspaceFolderPath));
                    RaisePropertyChanged(nameof(WorkspaceFolderPath));
                    OkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool HasWorkspaceFolderPath
        {
            get
            {
                // This is true only when both parts are filled in and no validation error is
                // showing. ErrorMessage's setter re-raises it.
                return !string.IsNullOrWhiteSpace(WorkspaceFolderLocation) && !string.IsNullOrWhiteSpace(WorkspaceFolderName) && !HasErrorMessage;
            }
        }
        public string WorkspaceFolderPath
        {
            get
            {
                // Both parts are trimmed before joining, e.g. " C:\Work " and " Alpha" give
                // C:\Work\Alpha. The result is empty while either part is blank, whether or not
                // the parts are valid.
                if (string.IsNullOrWhiteSpace(WorkspaceFolderLocation) || string.IsNullOrWhiteSpace(WorkspaceFolderName))
                {
                    return string.Empty;
                }
                return Path.Combine(WorkspaceFolderLocation.Trim(), WorkspaceFolderName.Trim());
            }
        }

        public bool HasErrorMessage
        {
            get
            {
                // Both null and an empty string count as no error.
                return !string.IsNullOrEmpty(ErrorMessage);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            private set
            {
                if (value != _errorMessage)
                {
                    _errorMessage = value;
                    // PropertyChanged notify
                    RaisePropertyChanged(nameof(ErrorMessage));
                    RaisePropertyChanged(nameof(HasErrorMessage));
                    RaisePropertyChanged(nameof(HasWorkspaceFolderPath));
                }
            }
        }

        /// <summary>
        /// When a context exists, its AvailableSourceControls must be set, because Count is read
        /// from it directly.
        /// </summary>
        public bool CanAddToSourceControl => Context != null && Context.AvailableSourceControls.Count > 0;

        public ICollection<ISourceControlIdentity> AvailableSourceControls => Context?.AvailableSourceControls;

        public bool AddToSourceControl
        {
            get
            {
                return Context != null && Context.AddToSourceControl;
            }
            set
            {
                // Turning the option off clears the chosen source control. Turning it on
                // auto-selects the entry when exactly one is available, and otherwise leaves the
                // selection unchanged.
                if (Context != null && Context.AddToSourceControl != value)
                {
                    Context.AddToSourceControl = value;
                    if (!value)
                    {
                        SelectedSourceControl = null;
                    }
                    else if (AvailableSourceControls?.Count == 1)
                    {
                        SelectedSourceControl = AvailableSourceControls.First();
                    }
                    RaisePropertyChanged(nameof(AddToSourceControl));
                }
            }
        }

        public ISourceControlIdentity SelectedSourceControl
        {
            get
            {
                return Context?.SelectedSourceControl;
            }
            set
            {
                if ((Context != null) && Context.SelectedSourceControl != value)
                {
                    Context.SelectedSourceControl = value;
                    RaisePropertyChanged(nameof(SelectedSourceControl));
                }
            }
        }

        public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            // The backing fields are assigned directly rather than through the setters, so opening
            // the dialog runs no validation and shows no errors for prefilled values.
            _workspaceFolderLocation = Context.WorkspaceFolderLocation;
            _workspaceFolderName = Context.WorkspaceFolderName;
            RaisePropertyChanged(string.Empty); // Raise event for all in case backing fields changed by ViewModel back-end.
            OkCommand.RaiseCanExecuteChanged();
            // The flags are reset so Proceed treats every rule as not yet run for this opening.
            WorkspaceLocationValidated = false;
            WorkspaceNameValidated = false;
            WorkspaceFolderPathValidated = false;
        }

        protected override bool CanProceed()
        {
            // Reads the validator's current result without running any rules; this is why Proceed
            // forces ValidateAll when a rule has not run.
            return Validator.GetResult().IsValid;
        }

        protected override void Proceed()
        {
            // OkCommand can be clicked before form has been validated
            if (!(WorkspaceLocationValidated && WorkspaceNameValidated && WorkspaceFolderPathValidated))
            {
                // For example, if the user only typed a name, the location rule has never run, so
                // all rules are run here before the result is trusted.
                Validator.ValidateAll();
            }

            if (CanProceed())
            {
                // Trimmed values reach the context only on success, so a failed OK leaves the
                // context as it was.
                Context.WorkspaceFolderLocation = WorkspaceFolderLocation.Trim();
                Context.WorkspaceFolderName = WorkspaceFolderName.Trim();
                base.Proceed();
            }
            else
            {
                // After a failed attempt, OK enablement is re-queried so it reflects the
                // now-invalid result.
                OkCommand.RaiseCanExecuteChanged();
            }

        }

        /// <summary>
        /// Each flag is set by its own rule. The path flag is set only when the combined path was
        /// actually checked, which needs both fields to be valid.
        /// </summary>
        private bool WorkspaceLocationValidated { get; set; }
        private bool WorkspaceNameValidated { get; set; }
        private bool WorkspaceFolderPathValidated { get; set; }

        // Called when browse button clicked.
        private void BrowseWorkspaceFolderLocation()
        {
            // The folder dialog uses the same location check as its FolderValidator and starts at
            // the current location trimmed, or at null when there is no location.
            var request = new OpenFileDialogRequestContext(s_resourceAccessor.GetLocalizedString("BrowseWorkspaceFolder"))
            {
                IsFolderSelect = true,
                InitialDirectory = WorkspaceFolderLocation?.Trim(),
                FolderValidator = folderLocation => ValidateWorkspaceFolderLocation(folderLocation)
            };

            OpenFileDialogRequest.Raise(request);
            if (request.DialogResult)
            {
                // Assigning through the setter runs the same validation and notifications as
                // typing would.
                WorkspaceFolderLocation = request.FileName;
            }
        }


        private void Validator_ResultChanged(object sender, MvvmValidation.ValidationResultChangedEventArgs e)
        {
            // Only the first error in the list is shown; an empty string, not null, clears it.
            ErrorMessage = Validator.GetResult().IsValid ? string.Empty : Validator.GetResult().ErrorList[0].ErrorText;
        }

        private RuleResult ValidateWorkspaceFolderLocation()
        {
            // Adapts the string check to a RuleResult, where a null or empty message means valid;
            // the flag records that the rule has run.
            string validateWorkspaceFolderLocationResult = ValidateWorkspaceFolderLocation(WorkspaceFolderLocation);
            WorkspaceLocationValidated = true;
            return string.IsNullOrEmpty(validateWorkspaceFolderLocationResult) ? RuleResult.Valid() : RuleResult.Invalid(validateWorkspaceFolderLocationResult);
        }

        private string ValidateWorkspaceFolderLocation(string workspaceFolderLocation)
        {
            // A blank input is reported as missing before the workspace utility is asked to check
            // the folder.
            if (string.IsNullOrWhiteSpace(workspaceFolderLocation))
            {
                return s_resourceAccessor.GetLocalizedString("MissingWorkspaceLocationError");
            }

            string errorMessage;
            // Returns null on success, which callers treat as no error.
            return AuthorWorkspaceUtilities.ValidateWorkspaceFolder(workspaceFolderLocation, out errorMessage) ? null : errorMessage;
        }

        private RuleResult ValidateWorkspaceFolderName()
        {
            // The rule is marked as run before any check, so a failing name still counts as
            // validated for Proceed.
            WorkspaceNameValidated = true;

            if (string.IsNullOrWhiteSpace(WorkspaceFolderName))
            {
                return RuleResult.Invalid(s_resourceAccessor.GetLocalizedString("MissingWorkspaceNameError"));
            }

            var invalidCharacters = Util.GetInvalidCharactersInFileName(WorkspaceFolderName);
            
            if (invalidCharacters.Any())
            {
                // Every invalid character found is joined with commas and placed into the
                // localized message template.
                return RuleResult.Invalid(string.Format(s_resourceAccessor.GetLocalizedString("InvalidWorkspaceNameCharactersError"), string.Join<char>(",", invalidCharacters)));
            }
            return RuleResult.Valid();
        }

        private RuleResult ValidateWorkspaceFolderPath()
        {
            // The combined check runs only when both fields are filled in and their own rules
            // passed. Otherwise it returns valid, so only the field errors show and the path flag
            // stays unset.
            if (!string.IsNullOrWhiteSpace(WorkspaceFolderLocation)
                && Validator.GetResult(() => WorkspaceFolderLocation).IsValid
                && !(string.IsNullOrWhiteSpace(WorkspaceFolderName))
                && Validator.GetResult(() => WorkspaceFolderName).IsValid)
            {
                WorkspaceFolderPathValidated = true;
                return ValidateWorkspaceFolderPath(WorkspaceFolderLocation.Trim(), WorkspaceFolderName.Trim());
            }
            return RuleResult.Valid();
        }

        private RuleResult ValidateWorkspaceFolderPath(string workspaceLocation, string workspaceName)
        {
            string fullPath = Path.Combine(workspaceLocation, workspaceName);

            // Test path length
            RuleResult ruleResult = ValidateWorkspaceFolderPathLength(fullPath);
            
            // The workspace ancestor/descendant check runs only when the length passes, so a path
            // that is too long shows only the length error.
            if (ruleResult.IsValid)
            {
                // The path is rejected when the workspace utility reports it as an ancestor or a
                // descendant of a workspace.
                if (AuthorWorkspaceUtilities.IsAncestorOfWorkspace(fullPath) || AuthorWorkspaceUtilities.IsDescendantOfWorkspace(fullPath))
                {
                    ruleResult = RuleResult.Invalid(s_resourceAccessor.GetLocalizedString("WorkspaceLocation_AlreadyWorkspace"));
                }
            }

            return ruleResult;
        }

        private RuleResult ValidateWorkspaceFolderPathLength(string workspaceFolderPath)
        {
            // The limit applies to the joined, trimmed path. A path exactly at the maximum passes,
            // and one character more fails.
            if (workspaceFolderPath.Length > AuthorWorkspaceUtilities.MaxWorkspaceFolderPathLength)
            {
                return RuleResult.Invalid(string.Format(s_resourceAccessor.GetLocalizedString("WorkspaceFolderPathTooLongError"), AuthorWorkspaceUtilities.MaxWorkspaceFolderPathLength));
            }
            return RuleResult.Valid();
        }

        private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("NewWorkspaceViewResources");
    }
}
