/*
 * Backs a WPF dialog for editing a template's properties. Most bindable properties read and write
 * straight through to the TemplateProperties object carried by the dialog context, and the getters
 * fall back to defaults when no context is set. OnDialogOpened has to run once the context is in
 * place: it re-raises change notifications for the bound properties, builds or rewires the two
 * additional-file lists so that edits flow back into the properties as sorted arrays, and fills
 * the component and computation pick lists from the enumeration service. MvvmValidation rules on
 * the template id and the component file name gate the OK command through CanProceed. Proceed may
 * offer to create a missing component file before it lets the base class finish.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Services;
using MvvmValidation;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Uses Context, Validator and OkCommand from the base class, and overrides CanProceed and
    /// Proceed to gate and complete the OK action.
    /// </summary>
    public class TemplatePropertiesViewModel : DialogViewModelBase<EditTemplatePropertiesRequestContext>
    {
        private readonly IDialogService _dialogService;
        private readonly IComponentEnumerationService _componentEnumerationService;
        /// <summary>
        /// Supplies the localized labels for the interview versions, the PDF decision items and the
        /// additional-file lists; the prompts in Proceed come from LocalResources instead.
        /// </summary>
        private readonly ResourceAccessor _sResourceAccessor = new ResourceAccessor("ComponentManagerViewResources");

        /// <summary>
        /// Built once per instance from Lang's supported languages, mapped to their IDs and sorted
        /// with the default string comparer; the immutable list means binding targets cannot alter
        /// it.
        /// </summary>
        private readonly IEnumerable<string> _supportedLanguagesAssembly =
            ImmutableList<string>.Empty.AddRange(Lang.GetSupportedLanguages().Select(Lang.GetLangID).OrderBy(l => l));

        /// <summary>
        /// A fixed set of five interview language codes, each paired with a flag that only the last
        /// entry sets to true. OrderBy is deferred, so the field holds a query that re-sorts the
        /// same five-element array on every enumeration.
        /// </summary>
        private readonly IEnumerable<TemplateLanguageWrapper> _supportedLanguagesInterview = new[]
        {
            new TemplateLanguageWrapper("de", false),
            new TemplateLanguageWrapper("en-GB", false),
            new TemplateLanguageWrapper("en-US", false),
            new TemplateLanguageWrapper("fr", false),
            new TemplateLanguageWrapper("nl", true)
        }.OrderBy(l => l.LanguageCode);

        /// <summary>
        /// Pick-list sources. AllComponentFiles is cleared and refilled in place, while the other
        /// four are replaced wholesale by PopulateComponentLists through their setters so the view
        /// is notified.
        /// </summary>
        private ObservableCollection<string> _allComponentFiles = new();
        private ObservableCollection<string> _allParameterlessComputations = new();
        private ObservableCollection<string> _allParameterlessComputationsWithResultTypeText = new();
        private ObservableCollection<string> _allComputationsOrTFVars = new();
        private ObservableCollection<string> _allRepeatedDialogs = new();

        /// <summary>
        /// The commands are created first because Validator.ResultChanged and
        /// RaiseCanExecuteChangedForAllCommands refer to them. The validation rules are registered
        /// here but only run when Validator.Validate is called for a property.
        /// </summary>
        public TemplatePropertiesViewModel(IDialogService dialogService, IComponentEnumerationService componentEnumerationService)
        {
            // Can-execute for the new-id command is IsWritable, so the command is disabled
            // whenever there are no Preferences or they are read-only.
            GenerateNewTemplateIdCommand = new DelegateCommand(GenerateNewTemplateId, IsWritable);
            SelectAllHiddenDataPropertiesCommand = new DelegateCommand(SelectAllHiddenDataProperties, CanChangeAllHiddenDataProperties);
            ClearAllHiddenDataPropertiesCommand = new DelegateCommand(ClearAllHiddenDataProperties, CanChangeAllHiddenDataProperties);

            // Both TemplateId rules pass when Preferences is null, so an empty dialog never
            // reports errors. A blank id fails both rules, because TryParseExact rejects
            // whitespace as well.
            Validator.AddRule(() => TemplateId,
                              () => (Preferences == null) || (!string.IsNullOrWhiteSpace(Preferences.TemplateId))
                                        ? RuleResult.Valid()
                                        : RuleResult.Invalid("The Template Identifier can not be empty."));

            // Format "D" accepts only 32 hex digits in hyphenated groups with no braces, so a
            // braced or unhyphenated GUID string is reported as invalid.
            Validator.AddRule(() => TemplateId,
                              () => (Preferences == null) || Guid.TryParseExact(Preferences.TemplateId, "D", out _)
                                        ? RuleResult.Valid()
                                        : RuleResult.Invalid("The Template Identifier must be a valid GUID."));

            // The message that Util.IsValidPointedToCmp reports becomes the error text, so the
            // wording of this rule lives in that helper.
            Validator.AddRule(() => ComponentFileName,
                              () => (Preferences == null) || Util.IsValidPointedToCmp(Preferences.PointedToCmp, out _, out var validateMessage)
                                        ? RuleResult.Valid()
                                        : RuleResult.Invalid(validateMessage));

            // Keeps the OK button's enabled state in step with validation, since CanProceed checks
            // the validator's result.
            Validator.ResultChanged += (sender, e) => OkCommand.RaiseCanExecuteChanged();

            _dialogService = dialogService;
            _componentEnumerationService = componentEnumerationService;
            // The display names are localized once, at construction. SelectedInterviewVersion
            // looks its value up in this list, so a version missing from it cannot be shown as
            // selected.
            SupportedInterviewVersions = ImmutableList.Create(
                new KeyValuePair<TargetInterviewVersion, string>(TargetInterviewVersion.Default, _sResourceAccessor.GetLocalizedString("InterviewVersionDefaultName")),
                new KeyValuePair<TargetInterviewVersion, string>(TargetInterviewVersion.I1, _sResourceAccessor.GetLocalizedString("InterviewVersionOneName")),
                new KeyValuePair<TargetInterviewVersion, string>(TargetInterviewVersion.I2, _sResourceAccessor.GetLocalizedString("InterviewVersionTwoName")));

            // OutputAsPDFDecision exposes the decision as an int and casts it to and from
            // ConvertToPDFDecision, so the position of each text only matches a decision if it
            // lines up with that enum's numeric values.
            AllOutputAsPDFDecisionItems = ImmutableList.Create(
                _sResourceAccessor.GetLocalizedString("OutputAsPDFDecisionNoConvert"),
                _sResourceAccessor.GetLocalizedString("OutputAsPDFDecisionConvert"),
                _sResourceAccessor.GetLocalizedString("OutputAsPDFDecisionCondition")
            );
            RaisePropertyChanged(nameof(AllOutputAsPDFDecisionItems));
        }

        public IDialogService DialogService => _dialogService;
        public DelegateCommand GenerateNewTemplateIdCommand { get; private set; }
        public DelegateCommand SelectAllHiddenDataPropertiesCommand { get; private set; }
        public DelegateCommand ClearAllHiddenDataPropertiesCommand { get; private set; }

        public AdditionalFilesViewModel AddFilesVM { get; set; }
        public AdditionalFilesViewModel AddTemplatesVM { get; set; }

        /// <summary>
        /// Null whenever Context is null; nearly every member below treats a null Preferences as
        /// "nothing to edit".
        /// </summary>
        public TemplateProperties Preferences => Context?.TemplateProperties;

        /// <summary>
        /// Recomputed from the template file path on each read, so it follows the current Context
        /// without any cached state.
        /// </summary>
        public FileType TemplateType => Context == null ? FileType.UnknownFileType : Util.GetTemplateType(Context.TemplateFilePath);
        public string DefaultTemplateLocale => "en-US";
        public string DefaultTemplateInterviewVersion => String.Empty;

        public IEnumerable<string> SupportedLanguagesAssembly => _supportedLanguagesAssembly;

        /// <summary>
        /// Projects the wrappers down to bare codes for the language list; the State variant
        /// exposes the wrappers with their flags.
        /// </summary>
        public IEnumerable<string> SupportedLanguagesInterview => _supportedLanguagesInterview.Select(il => il.LanguageCode);
        public IEnumerable<TemplateLanguageWrapper> SupportedLanguagesInterviewState => _supportedLanguagesInterview;

        public IEnumerable<KeyValuePair<TargetInterviewVersion, string>> SupportedInterviewVersions { get; }

        /// <summary>
        /// Plain-text templates lock this option even when the properties themselves are writable.
        /// </summary>
        public bool IsGenerateDefaultInterviewReadOnly => TemplateType == FileType.PlainTextTemplate || IsReadOnly;

        public bool IsWordTemplate => (TemplateType == FileType.MSWordTemplateX) || (TemplateType == FileType.MSWordTemplate);
        public bool HasDocumentPreviewTab => TemplateType != FileType.PlainTextTemplate;
        /// <summary>
        /// Counts a missing Preferences as read-only, which disables the commands and makes
        /// CanProceed return false.
        /// </summary>
        public bool IsReadOnly => Preferences == null || Preferences.IsReadOnly;

        public string TemplateId
        {
            get => Preferences?.TemplateId;
            set
            {
                // The equality check skips revalidation when an unchanged value is written back.
                // Validating before the notification lets the view see the new error state when it
                // re-reads the property.
                if (Preferences == null || Preferences.TemplateId == value)
                    return;
                Preferences.TemplateId = value;
                Validator.Validate(() => TemplateId);
                RaisePropertyChanged(nameof(TemplateId));
            }
        }

        public string ComponentFileName
        {
            get
            {
                // With no stored component name, the getter suggests one from the template path:
                // for a template at C:\T\Lease.docx it returns "Lease.cmp". A path with no
                // file-name part yields an empty string.
                if (Preferences == null || string.IsNullOrWhiteSpace(Preferences.PointedToCmp))
                {
                    if ((this.Context != null) && (!string.IsNullOrEmpty(Path.GetFileName(this.Context.TemplateFilePath))))
                        return Path.GetFileNameWithoutExtension(this.Context.TemplateFilePath) + ".cmp";
                    return string.Empty;
                }

                // A stored name that passes validation is shown in its validated form. Otherwise
                // the trimmed raw value is shown with the ".cmp" extension enforced, so the user
                // still sees what was typed.
                return Util.IsValidPointedToCmp(Preferences.PointedToCmp, out string validatedCmpName, out _)
                           ? validatedCmpName
                           : Util.EnforceExt((Preferences.PointedToCmp ?? string.Empty).Trim(), ".cmp");
            }
            set
            {
                if (Preferences == null) return;
                // Stores the trimmed value after Util.TrimExt with ".cmp", so the extension
                // handling on read and on write goes through different Util helpers.
                Preferences.PointedToCmp = Util.TrimExt((value ?? string.Empty).Trim(), ".cmp");
                Validator.Validate(() => ComponentFileName);
                // The computation lists depend on ComponentFileName, so changing the file name
                // fetches them again in the background.
                PopulateComponentLists();
            }
        }

        /// <summary>
        /// Unlike the ComponentFileName getter, this always derives the name from the template path
        /// and ignores any stored component name.
        /// </summary>
        public string ComponentFileNameWatermark
        {
            get
            {
                if (this.Context == null)
                    return string.Empty;
                return Path.GetFileNameWithoutExtension(this.Context.TemplateFilePath) + ".cmp";
            }
        }

        public ObservableCollection<string> AllComponentFiles
        {
            get => _allComponentFiles;
            set
            {
                // Reference equality only: assigning a new collection with the same items still
                // raises the notification. The same pattern is used by the other collection
                // setters below.
                if (_allComponentFiles == value)
                    return;
                _allComponentFiles = value;
                RaisePropertyChanged(nameof(AllComponentFiles));
            }
        }

        public ObservableCollection<string> AllParameterlessComputations
        {
            get => _allParameterlessComputations;
            set
            {
                if (_allParameterlessComputations == value)
                    return;
                _allParameterlessComputations = value;
                RaisePropertyChanged(nameof(AllParameterlessComputations));
            }
        }

        public ObservableCollection<string> AllParameterlessComputationsWithResultTypeText
        {
            get => _allParameterlessComputationsWithResultTypeText;
            set
            {
                if (_allParameterlessComputationsWithResultTypeText == value)
                    return;
                _allParameterlessComputationsWithResultTypeText = value;
                RaisePropertyChanged(nameof(AllParameterlessComputationsWithResultTypeText));
            }
        }

        public IEnumerable<string> AllOutputAsPDFDecisionItems { get; }

        public ObservableCollection<string> AllComputationsOrTFVars
        {
            get => _allComputationsOrTFVars;
            set
            {
                if (_allComputationsOrTFVars == value)
                    return;
                _allComputationsOrTFVars = value;
                RaisePropertyChanged(nameof(AllComputationsOrTFVars));
            }
        }

        public bool AuxiliaryTemplateOnly
        {
            get => Preferences != null && Preferences.AuxiliaryTemplateOnly;
            set
            {
                // Like most setters here, it ignores writes when there are no Preferences and
                // raises no notification for an unchanged value.
                if (Preferences == null || Preferences.AuxiliaryTemplateOnly == value)
                    return;
                Preferences.AuxiliaryTemplateOnly = value;
                RaisePropertyChanged(nameof(AuxiliaryTemplateOnly));
            }
        }

        public string RepeatContext
        {
            // Returns an empty string rather than null without Preferences, so
            // PopulateComponentLists never receives null from this property.
            get => Preferences is null ? string.Empty : Preferences.RepeatContext;
            set
            {
                if (Preferences == null || Preferences.RepeatContext == value)
                    return;
                Preferences.RepeatContext = value;
                RaisePropertyChanged(nameof(RepeatContext));
            }
        }

        public ObservableCollection<string> AllRepeatedDialogs
        {
            get => _allRepeatedDialogs;
            set
            {
                if (_allRepeatedDialogs == value)
                    return;
                _allRepeatedDialogs = value;
                RaisePropertyChanged(nameof(AllRepeatedDialogs));
            }
        }

        public string CustomInterviewName
        {
            // The getter reads CustomInterviewOrINTERVIEW while the setter writes CustomInterview,
            // so the value read back comes from that other member, not from the one just written.
            get => Preferences?.CustomInterviewOrINTERVIEW;
            set
            {
                if (Preferences == null) return;
                Preferences.CustomInterview = value;
                RaisePropertyChanged(nameof(CustomInterviewName));
            }
        }

        public bool UseCustomInterview
        {
            // Plain-text templates always report true. The setter stores true for them too:
            // writing false to a plain-text template still stores true.
            get => Preferences != null && ((TemplateType == FileType.PlainTextTemplate) || Preferences.UseInterviewComputation);
            set
            {
                Preferences.UseInterviewComputation = (TemplateType == FileType.PlainTextTemplate) || value;
                RaisePropertyChanged(nameof(UseCustomInterview));
            }
        }

        public bool DisableIrrelevantAnswers
        {
            get => Preferences != null && Preferences.DisableIrrelevantAnswers;
            set
            {
                Preferences.DisableIrrelevantAnswers = value;
                RaisePropertyChanged(nameof(DisableIrrelevantAnswers));
            }
        }

        public string IrrelevantVariableDefault
        {
            get
            {
                var result = Preferences?.IrrelevantVariableDefault;
                // A missing or empty stored default is shown as "GRAY".
                return string.IsNullOrEmpty(result) ? "Gray".ToUpper() : result;
            }
            set
            {
                Preferences.IrrelevantVariableDefault = value;
                RaisePropertyChanged(nameof(IrrelevantVariableDefault));
            }
        }

        public bool HideInterviewOutline
        {
            get => Preferences?.HideInterviewOutline ?? false;
            set
            {
                if (Preferences == null || Preferences.HideInterviewOutline == value)
                    return;
                Preferences.HideInterviewOutline = value;
                RaisePropertyChanged(nameof(HideInterviewOutline));
            }
        }

        public bool InterviewIncludesAdditionalInformationPane
        {
            // Unlike the neighbouring flags, this one defaults to true when there are no
            // Preferences.
            get => Preferences?.ServerInitialResourcePane ?? true;
            set
            {
                if (Preferences == null || Preferences.ServerInitialResourcePane == value)
                    return;
                Preferences.ServerInitialResourcePane = value;
                RaisePropertyChanged(nameof(InterviewIncludesAdditionalInformationPane));
            }
        }

        public bool EnableNavigationPastRequiredVariables
        {
            get => Preferences?.EnableNavigationPastRequiredVariables ?? false;
            set
            {
                if (Preferences == null || Preferences.EnableNavigationPastRequiredVariables == value)
                    return;
                Preferences.EnableNavigationPastRequiredVariables = value;
                RaisePropertyChanged(nameof(EnableNavigationPastRequiredVariables));
            }
        }

        public string InterviewLocale
        {
            get => Preferences?.InterviewLocale;
            set
            {
                if (Preferences == null || Preferences.InterviewLocale == value) 
                    return;
                Preferences.InterviewLocale = value;
                RaisePropertyChanged(nameof(InterviewLocale));
            }
        }

        /// <summary>
        /// Read through Util.GetHDRegBool on every access, with false when the setting is absent.
        /// </summary>
        public bool IsInterviewVersionOptionEnabled => Util.GetHDRegBool("Internal", "Use Interview2", false);
        public TargetInterviewVersion SelectedInterviewVersion
        {
            get
            {
                // set the currently selected version to return TargetInterviewVersion.Default if Preferences is null
                var currentVersion = (Enum.TryParse<TargetInterviewVersion>(Preferences?.TargetInterviewVersion, out var result) ? result : TargetInterviewVersion.Default);

                // return the matching version from SupportedInterviewVersions or the Default version if no match is found
                return SupportedInterviewVersions.FirstOrDefault(x => x.Key == currentVersion).Key;
            }

            set
            {
                if (Preferences == null)
                    return;

                // Default is stored as null and every other version as its enum name, for example
                // I2 becomes "I2", which the getter parses back.
                Preferences.TargetInterviewVersion = value == TargetInterviewVersion.Default ? null : value.ToString();
                RaisePropertyChanged(nameof(SelectedInterviewVersion));
            }
        }

        /// <summary>
        /// The name field is editable only for writable, non-plain-text templates with the title
        /// computation switched on; the UseDocumentTitleComputation setter re-raises this flag.
        /// </summary>
        public bool DocumentTitleComputationNameEnabled => Preferences != null && !Preferences.IsReadOnly && TemplateType != FileType.PlainTextTemplate && Preferences.UseDocumentTitleComputation;

        public string DocumentTitleComputationName
        {
            get => Preferences?.DocumentTitleComputation;
            set
            {
                if (Preferences == null) return;
                Preferences.DocumentTitleComputation = value;
                RaisePropertyChanged(nameof(DocumentTitleComputationName));
            }
        }

        public bool UseDocumentTitleComputationEnabled => Preferences != null && !Preferences.IsReadOnly && TemplateType != FileType.PlainTextTemplate;

        public bool UseDocumentTitleComputation
        {
            // Plain-text templates always read false, and the setter stores false for them
            // whatever value is written.
            get => Preferences != null && TemplateType != FileType.PlainTextTemplate && Preferences.UseDocumentTitleComputation;
            set
            {
                Preferences.UseDocumentTitleComputation = (TemplateType != FileType.PlainTextTemplate) && value;
                RaisePropertyChanged(nameof(UseDocumentTitleComputation));
                RaisePropertyChanged(nameof(DocumentTitleComputationNameEnabled));
            }
        }

        public string UnasweredVariablePlaceholder
        {
            get
            {
                var result = Preferences?.UnansweredVariablePlaceholder;
                // A missing or empty placeholder is shown as "*** Variable ***".
                if(String.IsNullOrEmpty(result))
	                result = "*** Variable ***";
	            return result;
            }
            set
            {
                Preferences.UnansweredVariablePlaceholder = value;
                RaisePropertyChanged(nameof(UnasweredVariablePlaceholder));
            }
        }

        /// <summary>
        /// Editing is locked while PDF output is on, because UpdateFieldsEtc then reads true
        /// whatever is stored.
        /// </summary>
        public bool CanEditUpdateFieldsEtcProperty => IsWordTemplate && !IsReadOnly && !OutputAsPDF;
        public bool UpdateFieldsEtc
        {
            // Reads true when OutputAsPDF is set, even if UpdateTableOfContentsServer is false.
            // When PDF output is switched off, the stored flag shows again, since the setter
            // writes only that flag.
            get => Preferences != null && (Preferences.OutputAsPDF || Preferences.UpdateTableOfContentsServer);
            set
            {
                Preferences.UpdateTableOfContentsServer = value;
                RaisePropertyChanged(nameof(UpdateFieldsEtc));
            }
        }

        public bool CanEditConvertToPDFProperty => IsWordTemplate && !IsReadOnly;

        public bool OutputAsPDF
        {
            get => Preferences?.OutputAsPDF ?? false;
            set
            {
                // The field-update checkbox's value and its editability both depend on
                // OutputAsPDF, so both are re-raised here.
                Preferences.OutputAsPDF = value;
                RaisePropertyChanged(nameof(OutputAsPDF));
                RaisePropertyChanged(nameof(UpdateFieldsEtc));
                RaisePropertyChanged(nameof(CanEditUpdateFieldsEtcProperty));
            }
        }

        public bool CanEditConvertToPDFDecisionProperty => IsWordTemplate && !IsReadOnly;
        public int OutputAsPDFDecision
        {
            // Returns 0 without Preferences; the setter casts the int straight to
            // ConvertToPDFDecision.
            get => Preferences is null ? 0 : (int) Preferences.OutputAsPDFDecision;
            set
            {
                // Re-raises the condition text and its visibility, because the condition field
                // only appears for the Condition decision.
                Preferences.OutputAsPDFDecision = (ConvertToPDFDecision) value;
                RaisePropertyChanged(nameof(OutputAsPDFDecision));
                RaisePropertyChanged(nameof(OutputAsPDFCondition));
                RaisePropertyChanged(nameof(OutputAsPDFConditionVisibility));
                RaisePropertyChanged(nameof(UpdateFieldsEtc));
                RaisePropertyChanged(nameof(CanEditUpdateFieldsEtcProperty));
            }
        }

        public bool CanEditConvertToPDFConditionProperty => IsWordTemplate && !IsReadOnly;
        /// <summary>
        /// Shows the condition input only when the decision equals ConvertToPDFDecision.Condition
        /// and collapses it for any other value.
        /// </summary>
        public Visibility OutputAsPDFConditionVisibility => OutputAsPDFDecision == (int)ConvertToPDFDecision.Condition
            ? Visibility.Visible
            : Visibility.Collapsed;
        public string OutputAsPDFCondition
        {
            get => Preferences?.OutputAsPDFCondition ?? string.Empty;
            set
            {
                Preferences.OutputAsPDFCondition = value;
                RaisePropertyChanged(nameof(OutputAsPDFCondition));
            }
        }

        public string AssemblyLocale
        {
            get => Preferences?.AssemblyLocale;
            set
            {
                if (Preferences == null || Preferences.AssemblyLocale == value)
                    return;
                Preferences.AssemblyLocale = value;
                RaisePropertyChanged(nameof(AssemblyLocale));
            }
        }

        public string AssemblyLocaleThousandsSeparator
        {
            get
            {
                // The null character stands for "no separator set" and is shown as an empty
                // string.
                var sep = Preferences?.AssemblyLocaleThousandsSeparator ?? '\0';
                return sep == '\0' ? string.Empty : sep.ToString();
            }
            set
            {
                // Keeps only the first character of the input, so ".," stores '.', and an empty or
                // null input stores '\0', which clears the separator.
                var sep = !string.IsNullOrEmpty(value) ? value[0] : '\0';
                if (Preferences == null || Preferences.AssemblyLocaleThousandsSeparator == sep)
                    return;
                Preferences.AssemblyLocaleThousandsSeparator = sep;
                RaisePropertyChanged(nameof(AssemblyLocaleThousandsSeparator));
            }
        }

        public string AssemblyLocaleDecimalSeparator
        {
            get
            {
                var sep = Preferences?.AssemblyLocaleDecimalSeparator ?? '\0';
                return sep == '\0' ? string.Empty : sep.ToString();
            }
            set
            {
                var sep = !string.IsNullOrEmpty(value) ? value[0] : '\0';
                if (Preferences == null || Preferences.AssemblyLocaleDecimalSeparator == sep)
                    return;
                Preferences.AssemblyLocaleDecimalSeparator = sep;
                RaisePropertyChanged(nameof(AssemblyLocaleDecimalSeparator));
            }
        }

        /// <summary>
        /// Set without a notification; OnDialogOpened resets it to 0 and RefreshBindings then
        /// raises it, so every opening starts on the first tab.
        /// </summary>
        public int SelectedPropertiesTabIndex { get; set; }

        /// <summary>
        /// Raised at most once per opening, from a dispatcher callback queued by OnDialogOpened
        /// when the context names a property to focus.
        /// </summary>
        public event EventHandler<TemplatePropertyFocusEventArgs> EditTemplateProperty;

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // The base call comes first; everything after it reads Context and Preferences.
            base.OnDialogOpened(parameters);

            SelectedPropertiesTabIndex = 0;

            // The view may already be bound to this instance from an earlier opening with another
            // context, so every dependent property is re-announced.
            RefreshBindings();

            // The additional-file view models are created once per instance and reused. On a later
            // opening, the handler is detached from the previous Files collection so that edits to
            // it can no longer write into the new Preferences, and so the handler is not attached
            // twice.
            if (AddTemplatesVM == null)
            {
                AddTemplatesVM = new AdditionalTemplatesViewModel
                {
                    Label = this._sResourceAccessor.GetLocalizedString("AdditionalTemplates"),
                    DialogTitle = this._sResourceAccessor.GetLocalizedString("AdditionalFilesDialogTitle"),
                    Filter = Util.UseHptForms ? "Templates|*.docx;*.ttx;*.hdint;*.hpt" : "Templates|*.docx;*.ttx;*.hdint"
                };
            }
            else
            {
                if (AddTemplatesVM.Files != null)
                    AddTemplatesVM.Files.CollectionChanged -= Files_CollectionChanged;
            }
            // Refreshed on every opening because the template, and so its folder, can differ
            // between openings.
            AddTemplatesVM.TemplateDirectory = this.TemplateDirectory;

            if (AddFilesVM == null)
            {
                AddFilesVM = new AdditionalOtherFilesViewModel(_dialogService)
                {
                    Label = this._sResourceAccessor.GetLocalizedString("OtherAdditionalFiles"),
                    DialogTitle = this._sResourceAccessor.GetLocalizedString("AdditionalFilesDialogTitle"),
                    Filter = "All Files|*.*"
                };
            }
            else
            {
                if (AddFilesVM.Files != null)
                    AddFilesVM.Files.CollectionChanged -= Files_CollectionChanged;
            }
            AddFilesVM.TemplateDirectory = this.TemplateDirectory;

            if (Preferences != null)
            {
                // The lists are copied into fresh collections, and edits reach Preferences only
                // through Files_CollectionChanged. When there are no Preferences, the previous
                // collections stay in place but are no longer wired to any handler.
                AddTemplatesVM.Files = new ObservableCollection<string>(Preferences.AdditionalTemplates);
                AddFilesVM.Files = new ObservableCollection<string>(Preferences.OtherAdditionalFiles);

                AddTemplatesVM.Files.CollectionChanged += Files_CollectionChanged;
                AddFilesVM.Files.CollectionChanged += Files_CollectionChanged;
            }

            // PopulateComponentLists returns before its results arrive, so the pick lists can
            // still be empty when the dialog first shows.
            PopulateComponentLists();
            PopulateComponentFileList();
            // Set after the collections are assigned, so the additional-file editors take their
            // read/write state from the current properties.
            AddTemplatesVM.IsReadWrite = !IsReadOnly;
            AddFilesVM.IsReadWrite = !IsReadOnly;

            RaisePropertyChanged(nameof(AddFilesVM));
            RaisePropertyChanged(nameof(AddTemplatesVM));

            // Can-execute depends on Preferences, which changed with the new context, so every
            // command re-queries.
            RaiseCanExecuteChangedForAllCommands();
            if (string.IsNullOrWhiteSpace(Context.PropertyToFocus)) return;
            // Focusing a named property is queued on the dispatcher so that handlers run after the
            // bindings raised above have been applied, and after the view's Loaded handler (the
            // dialog is shown only after this method) has subscribed.
            Dispatcher.CurrentDispatcher.InvokeAsync(() => { EditTemplateProperty?.Invoke(this, new TemplatePropertyFocusEventArgs(Context)); }, DispatcherPriority.Loaded);
        }

        protected override bool CanProceed()
        {
            // Read-only properties block OK even when every validation rule passes.
            return (!IsReadOnly) && Validator.GetResult().IsValid;
        }

        protected override void Proceed()
        {
            // The component file check runs only when the context asks for it, a repository is
            // available and the stored name validates. The validated name is resolved next to the
            // template.
            if (Context != null && Preferences != null && Context.ContentRepository != null && Context.AskCreateCmp && Util.IsValidPointedToCmp(Preferences.PointedToCmp, out var validatedCmpName, out _))
            {
                // For C:\T\Lease.docx and validated name Lease.cmp the path is C:\T\Lease.cmp; a
                // null directory from GetDirectoryName falls back to an empty string, leaving just
                // the file name.
                var cmpPath = Path.Combine(Path.GetDirectoryName(Context.TemplateFilePath) ?? string.Empty, validatedCmpName);
                if (!File.Exists(cmpPath))
                {
                    // Cancel returns without calling base.Proceed, so the dialog stays open with
                    // the user's edits intact.
                    if (AskOkCancel(string.Format(LocalResources.TemplatePropertiesResources.AskCreateComponentFile, validatedCmpName)) == MessageBoxResult.OK)
                    {
                        try
                        {
                            Context.ContentRepository.CreateComponentRepository(cmpPath);
                        }
                        catch (Exception ex)
                        {
                            // A creation failure is reported with the exception message, and the
                            // method returns without finishing, so the user can retry or change
                            // the name.
                            ShowError(string.Format(LocalResources.TemplatePropertiesResources.ComponentFileCreationFailed, validatedCmpName, ex.Message));
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // Check TemplateTitle
            if (this.Context is not null && !Context.TemplateProperties.IsReadOnly && string.IsNullOrWhiteSpace(Context.TemplateProperties.TemplateTitle))
            {
                // A blank title on writable properties is filled from the template's file name
                // without extension, for example "Lease" for Lease.docx.
                this.Context.TemplateProperties.TemplateTitle = Path.GetFileNameWithoutExtension(this.Context.TemplateFilePath);
            }

            // finished
            base.Proceed();
        }

        // a little helper to get the folder name of the selected tempate:
        private string TemplateDirectory
        {
            get
            {
                // Empty without a context; Path.GetDirectoryName can still return null for a root
                // path.
                return this.Context is null ? String.Empty : Path.GetDirectoryName(this.Context.TemplateFilePath);
            }
        }

        private void PopulateComponentFileList()
        {
            // The list is cleared and refilled in place, keeping the same collection instance so
            // the view needs no PropertyChanged; a null result leaves the list empty.
            var componentFileList = _componentEnumerationService.PopulateComponentFileList(TemplateDirectory);
            AllComponentFiles.Clear();
            if (componentFileList is not null)
                AllComponentFiles.AddRange(componentFileList);
        }

        /// <summary>
        /// Runs as fire-and-forget async void: callers such as OnDialogOpened and the
        /// ComponentFileName setter continue at once. The current repeat context, interview name,
        /// title computation, PDF condition, component file name and folder are passed to the
        /// service. When calls overlap, the one that completes last sets the lists.
        /// </summary>
        private async void PopulateComponentLists()
        {
            var (computationsFromRepeatedDialog, parameterlessComputations, parameterlessComputationsWithResultTypeText, computationsAndTfVariables) =
                await _componentEnumerationService.PopulateComponentListsAsync(
                    this.Context.ContentRepository,
                    this.RepeatContext,
                    this.CustomInterviewName,
                    this.DocumentTitleComputationName,
                    this.OutputAsPDFCondition,
                    this.ComponentFileName,
                    this.TemplateDirectory);

            // Each list is replaced through its setter rather than edited in place, so one
            // notification per list reaches the view.
            this.AllRepeatedDialogs = new ObservableCollection<string>(computationsFromRepeatedDialog);
            this.AllParameterlessComputations = new ObservableCollection<string>(parameterlessComputations);
            this.AllParameterlessComputationsWithResultTypeText = new ObservableCollection<string>(parameterlessComputationsWithResultTypeText);
            this.AllComputationsOrTFVars = new ObservableCollection<string>(computationsAndTfVariables);
        }

        private void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Tells the two lists apart by reference. Every change copies the whole list into
            // Preferences as a sorted array: adding "b.docx" to ["c.docx","a.docx"] stores
            // ["a.docx","b.docx","c.docx"], while the on-screen order stays as edited.
            if (sender == AddTemplatesVM.Files)
                Preferences.AdditionalTemplates = AddTemplatesVM.Files.OrderBy(s => s).ToArray();
            else if (sender == AddFilesVM.Files)
                Preferences.OtherAdditionalFiles = AddFilesVM.Files.OrderBy(s => s).ToArray();
        }

        private void RaiseCanExecuteChangedForAllCommands()
        {
            GenerateNewTemplateIdCommand.RaiseCanExecuteChanged();
            SelectAllHiddenDataPropertiesCommand.RaiseCanExecuteChanged();
            ClearAllHiddenDataPropertiesCommand.RaiseCanExecuteChanged();
            OkCommand.RaiseCanExecuteChanged();
        }

        private bool IsWritable()
        {
            return !IsReadOnly;
        }

        private void RefreshBindings()
        {
            // Raises every property the view binds to, because none of them caches its value and
            // all now read from the new Context.
            RaisePropertyChanged(nameof(SelectedPropertiesTabIndex));
            RaisePropertyChanged(nameof(Preferences));
            RaisePropertyChanged(nameof(TemplateId));
            RaisePropertyChanged(nameof(TemplateType));
            RaisePropertyChanged(nameof(IsWordTemplate));
            RaisePropertyChanged(nameof(HasDocumentPreviewTab));
            RaisePropertyChanged(nameof(ComponentFileName));
            RaisePropertyChanged(nameof(ComponentFileNameWatermark));
            RaisePropertyChanged(nameof(AuxiliaryTemplateOnly));
            RaisePropertyChanged(nameof(RepeatContext));
            RaisePropertyChanged(nameof(IsGenerateDefaultInterviewReadOnly));
            RaisePropertyChanged(nameof(IsReadOnly));
            RaisePropertyChanged(nameof(EnableNavigationPastRequiredVariables));
            RaisePropertyChanged(nameof(UseCustomInterview));
            RaisePropertyChanged(nameof(CustomInterviewName));
            RaisePropertyChanged(nameof(DisableIrrelevantAnswers));
            RaisePropertyChanged(nameof(IrrelevantVariableDefault));
            RaisePropertyChanged(nameof(HideInterviewOutline));
            RaisePropertyChanged(nameof(InterviewIncludesAdditionalInformationPane));
            RaisePropertyChanged(nameof(InterviewLocale));
            RaisePropertyChanged(nameof(SelectedInterviewVersion));

            RaisePropertyChanged(nameof(UseDocumentTitleComputationEnabled)); // don't change that order ...
            RaisePropertyChanged(nameof(UseDocumentTitleComputation));
            RaisePropertyChanged(nameof(DocumentTitleComputationNameEnabled));
            RaisePropertyChanged(nameof(DocumentTitleComputationName));

            RaisePropertyChanged(nameof(UnasweredVariablePlaceholder));
            RaisePropertyChanged(nameof(CanEditUpdateFieldsEtcProperty));
            RaisePropertyChanged(nameof(UpdateFieldsEtc));
            RaisePropertyChanged(nameof(CanEditConvertToPDFProperty));
            RaisePropertyChanged(nameof(OutputAsPDF));
            RaisePropertyChanged(nameof(OutputAsPDFDecision));
            RaisePropertyChanged(nameof(CanEditConvertToPDFDecisionProperty));
            RaisePropertyChanged(nameof(OutputAsPDFCondition));
            RaisePropertyChanged(nameof(CanEditConvertToPDFConditionProperty));
            RaisePropertyChanged(nameof(OutputAsPDFConditionVisibility));
            RaisePropertyChanged(nameof(AssemblyLocale));
            RaisePropertyChanged(nameof(AssemblyLocaleThousandsSeparator));
            RaisePropertyChanged(nameof(AssemblyLocaleDecimalSeparator));
        }

        /// <summary>
        /// Goes through the TemplateId setter, so the new id is validated and announced.
        /// Guid.ToString() uses the "D" format, which satisfies the GUID rule.
        /// </summary>
        private void GenerateNewTemplateId()
        {
            TemplateId = Guid.NewGuid().ToString();
        }

        private bool CanChangeAllHiddenDataProperties()
        {
            // Requires writable Word-template properties, so plain-text templates and read-only
            // properties disable both hidden-data commands.
            return Preferences != null && IsWordTemplate && !IsReadOnly;
        }

        private void SelectAllHiddenDataProperties()
        {
            SetAllHiddenDataProperties(true);
        }

        private void ClearAllHiddenDataProperties()
        {
            SetAllHiddenDataProperties(false);
        }

        /// <summary>
        /// Sets all 23 hidden-data removal flags to the same value inside one Preferences.UndoGroup
        /// scope, which is disposed after the last assignment. RefreshBindings then raises
        /// notifications for the dialog's bound properties.
        /// </summary>
        private void SetAllHiddenDataProperties(Boolean value)
        {
            using (Preferences.UndoGroup(null))
            {
                Preferences.RemoveRevisionIds = value;
                Preferences.RemoveMetaFiles = value;
                Preferences.RemovePropertyCodes = value;
                Preferences.RemoveTitle = value;
                Preferences.RemoveSubject = value;
                Preferences.RemoveAuthor = value;
                Preferences.RemoveManager = value;
                Preferences.RemoveCompany = value;
                Preferences.RemoveCategory = value;
                Preferences.RemoveKeywords = value;
                Preferences.RemoveComments = value;
                Preferences.RemoveHyperlinkBase = value;
                Preferences.RemoveStatistics = value;
                Preferences.RemoveCustomProperties = value;
                Preferences.RemoveHdAnswerMarks = value;
                Preferences.RemoveEditableTextBookmarks = value;
                Preferences.RemoveTrackedChanges = value;
                Preferences.RemoveAnnotations = value;
                Preferences.RemoveChangeTracking = value;
                Preferences.RemoveHtmlInfo = value;
                Preferences.RemoveUnusedHeadersAndFooters = value;
                Preferences.RemoveProofing = value;
                Preferences.RemoveGoBackBookmark = value;
            }

            RefreshBindings();
        }

        private string ApplicationName
        {
            // Used as the caption of every message box this dialog shows.
            get { return "EvmeDex"; }
        }

        private MessageBoxResult AskOkCancel(string msg)
        {
            // Proceed continues only when this returns MessageBoxResult.OK; closing the box counts
            // as Cancel.
            return MessageBox.Show(msg, ApplicationName, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        private void ShowError(string errMsg)
        {
            // Shows only an OK button with a warning icon; the caller decides what happens
            // afterwards.
            MessageBox.Show(errMsg, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
