/*
 * Drives a new-template dialog by editing the template type, file name, title, description and
 * optional initial-content file held in the dialog's request context. Each value is checked by a
 * MvvmValidation rule that the constructor registers. Setters write into the context, run only the
 * changed property's rule and raise change notices. The validator's ResultChanged handler then
 * refreshes ValidationResult and the command states. OnDialogOpened resets the per-opening flags
 * and runs every rule when a file name is already present. CanProceed combines those flags with
 * the validator's result, and browsing for a file or editing properties goes through the open-file
 * request or the dialog service.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Triggers;
using MvvmValidation;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Controls;
using ValidationResult = System.Windows.Controls.ValidationResult;

namespace EvmeDex.Platform.Views.Developer
{
    public class NewTemplateBaseViewModel : DialogViewModelBase<NewTemplateRequestContext>
    {
        /// <summary>
        /// Shared by every instance; subclasses can return a different accessor through the virtual
        /// ResourceAccessor property, and all validation and filter messages are looked up through
        /// that property.
        /// </summary>
        private static ResourceAccessor _resourceAccessor = new ResourceAccessor("EvmeDex.Platform.Views.Developer", "NewTemplateViewResources");
        /// <summary>
        /// Maps each selectable template type to its display label. Only the Word template is
        /// listed, so the TemplateType setter rejects any other type unless a subclass overrides
        /// AllowedTemplateTypes.
        /// </summary>
        private static Dictionary<FileType, string> s_allowedFileTypes = new Dictionary<FileType, string>
        {
            { FileType.MSWordTemplateX, LocalResources.NewTemplateViewResources.WordTemplate }
        };
        /// <summary>
        /// Becomes true once the user types a title; until then every file name change overwrites
        /// the title with the file's base name. It is cleared each time the dialog opens.
        /// </summary>
        private bool _userProvidedTitle;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// These two flags record that a rule has run at least once, not that it passed. They keep
        /// OK and property editing disabled until a file name has actually been checked.
        /// </summary>
        private bool _isTemplateFileNameValidated;
        private bool _isTemplateTitleValidated;

        protected virtual ResourceAccessor ResourceAccessor
        {
            get { return _resourceAccessor; }
        }

        /// <summary>
        /// Rules are keyed by property expressions; each setter calls Validate with the same
        /// expression, so only that property's rule runs on an edit.
        /// </summary>
        public NewTemplateBaseViewModel(IDialogService dialogService)
        {
            this.BrowseExistingTemplateFilesCommand = new DelegateCommand(this.BrowseExistingTemplateFiles);
            this.EditTemplatePropertiesCommand = new DelegateCommand(this.EditTemplateProperties, this.CanEditTemplateProperties);
            this.OpenFileDialogRequest = new OpenFileDialogRequest();

            // Add validation rules
            this.Validator.AddRule(() => TemplateFilePath, this.ValidateTemplateFileName);
            this.Validator.AddRule(() => TemplateTitle, this.ValidateTemplateTitle);
            this.Validator.AddRule(() => ExistingFileName, this.ValidateExistingFileName);

            // If the validator detects a result change, fire a property changed on the ValidationResult.
            // The alternative is to poll against the "Validator.GetResult()" with every notify property changed and result would
            // be the same unless something changed. This is an optimization against polling.
            this.Validator.ResultChanged += (sender, e) =>
            {
                // ValidationResult is rebuilt from the validator on every read, so this notice is
                // what makes bindings fetch the new errors.
                this.RaisePropertyChanged("ValidationResult");
                this.RaiseCanExecuteChanged();
            };
            this._dialogService = dialogService;
        }

        #region Public Properties

        /// <summary>
        /// Has no value in this class; NewTemplateViewModel overrides it with its recent-workspace
        /// list.
        /// </summary>
        public virtual IEnumerable<string> RecentWorkspaces { get; }

        public virtual string WorkspaceFolder { get; set; }

        public ObservableCollection<string> CurrentDocuments { get; protected set; }

        public DelegateCommand PopulateCurrentDocumentsCommand { get; protected set; }

        public DelegateCommand OpenWorkspaceCommand { get; protected set; }

        public DelegateCommand ReloadWorkspaceListCommand { get; protected set; }

        public DelegateCommand BrowseExistingTemplateFilesCommand { get; private set; }

        public DelegateCommand EditTemplatePropertiesCommand { get; private set; }

        /// <summary>
        /// Raised by the browse methods, which read DialogResult and FileName from the request
        /// context right after Raise returns, so the handler is expected to complete the dialog
        /// before returning.
        /// </summary>
        public OpenFileDialogRequest OpenFileDialogRequest { get; private set; }

        private FileType _templateFileType = FileType.MSWordTemplateX;
        /// <summary>
        /// Changing the type rewrites the file name's extension and revalidates the name. A type
        /// missing from AllowedTemplateTypes throws ArgumentOutOfRangeException before anything is
        /// changed.
        /// </summary>
        public FileType TemplateType
        {
            get { return _templateFileType; }
            set
            {
                if (this._templateFileType != value)
                {
                    if (!this.AllowedTemplateTypes.ContainsKey(value))
                    {
                        throw new ArgumentOutOfRangeException();
                    }

                    if (!string.IsNullOrEmpty(this.Context.TemplateFileName))
                    {
                        // If the file path has an extension matching the current template type being changed from or to the new type, then we will try to make it match the chosen template type.
                        string extension = Path.GetExtension(this.Context.TemplateFileName);
                        // If the name ends in the old or the new type's extension, that extension
                        // is swapped; any other ending is kept and the new extension is appended.
                        // For example, "Letter" plus the old extension becomes "Letter" plus the
                        // new one, while "Letter.abc" becomes "Letter.abc" plus the new extension.
                        if (extension == Util.GetFileExt(this._templateFileType) || extension == Util.GetFileExt(value))
                        {
                            this.Context.TemplateFileName = Path.ChangeExtension(this.Context.TemplateFileName, Util.GetFileExt(value));
                        }
                        else
                        {
                            // custom extension - so add it
                            this.Context.TemplateFileName += Util.GetFileExt(value);
                        }
                    }

                    // Assigned only after the rename, because that step needs the old type's
                    // extension, and before validation, because the name rule compares against
                    // TemplateType and must see the new type.
                    this._templateFileType = value;
                    // The rewritten name is checked again, as the name setter does, so OK does not
                    // keep the result of the old name.
                    if (!string.IsNullOrEmpty(this.Context.TemplateFileName))
                    {
                        this.Validator.Validate(() => TemplateFilePath);
                    }
                    // Runs after the field changes, so the interview flags follow the new type.
                    UpdateTemplateProperties();
                    this.RaisePropertyChangedEvents();
                }
            }
        }

        public TemplateProperties Properties
        {
            // Null whenever there is no context, so the title and description properties fall back
            // to empty strings.
            get { return this.Context?.TemplateProperties; }
        }

        public virtual bool ShowWorkspaceSelector
        {
            get { return false; }
        }

        public virtual Dictionary<FileType, string> AllowedTemplateTypes
        {
            get { return s_allowedFileTypes; }
        }

        /// <summary>
        /// False here, so ValidateExistingFileName never reports errors unless a subclass returns
        /// true.
        /// </summary>
        public virtual bool CanHaveInitialContent
        {
            get { return false; }
        }

        public string TemplateFilePath
        {
            get { return this.Context != null ? this.Context.TemplateFileName : string.Empty; }
            set
            {
                // The comparison ignores case, so retyping the same name in a different case does
                // nothing.
                if (this.Context != null && !string.Equals(value, this.Context.TemplateFileName, StringComparison.OrdinalIgnoreCase))
                {
                    // The extension is added only when the context had no name yet, on the first
                    // entry; later edits keep exactly what the user typed. For example, "Report"
                    // becomes "Report" plus the template extension, while "Report.txt" is left
                    // unchanged because it already has an extension.
                    if (string.IsNullOrEmpty(this.Context.TemplateFileName))    // first time only
                    {
                        // Add the extension if needed
                        value = this.AddFileExtension(value);
                    }

                    this.Context.TemplateFileName = value;
                    // The properties title is tied to the template title if the user does not explicitly provide a template title beforehand.
                    if (!this._userProvidedTitle)
                    {
                        // The title follows the file name without its extension, so "Report" plus
                        // the extension gives the title "Report".
                        this.Properties.TemplateTitle = Path.GetFileNameWithoutExtension(value);
                        this.RaisePropertyChanged(nameof(TemplateTitle));
                    }
                    // Only the name rule runs here, not the title rule. This is harmless because
                    // CanProceed needs the title flag only after the user has typed a title.
                    this.Validator.Validate(() => TemplateFilePath);
                    this.RaisePropertyChanged(nameof(TemplateFilePath));
                }
            }
        }

        public string TemplateTitle
        {
            get { return this.Properties != null ? this.Properties.TemplateTitle : string.Empty; }
            set
            {
                if (this.Properties != null && !string.Equals(value, this.Properties.TemplateTitle, StringComparison.Ordinal))
                {
                    this.Properties.TemplateTitle = value;
                    // Once set, later file name changes no longer overwrite the title during this
                    // opening.
                    this._userProvidedTitle = true;
                    this.Validator.Validate(() => TemplateTitle);
                    this.RaisePropertyChanged(nameof(TemplateTitle));
                }
            }
        }

        public string TemplateDescription
        {
            get { return this.Properties != null ? this.Properties.TemplateDescription : string.Empty; }
            set
            {
                if (this.Properties != null && !string.Equals(value, this.Properties.TemplateDescription, StringComparison.Ordinal))
                {
                    this.Properties.TemplateDescription = value;
                    this.RaisePropertyChanged(nameof(TemplateDescription));
                }
            }
        }

        public bool UseExistingFile
        {
            get { return this.Context != null && !string.IsNullOrEmpty(this.Context.ExistingFileName); }
        }

        public string ExistingFileName
        {
            get { return this.Context != null ? this.Context.ExistingFileName : string.Empty; }
            set
            {
                if (this.Context != null && !string.Equals(value, this.Context.ExistingFileName, StringComparison.OrdinalIgnoreCase))
                {
                    this.Context.ExistingFileName = value;
                    // Keeps the context's UseExistingFile flag equal to whether a file name is
                    // present, so clearing the name also turns the option off.
                    if (string.IsNullOrEmpty(value))
                    {
                        this.Context.UseExistingFile = false;
                    }
                    else
                    {
                        this.Context.UseExistingFile = true;
                    }
                    this.Validator.Validate(() => ExistingFileName);
                    this.RaisePropertyChanged(nameof(ExistingFileName));
                    this.RaisePropertyChanged(nameof(UseExistingFile));
                }
            }
        }

        public ValidationResult ValidationResult
        {
            get
            {
                var result = this.Validator.GetResult();
                // Joins all rule errors, one per line; with no errors the result is valid with an
                // empty message.
                return new ValidationResult(result.IsValid, string.Join("\n", result.ErrorList.Select(err => err.ToString())));
            }
        }


        #endregion

        #region Validation

        private bool IsTemplateFileNameValidated
        {
            get { return this._isTemplateFileNameValidated; }
            set
            {
                // Raises can-execute only when the flag actually flips, so repeated validations do
                // not re-query the commands.
                if (this._isTemplateFileNameValidated != value)
                {
                    this._isTemplateFileNameValidated = value;
                    this.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The template filename should be non-empty, a valid path, pointing to a non-existing template.
        /// </summary>
        /// <returns>A RuleResult</returns>
        private RuleResult ValidateTemplateFileName()
        {
            // Checks run in order and only the first failure is reported. The character test uses
            // GetInvalidFileNameChars, which includes directory separators, so the name must be a
            // bare file name; it is joined to the workspace folder only for the length and
            // existence checks.
            RuleResult validationResult = new RuleResult();
            try
            {
                if (string.IsNullOrEmpty(this.TemplateFilePath))
                {
                    validationResult.AddError(this.ResourceAccessor.GetLocalizedString("Validation_FileName"));
                }
                else if (!string.IsNullOrEmpty(this.TemplateFilePath) && this.TemplateFilePath.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    validationResult.AddError(this.ResourceAccessor.GetLocalizedString("InvalidCharactersInFileName"));
                }
                else if (!string.Equals(Path.GetExtension(this.TemplateFilePath), Util.GetFileExt(this.TemplateType), StringComparison.OrdinalIgnoreCase))
                {
                    validationResult.AddError(this.ResourceAccessor.GetLocalizedString("Validation_MismatchedExtension"));
                }
                else if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(this.TemplateFilePath)))
                {
                    validationResult.AddError(this.ResourceAccessor.GetLocalizedString("Validation_EmptyFilename"));
                }
                else
                {
                    // With no context, the workspace folder passed here is null.
                    string fullTemplateFileName = Util.MakeFullPath(this.TemplateFilePath, this.Context?.WorkspaceFolderPath);
                    string errorMessage;
                    if (!AuthorWorkspaceUtilities.IsTemplateFilePathLengthValid(fullTemplateFileName, out errorMessage))
                    {
                        validationResult.AddError(errorMessage);
                    }
                    else if (new FileInfo(fullTemplateFileName).Exists)
                    {
                        validationResult.AddError(this.ResourceAccessor.GetLocalizedString("TemplateAlreadyExists"));
                    }
                }
            }
            catch (Exception ex)
            {
                validationResult.AddError(ex.Message);
            }
            // Set even when errors were added; CanProceed still requires the validator's result to
            // be valid.
            this.IsTemplateFileNameValidated = true;
            return validationResult;
        }

        private bool IsTemplateTitleValidated
        {
            get { return this._isTemplateTitleValidated; }
            set
            {
                if (this._isTemplateTitleValidated != value)
                {
                    this._isTemplateTitleValidated = value;
                    this.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Template title should be non-empty.
        /// </summary>
        /// <returns>A RuleResult</returns>
        private RuleResult ValidateTemplateTitle()
        {
            RuleResult validationResult = new RuleResult();
            try
            {
                if (string.IsNullOrEmpty(this.TemplateTitle))
                {
                    validationResult.AddError(this.ResourceAccessor.GetLocalizedString("Validation_Title"));
                }
            }
            catch (Exception ex)
            {
                validationResult.AddError(ex.Message);
            }
            // Set even when the title is empty; the empty case is caught by the validator result
            // in CanProceed.
            this.IsTemplateTitleValidated = true;
            return validationResult;
        }

        /// <summary>
        /// The existing file should exist and should not be a template.
        /// </summary>
        /// <returns>A RuleResult</returns>
        private RuleResult ValidateExistingFileName()
        {
            RuleResult validationResult = new RuleResult();
            try
            {
                // The rule is active only when the subclass allows initial content and a file has
                // been chosen; otherwise it always passes.
                if (this.CanHaveInitialContent && !string.IsNullOrEmpty(this.ExistingFileName))
                {
                    if (!new FileInfo(this.ExistingFileName).Exists)
                    {
                        validationResult.AddError(this.ResourceAccessor.GetLocalizedString("ExistingFileDoesNotExist"));
                    }
                    else if (File.Exists(this.ExistingFileName + Util.GetFileExt(FileType.ConfigFile))
                          || File.Exists(Path.ChangeExtension(this.ExistingFileName, Util.GetFileExt(FileType.ComponentFile))))
                    {
                        validationResult.AddError(this.ResourceAccessor.GetLocalizedString("ExisitngFileIsTemplate"));
                    }
                }
            }
            catch (Exception ex)
            {
                validationResult.AddError(ex.Message);
            }
            return validationResult;
        }

        #endregion Validation

        #region Common

        protected string TemplateExtension
        {
            get { return Util.GetFileExt(this.TemplateType); }
        }

        /// <summary>
        /// Builds an open-file filter of two label and pattern pairs, such as the Word documents
        /// label, "|*.docx|", the all-files label and "|*.*". For types other than Word the first
        /// label is empty.
        /// </summary>
        protected virtual string DocumentFileFilter
        {
            get
            {
                string documentType = string.Empty;

                // Currently, we only support docx (Word) initial contents
                if (TemplateType == FileType.MSWordTemplateX)
                {
                    documentType = this.ResourceAccessor.GetLocalizedString("WordDocuments");
                }

                return documentType +
                    "|*" + DefaultDocumentExt +
                    "|" + this.ResourceAccessor.GetLocalizedString("AllFiles") +
                    "|*.*";
            }
        }

        /// <summary>
        /// Types not listed fall back to the template's own extension.
        /// </summary>
        private string DefaultDocumentExt
        {
            get
            {
                switch (this.TemplateType)
                {
                    case FileType.MSWordTemplateX:
                        return ".docx";
                    case FileType.PlainTextTemplate:
                        return ".txt";
                    case FileType.AutomatorPdfTemplate:
                        return ".pdf";
                    default:
                        return this.TemplateExtension;
                }
            }
        }

        /// <summary>
        /// All dialog "Opened" is calling and open event is not. This just primes the right dialog setup.
        /// </summary>
        /// <param name="parameters">OptionsDialogOpenedParameters passed to the dialog when being opened.</param>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);

            // The fields are written directly instead of through the properties, so no can-execute
            // events fire here; RaisePropertyChangedEvents raises them next.
            this._userProvidedTitle = false;
            this._isTemplateFileNameValidated = false;
            this._isTemplateTitleValidated = false;

            this.RaisePropertyChangedEvents();
            this.UpdateTemplateProperties();

            // Every rule runs only when a file name is already set. Otherwise no rule has run, the
            // name flag stays false and OK stays disabled until the user enters a name.
            if (!string.IsNullOrEmpty(this.TemplateFilePath))
            {
                this.Validator.ValidateAll();
                this.OkCommand.RaiseCanExecuteChanged();
            }
        }

        protected override bool CanProceed()
        {
            // For example, if the user typed only a file name, the name flag is set and the title
            // flag is not needed because the title was derived; the validator's result must still
            // be valid.
            return this.IsTemplateFileNameValidated && (!this._userProvidedTitle || this.IsTemplateTitleValidated) && this.Validator.GetResult().IsValid;
        }

        private void UpdateTemplateProperties()
        {
            if (this.Properties != null)
            {
                // Plain text templates use interview computation without a default interview;
                // every other type is the reverse.
                this.Properties.GenerateDefaultInterview = this.TemplateType != FileType.PlainTextTemplate;
                this.Properties.UseInterviewComputation = this.TemplateType == FileType.PlainTextTemplate;
            }
        }

        protected virtual void RaisePropertyChangedEvents()
        {
            this.RaisePropertyChanged(nameof(Properties));
            this.RaisePropertyChanged(nameof(TemplateType));
            this.RaisePropertyChanged(nameof(TemplateTitle));
            this.RaisePropertyChanged(nameof(TemplateDescription));
            this.RaisePropertyChanged(nameof(CanHaveInitialContent));
            this.RaisePropertyChanged(nameof(ExistingFileName));
            this.RaisePropertyChanged(nameof(UseExistingFile));
            this.RaisePropertyChanged(nameof(TemplateFilePath));
            this.RaisePropertyChanged(nameof(ValidationResult));
            this.RaiseCanExecuteChanged();
        }

        private void RaiseCanExecuteChanged()
        {
            this.EditTemplatePropertiesCommand.RaiseCanExecuteChanged();
            this.OkCommand.RaiseCanExecuteChanged();
        }

        private void BrowseExistingTemplateFiles()
        {
            // The dialog starts in My Documents and allows a single existing file. The chosen name
            // goes through the ExistingFileName setter, so its rule and notices run.
            OpenFileDialogRequestContext context = new OpenFileDialogRequestContext(ResourceAccessor.GetLocalizedString("NewTemplateInitialContents"))
            {
                AddExtension = true,
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = this.DefaultDocumentExt,
                DereferenceLinks = true,
                Filter = this.DocumentFileFilter,
                FilterIndex = 0,
                InitialDirectory = HdDir.GetDirectory(EvmeDexDirectories.MyDocuments),
                ValidateNames = true,
                Multiselect = false,
                ShowReadOnly = true
            };

            this.OpenFileDialogRequest.Raise(context);

            if (context.DialogResult)
            {
                this.ExistingFileName = context.FileName;
            }
        }

        private bool CanEditTemplateProperties()
        {
            // Match up with ValidateTemplateFileName.
            return this.Context != null
                    && this._isTemplateFileNameValidated
                    && this.Properties != null
                    && this.Validator.GetResult().IsValid;
        }

        private void EditTemplateProperties()
        {
            // The properties dialog works on a deep copy, so cancelling leaves Properties
            // untouched. The copy is assigned back only when it was confirmed and marked modified.
            var request = new EditTemplatePropertiesRequestContext(Path.Combine(this.Context.WorkspaceFolderPath, this.TemplateFilePath), this.Properties.DeepCopy(), false, this.Context.ContentRepository, false);

            this._dialogService.ShowNotification("TemplatePropertiesView", request, r =>
            {
                if (request.Confirmed && request.TemplateProperties.IsModified)
                {
                    this.Properties.Assign(request.TemplateProperties);

                    this.RaisePropertyChanged(nameof(TemplateTitle));
                    this.RaisePropertyChanged(nameof(TemplateDescription));
                    this.RaisePropertyChanged(nameof(TemplateFilePath));
                }
            });
        }

        private string AddFileExtension(string value)
        {
            // Names with invalid characters are left alone so the name rule can report them
            // unchanged. Path.ChangeExtension on a name without an extension appends one, so
            // "Report" becomes "Report" plus the template extension.
            if (!string.IsNullOrEmpty(value) &&
                value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
                string.IsNullOrEmpty(Path.GetExtension(value)))
            {
                value = Path.ChangeExtension(value, EvmeDex.Platform.Utility.Util.GetFileExt(this.TemplateType));
            }

            return value;
        }

        #endregion Common
    }
}
