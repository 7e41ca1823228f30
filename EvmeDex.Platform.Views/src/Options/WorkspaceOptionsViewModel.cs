/*
 * Backs the Workspace options page, which edits one setting, the default workspace folder. The
 * constructor loads it from IOptionsModel and falls back to
 * AuthorWorkspaceUtilities.GetDefaultWorkspaceFolder when nothing is stored, then registers a
 * validation rule. The setter validates on each change, and the browse command opens a folder
 * dialog with the same validator. SaveChanges writes the folder back only when HasErrors is false.
 */
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Triggers;
using MvvmValidation;
using Prism.Commands;
using System;

namespace EvmeDex.Platform.Views.Options
{
    public class WorkspaceOptionsViewModel : OptionsPageViewModelBase
    {
        public WorkspaceOptionsViewModel(IOptionsModel optionsModel)
        {
            _optionsModel = optionsModel ?? throw new ArgumentNullException(nameof(optionsModel));

            BrowseDefaultWorkspaceLocationCommand = new DelegateCommand(BrowseDefaultWorkspaceLocation);

            // Assigned to the field, not the property, so no validation or notice runs during
            // construction; an empty stored string is treated like a missing one.
            _defaultWorkspaceLocation = _optionsModel.GetRegString("Locations", "Workspace Files", null);
            if (string.IsNullOrEmpty(_defaultWorkspaceLocation))
            {
                _defaultWorkspaceLocation = AuthorWorkspaceUtilities.GetDefaultWorkspaceFolder();
            }

            // Set validation rules
            Validator.AddRule(nameof(DefaultWorkspaceLocation), () => DoDefaultWorkspaceLocationValidation());
        }

        public override OptionsPage Type
        {
            get { return OptionsPage.Workspace; }
        }

        /// <summary>
        /// The loaded folder is never validated during construction, so the first save check runs
        /// the rule once to make HasErrors reflect it.
        /// </summary>
        public override bool CanSaveChanges()
        {
            if (!this._hasDefaultWorkspaceLocationBeenValidated)
                Validator.Validate(nameof(DefaultWorkspaceLocation));

            return !this.HasErrors;
        }

        public override void SaveChanges()
        {
            if (!this.HasErrors)
            {
                // Written under the same section and name the constructor reads.
                _optionsModel.WriteRegString("Locations", "Workspace Files", DefaultWorkspaceLocation);
            }
        }

        private string _defaultWorkspaceLocation;
        public string DefaultWorkspaceLocation
        {
            get { return _defaultWorkspaceLocation; }
            set
            {
                if (_defaultWorkspaceLocation != value)
                {
                    _defaultWorkspaceLocation = value;
                    // Validating before the notice keeps the error text in step with the new value
                    // when bindings refresh.
                    Validator.Validate(nameof(DefaultWorkspaceLocation));
                    this.RaisePropertyChanged(nameof(DefaultWorkspaceLocation));
                }
            }
        }


        public DelegateCommand BrowseDefaultWorkspaceLocationCommand { get; }
        /// <summary>
        /// Opens the dialog at the current folder with the folder validator attached. Only a
        /// confirmed choice is applied through SetStringPropertyValue, which reaches the setter and
        /// validates again.
        /// </summary>
        private void BrowseDefaultWorkspaceLocation()
        {
            OpenFileDialogRequestContext context = new OpenFileDialogRequestContext(s_resourceAccessor.GetLocalizedString("BrowseDefaultWorkspaceLocationTitle"))
            {
                IsFolderSelect = true,
                InitialDirectory = GetStringPropertyValue(nameof(DefaultWorkspaceLocation)),
                FolderValidator = GetFolderValidator(nameof(DefaultWorkspaceLocation))
            };
            OpenFolderDialogRequest.Raise(context, null);

            if (context.DialogResult)
                SetStringPropertyValue(nameof(DefaultWorkspaceLocation), context.FileName);
        }

        public string DefaultWorkspaceLocationError
        {
            get => _defaultWorkspaceLocationError;
            private set
            {
                if (_defaultWorkspaceLocationError != value)
                {
                    _defaultWorkspaceLocationError = value;
                    RaisePropertyChanged(nameof(DefaultWorkspaceLocationError));
                }
            }
        }

        /// <summary>
        /// Only DefaultWorkspaceLocation has a validator; any other name gets null.
        /// </summary>
        protected override Func<string, string> GetFolderValidator(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(DefaultWorkspaceLocation):
                    return DoFolderValidation;
                default:
                    return null;
            }
        }

        protected override string GetStringPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(DefaultWorkspaceLocation):
                    return DefaultWorkspaceLocation;
                default:
                    return base.GetStringPropertyValue(propertyName);
            }
        }

        protected override void SetStringPropertyValue(string propertyName, string value)
        {
            switch (propertyName)
            {
                case nameof(DefaultWorkspaceLocation):
                    DefaultWorkspaceLocation = value;
                    break;
                default:
                    base.SetStringPropertyValue(propertyName, value);
                    break;
            }
        }

        /// <summary>
        /// A null or empty folder passes; otherwise AuthorWorkspaceUtilities decides, and its out
        /// message is returned when it rejects the folder.
        /// </summary>
        private string DoFolderValidation(string selectedFolder)
        {
            if (string.IsNullOrEmpty(selectedFolder) || AuthorWorkspaceUtilities.ValidateWorkspaceFolder(selectedFolder, out string errorMessage))
            {
                return null;
            }
            else
            {
                return errorMessage;
            }
        }

        /// <summary>
        /// Rule body: sets the validated flag and copies the outcome into
        /// DefaultWorkspaceLocationError, an empty string when valid.
        /// </summary>
        private RuleResult DoDefaultWorkspaceLocationValidation()
        {
            string errorMessage = DoFolderValidation(DefaultWorkspaceLocation);
            _hasDefaultWorkspaceLocationBeenValidated = true;
            if (string.IsNullOrEmpty(errorMessage))
            {
                DefaultWorkspaceLocationError = string.Empty;
                return RuleResult.Valid();
            }
            else
            {
                DefaultWorkspaceLocationError = errorMessage;
                return RuleResult.Invalid(errorMessage);
            }
        }

        private IOptionsModel _optionsModel;
        private bool _hasDefaultWorkspaceLocationBeenValidated;
        private string _defaultWorkspaceLocationError;
    }
}
