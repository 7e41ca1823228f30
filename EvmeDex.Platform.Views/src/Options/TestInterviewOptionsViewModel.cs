/*
 * Backs the Interview options page. ReadOptions loads the interview and answer-summary settings
 * through IOptionsModel. The properties hold edits and clamp two of them, and WriteOptions stores
 * them under the same names when SaveChanges runs without errors. The answer file folder is the
 * one validated setting: its rule runs whenever the folder changes and records its message in
 * AnswerFileFolderError. The browse command raises an OpenFolderDialogRequest whose context
 * carries the current folder and the same string validator, and a confirmed choice goes back
 * through SetStringPropertyValue so the rule runs again.
 */
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Triggers;
using MvvmValidation;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvmeDex.Platform.Views.Options
{
    public class TestInterviewOptionsViewModel : OptionsPageViewModelBase
    {
        public TestInterviewOptionsViewModel(IOptionsModel optionsModel)
        {
            // Throws on a null model before ReadOptions uses it.
            _iOptionsModel = optionsModel ?? throw new ArgumentNullException(nameof(optionsModel));

            // Runs before the rule below is added, so setting AnswerFileFolder here cannot invoke
            // DoAnswerFileFolderValidation. _hasAnswerFileFolderBeenValidated stays false until a
            // later edit or CanSaveChanges runs the rule.
            ReadOptions();

            BrowseAnswerFileFolderCommand = new DelegateCommand(BrowseAnswerFileFolder);

            //Set validation rules
            Validator.AddRule(nameof(AnswerFileFolder), () => DoAnswerFileFolderValidation());
        }

        /// <summary>
        /// Lower bound applied by the PromptPercent setter.
        /// </summary>
        public static uint MinimumPromptPercent { get; } = 10;

        public static uint MaximumPromptPercent { get; } = 90;
        /// <summary>
        /// Used by ReadOptions when no Prompt Percent value is stored; it lies inside the 10 to 90
        /// range.
        /// </summary>
        private const uint DefaultPromptPercent = 30;

        #region Properties

        public bool HasRequiredAsterisks
        {
            get
            {
                return _hasRequiredAsterisks;
            }
            set
            {
                if (_hasRequiredAsterisks != value)
                {
                    _hasRequiredAsterisks = value;
                    this.RaisePropertyChanged(nameof(HasRequiredAsterisks));
                }
            }
        }
        private bool _hasRequiredAsterisks;

        public bool HasUnansweredWarning
        {
            get
            {
                return _hasUnansweredWarning;
            }
            set
            {
                if (_hasUnansweredWarning != value)
                {
                    _hasUnansweredWarning = value;
                    this.RaisePropertyChanged(nameof(HasUnansweredWarning));
                }
            }
        }
        private bool _hasUnansweredWarning;

        public bool HasAnswerSummary
        {
            get
            {
                return _hasAnswerSummary;
            }
            set
            {
                if (_hasAnswerSummary != value)
                {
                    _hasAnswerSummary = value;
                    this.RaisePropertyChanged(nameof(HasAnswerSummary));
                }
            }
        }
        private bool _hasAnswerSummary;

        public uint PromptPercent
        {
            get
            {
                return _promptPercent;
            }
            set
            {
                // Clamps into the 10 to 90 range before comparing, so input that clamps to the
                // current value raises no notice. For example, with 90 held, setting 150 gives 90
                // and nothing changes.
                uint newValue = Math.Min(Math.Max(value, TestInterviewOptionsViewModel.MinimumPromptPercent), TestInterviewOptionsViewModel.MaximumPromptPercent);
                if (_promptPercent != newValue)
                {
                    _promptPercent = newValue;
                    this.RaisePropertyChanged(nameof(PromptPercent));
                }
            }
        }
        private uint _promptPercent;

        public int Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                // Clamps to 1 or 2: 0 or a negative number becomes 1, and 3 or more becomes 2.
                int newValue = Math.Min(Math.Max(value, 1), 2);
                if (_columns != newValue)
                {
                    _columns = newValue;
                    this.RaisePropertyChanged(nameof(Columns));
                }
            }
        }
        private int _columns;

        public bool HasIndentedPrompts
        {
            get
            {
                return _hasIndentedPrompts;
            }
            set
            {
                if (_hasIndentedPrompts != value)
                {
                    _hasIndentedPrompts = value;
                    this.RaisePropertyChanged(nameof(HasIndentedPrompts));
                }
            }
        }
        private bool _hasIndentedPrompts;

        public bool HasBorders
        {
            get
            {
                return _hasBorders;
            }
            set
            {
                if (_hasBorders != value)
                {
                    _hasBorders = value;
                    this.RaisePropertyChanged(nameof(HasBorders));
                }
            }
        }
        private bool _hasBorders;

        public bool HasBulletedPrompts
        {
            get
            {
                return _hasBulletedPrompts;
            }
            set
            {
                if (_hasBulletedPrompts != value)
                {
                    _hasBulletedPrompts = value;
                    this.RaisePropertyChanged(nameof(HasBulletedPrompts));
                }
            }
        }
        private bool _hasBulletedPrompts;

        public bool HasIndentedAnswers
        {
            get
            {
                return _hasIndentedAnswers;
            }
            set
            {
                if (_hasIndentedAnswers != value)
                {
                    _hasIndentedAnswers = value;
                    this.RaisePropertyChanged(nameof(HasIndentedAnswers));
                }
            }
        }
        private bool _hasIndentedAnswers;

        public bool HasBulletedAnswers
        {
            get
            {
                return _hasBulletedAnswers;
            }
            set
            {
                if (_hasBulletedAnswers != value)
                {
                    _hasBulletedAnswers = value;
                    this.RaisePropertyChanged(nameof(HasBulletedAnswers));
                }
            }
        }
        private bool _hasBulletedAnswers;
        #endregion

        #region Answer File Folder
        /// <summary>
        /// Validation runs before the change notice, so AnswerFileFolderError and HasErrors are
        /// already current when bindings react to the new path.
        /// </summary>
        public string AnswerFileFolder
        {
            get => _answerFileFolder;
            set
            {
                if (_answerFileFolder != value)
                {
                    _answerFileFolder = value;
                    Validator.Validate(nameof(AnswerFileFolder));
                    RaisePropertyChanged(nameof(AnswerFileFolder));
                }
            }
        }
        private string _answerFileFolder;

        public DelegateCommand BrowseAnswerFileFolderCommand { get; }
        #endregion

        // UI Event Handlers -----------------------------------------------------
        #region Answer File Folder
        private void BrowseAnswerFileFolder()
        {
            // The dialog starts at the current folder and is given the same string validator the
            // validation rule uses.
            OpenFileDialogRequestContext context = new OpenFileDialogRequestContext(s_resourceAccessor.GetLocalizedString("BrowseAnswerFileFolder_Caption"))
            {
                IsFolderSelect = true,
                InitialDirectory = GetStringPropertyValue(nameof(AnswerFileFolder)),
                FolderValidator = GetFolderValidator(nameof(AnswerFileFolder))
            };
            // DialogResult and FileName are read from this same context object once Raise returns.
            OpenFolderDialogRequest.Raise(context, null);

            // Only a confirmed choice is applied; SetStringPropertyValue reaches the
            // AnswerFileFolder setter, which validates again.
            if (context.DialogResult)
                SetStringPropertyValue(nameof(AnswerFileFolder), context.FileName);
        }

        /// <summary>
        /// Maps a property name to its value for the browse logic; names this page does not own go
        /// to the base class.
        /// </summary>
        protected override string GetStringPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(AnswerFileFolder):
                    return this.AnswerFileFolder;
                default:
                    return base.GetStringPropertyValue(propertyName);
            }
        }

        protected override void SetStringPropertyValue(string propertyName, string value)
        {
            switch (propertyName)
            {
                case nameof(AnswerFileFolder):
                    this.AnswerFileFolder = value;
                    break;
                default:
                    base.SetStringPropertyValue(propertyName, value);
                    break;
            }
        }

        /// <summary>
        /// Any other name gets null, meaning there is no folder validator for it.
        /// </summary>
        protected override Func<string, string> GetFolderValidator(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(AnswerFileFolder):
                    return DoAnswerFileFolderValidation;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Returns null when the folder is acceptable, and also when it is null or empty; otherwise
        /// it returns a message. Characters in the whole path are checked first, and only a clean
        /// path has its last segment checked against file-name rules. After that the path must be
        /// rooted, so "Answers" fails with FolderPathIncomplete while "C:\Answers" passes. Any
        /// exception from these checks is returned as its message instead of being thrown.
        /// </summary>
        private string DoAnswerFileFolderValidation(string selectedFolder)
        {
            if (!string.IsNullOrEmpty(selectedFolder))
            {
                try
                {
                    // Check for invalid characters
                    IEnumerable<char> invalidChars = selectedFolder.GetInvalidCharactersInPath();
                    if (!invalidChars.Any())
                    {
                        string folderName = Path.GetFileName(selectedFolder);
                        invalidChars = folderName.GetInvalidCharactersInFileName();
                    }
                    if (invalidChars.Any())
                        return string.Format(s_resourceAccessor.GetLocalizedString("FolderContainsInvalidChars"), string.Join(",", invalidChars));

                    // Check that it's a complete path
                    if (!Path.IsPathRooted(selectedFolder))
                        return s_resourceAccessor.GetLocalizedString("FolderPathIncomplete");
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
            return null;
        }

        public string AnswerFileFolderError
        {
            get => this._answerFileFolderError;
            private set
            {
                if (this._answerFileFolderError != value)
                {
                    this._answerFileFolderError = value;
                    RaisePropertyChanged(nameof(AnswerFileFolderError));
                }
            }
        }
        private string _answerFileFolderError;

        /// <summary>
        /// Rule body: runs the string check on the current folder and marks that validation has
        /// happened. It copies the outcome into AnswerFileFolderError, an empty string when valid,
        /// and returns the matching RuleResult.
        /// </summary>
        private RuleResult DoAnswerFileFolderValidation()
        {
            string errorMessage = DoAnswerFileFolderValidation(this.AnswerFileFolder);
            _hasAnswerFileFolderBeenValidated = true;

            if (string.IsNullOrEmpty(errorMessage))
            {
                this.AnswerFileFolderError = string.Empty;
                return RuleResult.Valid();
            }
            else
            {
                this.AnswerFileFolderError = errorMessage;
                return RuleResult.Invalid(errorMessage);
            }
        }

        /// <summary>
        /// Set by the rule, so CanSaveChanges forces a pass only when no validation has happened
        /// yet.
        /// </summary>
        private bool _hasAnswerFileFolderBeenValidated;
        #endregion





        public override OptionsPage Type
        {
            get { return OptionsPage.Interview; }
        }

        /// <summary>
        /// Forces one validation pass when the folder was never validated, as when the loaded path
        /// is left untouched, so HasErrors reflects that path.
        /// </summary>
        public override bool CanSaveChanges()
        {
            if (!this._hasAnswerFileFolderBeenValidated)
                Validator.Validate(nameof(AnswerFileFolder));

            return !this.HasErrors;
        }

        /// <summary>
        /// Writes nothing while any validation error is present.
        /// </summary>
        public override void SaveChanges()
        {
            if (!this.HasErrors)
            {
                WriteOptions();
            }
        }


        // Private members ---

        private void ReadOptions()
        {
            this.HasRequiredAsterisks = _iOptionsModel.GetRegBool("Interview", "Show Required Asterisk", true);
            this.HasUnansweredWarning = _iOptionsModel.GetRegBool("Interview", "Unanswered Warning", true);
            // Stored inverted: the registry holds a disable flag, so false or missing means the
            // summary is shown.
            this.HasAnswerSummary = !_iOptionsModel.GetRegBool("Summary", "Disable Answer Summary", false);
            // Only the exact text "One-Column" gives 1; a missing or any other value gives 2.
            this.Columns = _iOptionsModel.GetRegString("Summary", "Format", null) == "One-Column" ? 1 : 2;
            this.HasIndentedPrompts = _iOptionsModel.GetRegBool("Summary", "Indent Prompts", true);
            this.HasBulletedPrompts = _iOptionsModel.GetRegBool("Summary", "Bullet Prompts", false);
            this.HasIndentedAnswers = _iOptionsModel.GetRegBool("Summary", "Indent Answers", true);
            this.HasBulletedAnswers = _iOptionsModel.GetRegBool("Summary", "Bullet Answers", false);
            this.HasBorders = _iOptionsModel.GetRegBool("Summary", "Borders", false);
            // Goes through the clamping setter, so a stored 5 loads as 10 and 95 as 90.
            this.PromptPercent = _iOptionsModel.GetRegInt("Summary", "Prompt Percent", DefaultPromptPercent);
            // The default answer folder is the Documents folder plus "EvmeDex Author\Answers". It
            // is used only when no stored value exists.
            string defaultAnswerFileFolder = Path.Combine(HdDir.GetDirectory(EvmeDexDirectories.MyDocuments), "EvmeDex Author", "Answers");
            this.AnswerFileFolder = _iOptionsModel.GetRegString("Locations", "Answer Files", defaultAnswerFileFolder);
        }

        private void WriteOptions()
        {
            _iOptionsModel.WriteRegBool("Interview", "Show Required Asterisk", this.HasRequiredAsterisks);
            _iOptionsModel.WriteRegBool("Interview", "Unanswered Warning", this.HasUnansweredWarning);
            // Inverted back to the disable flag that ReadOptions reads.
            _iOptionsModel.WriteRegBool("Summary", "Disable Answer Summary", !this.HasAnswerSummary);
            // Any value other than 1 is written as "Two-Column", so an unknown stored format is
            // saved back as two columns.
            _iOptionsModel.WriteRegString("Summary", "Format", this.Columns == 1 ? "One-Column" : "Two-Column");
            _iOptionsModel.WriteRegBool("Summary", "Indent Prompts", this.HasIndentedPrompts);
            _iOptionsModel.WriteRegBool("Summary", "Bullet Prompts", this.HasBulletedPrompts);
            _iOptionsModel.WriteRegBool("Summary", "Indent Answers", this.HasIndentedAnswers);
            _iOptionsModel.WriteRegBool("Summary", "Bullet Answers", this.HasBulletedAnswers);
            _iOptionsModel.WriteRegBool("Summary", "Borders", this.HasBorders);
            _iOptionsModel.WriteRegInt("Summary", "Prompt Percent", this.PromptPercent);
            _iOptionsModel.WriteRegString("Locations", "Answer Files", this.AnswerFileFolder);
        }

        private IOptionsModel _iOptionsModel;
    }
}
