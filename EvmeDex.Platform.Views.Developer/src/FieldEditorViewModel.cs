/*
 * Acts as the top-level view model of the field editor. It ties a decision tree of field
 * properties (the specification) to whichever field holds the selection in the template model.
 * Create builds the full tree of child field editors and registers each one under a top field
 * type, and Initialize then loads the current selection. Selection events run the navigation
 * dispatchers, which persist the field being left if it is dirty, clear the properties and write
 * the entered field into the specification. Property edits are throttled and written back through
 * PersistField, while an integer counter and specification transactions stop loading from
 * re-triggering suggestions or writes.
 */
using ActiproSoftware.Text.Wpf;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.Views.Triggers;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using EventArgs = EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The instance passes itself into many child editors in Create, as both selection monitor and
    /// notifier, so those editors read selection state and raise messages through it.
    /// </summary>
    public class FieldEditorViewModel : FieldEditorBranchVM<TopFieldType>,
        ISelectionMonitor, IUserNotification
    {
        /// <summary>
        /// The template model whose selection, save, replace, notify and read-only events drive
        /// this class; undo, redo, delete, save and selection queries all go to it.
        /// </summary>
        private IFieldEditorTemplateModel _model;
        /// <summary>
        /// The Rx subscription built in SubscribeToFieldChangeEvents, which turns bursts of
        /// property changes into throttled persists.
        /// </summary>
        private IDisposable _subscriptionToEventsDemandingFieldPersistence;
        private IFieldSuggester _fieldSuggester;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// The field whose properties are loaded in the specification, or null when the selection
        /// is outside any field. The navigation dispatchers overwrite it with the model's selected
        /// field, and Model_FieldReplaced moves it to a replacement field.
        /// </summary>
        private Field _curField;
        /// <summary>
        /// The editor component context; only its ComponentCollectionChanged event is used here, to
        /// reload the current field when components change.
        /// </summary>
        private IEditorComponentContext _context;
        private IComponentTranslationService _componentTranslationService;
        private ITestBrowserService _testBrowserService;
        /// <summary>
        /// The decision tree of field properties, also exposed as AutoChoose. Dispose sets it to
        /// null, which is why CanClearAllChoices and UnsubscribeFromEvents check it for null.
        /// </summary>
        private IFieldSpecification _fieldSpec;
        /// <summary>
        /// Assigned by Create after the constructor has run. An instance built straight through the
        /// constructor keeps it null, and Initialize then skips the linked-dialog refresh.
        /// </summary>
        private ILinkableDialogsCache _linkableDialogCache;

        /// <summary>
        /// Filled by UpdateAvailableTopFieldTypes from s_possibleFieldTypeOptions. The collection
        /// object is never replaced, only cleared and refilled, so bindings keep the same instance.
        /// </summary>
        public ObservableCollection<FieldTypeOptionListBoxItem> AvailableTopFieldTypes { get; } =
            new ObservableCollection<FieldTypeOptionListBoxItem>();

        /// <summary>
        /// Static accessor for the localized string source that the FieldTypeDataMap initializer
        /// reads while the type is being initialized.
        /// </summary>
        private static ResourceAccessor Resources
        {
            get { return FieldEditorResources.Resources; }
        }
        /// <summary>
        /// Display data for each top field type: a localized name, a relative image URI and an
        /// alternate name. The static constructor copies these onto the entries of
        /// s_possibleFieldTypeOptions, so every type listed there needs a key here.
        /// </summary>
        public static readonly Dictionary<TopFieldType, OptionData> FieldTypeDataMap = new Dictionary<TopFieldType, OptionData>()
        {
            { Common.TopFieldType.Merge,         new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_InsertMergeField"),         ImagePath = new Uri("Images\\merge.png", UriKind.Relative),                     ItemAltName = Resources.GetLocalizedString("InsertMergeField_Title") } },
            { Common.TopFieldType.ConditionalRegion,               new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_CreateAConditionalRegion"), ImagePath = new Uri("Images\\if.png", UriKind.Relative),                        ItemAltName = Resources.GetLocalizedString("CreateAConditionalRegion_Title") } },
            { Common.TopFieldType.ModifyConditionalRegion, new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_ModifyConditionalRegion"), ImagePath = new Uri("Images\\else.png", UriKind.Relative),                      ItemAltName = Resources.GetLocalizedString("ModifyConditionalRegion_Title") } },
            { Common.TopFieldType.Repeat,           new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_CreateARepeatedRegion"),    ImagePath = new Uri("Images\\repeat.png", UriKind.Relative),                    ItemAltName = Resources.GetLocalizedString("CreateARepeatedRegion_Title") } },
            { Common.TopFieldType.EndRepeat,        new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_EndARepeatedRegion"),      ImagePath = new Uri("Images\\repeat.png", UriKind.Relative),                    ItemAltName = Resources.GetLocalizedString("EndARepeatedRegion_Title") } },
            { Common.TopFieldType.OtherInstruction,      new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_OtherInstruction"),        ImagePath = new Uri("Images\\InsertField.png", UriKind.Relative),               ItemAltName = Resources.GetLocalizedString("OtherInstruction_Title") } },
            { Common.TopFieldType.Ask,              new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_AskInstruction"),            ImagePath = new Uri("Images\\Ask.png", UriKind.Relative),                       ItemAltName = Resources.GetLocalizedString("AskInstruction_Title") } },
            { Common.TopFieldType.Language,         new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_LanguageInstruction"),      ImagePath = new Uri("Images\\Language.png", UriKind.Relative),                  ItemAltName = Resources.GetLocalizedString("LanguageInstruction_Title") } },
            { Common.TopFieldType.Assemble,         new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_AssembleInstruction"),      ImagePath = new Uri("Images\\Assemble.png", UriKind.Relative),                  ItemAltName = Resources.GetLocalizedString("AssembleInstruction_Title") } },
            { Common.TopFieldType.FormattingMarker,     new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_FormattingMarker"),         ImagePath = new Uri("Images\\AddFormattingMarkers.png", UriKind.Relative),      ItemAltName = Resources.GetLocalizedString("OPT_TOP_FormattingMarker_Title") } },
            { Common.TopFieldType.BeginListMarker,  new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_ListMarker"),               ImagePath = new Uri("Images\\AddListMarkers.png", UriKind.Relative),            ItemAltName = Resources.GetLocalizedString("OPT_TOP_ListMarker_Title") } },
            { Common.TopFieldType.ListSeparatorMarker,  new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_ListSeparatorMarker"),   ImagePath = new Uri("Images\\AddSeparatorMarkers.png", UriKind.Relative),       ItemAltName = Resources.GetLocalizedString("OPT_TOP_ListSeparatorMarker_Title") } },
            { Common.TopFieldType.EndMarker,        new OptionData() { ItemName = Resources.GetLocalizedString("OPT_EndMarker"),                    ImagePath = new Uri("Images\\EndMarker.png", UriKind.Relative),                 ItemAltName = Resources.GetLocalizedString("OPT_EndMarker") } },
            { Common.TopFieldType.Punctuation,new OptionData() { ItemName = Resources.GetLocalizedString("OPT_TOP_AddPunctuationMarker"),     ImagePath = new Uri("Images\\PunctField.png", UriKind.Relative),                ItemAltName = "" } },
        };

        /// <summary>
        /// The list of options in display order, holding twenty entries. Seven types appear with
        /// advanced false, and thirteen with advanced true, so a type such as Merge has two
        /// entries. UpdateAvailableTopFieldTypes filters this list; it never reads FieldTypeDataMap
        /// directly.
        /// </summary>
        private static readonly List<FieldTypeOptionListBoxItem> s_possibleFieldTypeOptions = new List<FieldTypeOptionListBoxItem>()
            {   new FieldTypeOptionListBoxItem(Common.TopFieldType.Merge,          advanced: false, groupName: FieldEditorLocResources.InsertingContent),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.ConditionalRegion,                advanced: false, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.ModifyConditionalRegion,  advanced: false, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.Repeat,            advanced: false, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.EndRepeat,         advanced: false, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.ListSeparatorMarker,      advanced: false, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.OtherInstruction,       advanced: false, groupName: FieldEditorLocResources.OtherOperations),

                new FieldTypeOptionListBoxItem(Common.TopFieldType.Merge,          advanced: true, groupName: FieldEditorLocResources.InsertingContent),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.ConditionalRegion,                advanced: true, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.ModifyConditionalRegion,  advanced: true, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.Repeat,            advanced: true, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.EndRepeat,         advanced: true, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.BeginListMarker,   advanced: true, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.ListSeparatorMarker,      advanced: true, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.FormattingMarker,      advanced: true, groupName: FieldEditorLocResources.RegionsAndRules),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.Ask,               advanced: true, groupName: FieldEditorLocResources.OtherOperations),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.Assemble,          advanced: true, groupName: FieldEditorLocResources.OtherOperations),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.Punctuation, advanced: true, groupName: FieldEditorLocResources.OtherOperations),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.Language,          advanced: true, groupName: FieldEditorLocResources.OtherOperations),
                new FieldTypeOptionListBoxItem(Common.TopFieldType.OtherInstruction,       advanced: true, groupName: FieldEditorLocResources.OtherOperations),
            };

        /// <summary>
        /// Runs after the static field initializers, which run in textual order, so
        /// FieldTypeDataMap is already filled when the loop reads it.
        /// </summary>
        static FieldEditorViewModel()
        {
            foreach (var item in s_possibleFieldTypeOptions)
            {
                // The indexer throws when an option has no key in FieldTypeDataMap, and type
                // initialization then fails, leaving the class unusable.
                var data = FieldTypeDataMap[item.Option];
                item.ItemName = data.ItemName;
                item.ImagePath = data.ImagePath;
                item.ItemAltName = data.ItemAltName;
            }
        }
        /// <summary>
        /// Builds the view model together with its whole tree of child editors. One
        /// FieldSpecification object serves as the decision tree for every child, and the new view
        /// model is handed to each child as monitor and notifier. Children are registered only when
        /// model is an ITextTemplateModel; for any other model the instance comes back with no
        /// child editors.
        /// </summary>
        public static FieldEditorViewModel Create(IAdvancedMergeFieldService advancedMergeFieldService, ITemplateModel model, IEditorComponentContext editorContext, IFieldEditorTemplateModel fieldEditorTemplateModel, IDialogService dialogService, EvmeDex.Platform.Views.Developer.Services.IMergeTextService mergeTextService, IEventAggregator eventAggregator, ITemplateTranslationService templateTranslationService, IComponentTranslationService componentTranslationService, ITestBrowserService testBrowserService)
        {
            // One scheduler provider serves this view model's throttled persistence stream and the
            // child editors that ask for one.
            var schedulerProvider = new SchedulerProvider();

            var fieldEditorRegistry = new FieldEditorRegistry();
            var fieldSpecComponentContext = new Developer.FieldEditorComponentContext(editorContext);
            // The single specification. Every property passed below (IfFieldSpec,
            // VariableFieldSpec, RepeatFieldSpec, InsertFieldSpec and the others) is read from it,
            // so all editors read and write the same state.
            var fieldDecisionTreeVMHelper = new FieldSpecification(fieldSpecComponentContext, fieldEditorRegistry);
            // The suggester receives the same registry object as the specification.
            var fieldSuggester = new FieldSuggester(fieldEditorTemplateModel, editorContext, fieldEditorRegistry, new SelectionValidator());
            var fieldEditorViewModel = new FieldEditorViewModel(fieldDecisionTreeVMHelper.TopFieldType,
                fieldEditorTemplateModel, editorContext, componentTranslationService, testBrowserService, fieldDecisionTreeVMHelper, fieldSuggester,
                dialogService, eventAggregator, new ResetFieldEditorFocusRequest(), schedulerProvider);
            IVariableFieldRepositoryHelper variableFieldRepositoryHelper = new VariableFieldRepositoryHelper(editorContext, eventAggregator);
            // Set through the private field after construction. Initialize awaits its
            // UpdateLinkedDialogsAsync, and the single-select, multi-select, multiple-choice and
            // plain variable editors below receive this same cache.
            fieldEditorViewModel._linkableDialogCache = new LinkableDialogsCache(variableFieldRepositoryHelper, eventAggregator);
            // One property object shared by the advanced merge props and every merge variable
            // editor below, so all of them see the same variable type choice.
            var variableTypeProperty = new FieldProperty<CompType>(CompType.expressionType, null, fieldDecisionTreeVMHelper, "VariableType");

            var advancedMergeFieldPropsVM = new AdvancedMergeFieldPropsVM(advancedMergeFieldService, fieldDecisionTreeVMHelper.VariableFieldSpec.VariableName, variableTypeProperty, editorContext,
                formatName: fieldDecisionTreeVMHelper.VariableFieldSpec.VariableFormat, listFormatName: fieldDecisionTreeVMHelper.VariableFieldSpec.MergeSelectionListFormat,
                unansweredText: fieldDecisionTreeVMHelper.UnansweredText, fontName: fieldDecisionTreeVMHelper.FontName, fieldWidth: fieldDecisionTreeVMHelper.FieldWidth, alignment: fieldDecisionTreeVMHelper.Alignment, fillCharacter: fieldDecisionTreeVMHelper.FillCharacter);
            // This selector is shared by both comparison editors, the one for conditional regions
            // and the one for else-if, as is computationParametersVM.
            var variableComponentNameSelectorVM = new VariableComponentNameSelectorVM(fieldDecisionTreeVMHelper.IfFieldSpec.VariableName,
                fieldDecisionTreeVMHelper.IfFieldSpec.VariableType, variableFieldRepositoryHelper, fieldEditorViewModel, eventAggregator, fieldEditorViewModel, schedulerProvider)
            {
                DefaultComputationReturnType = EvmeDex.Platform.Answers.ValType.Number,
                ValueMask = EvmeDex.Platform.Answers.ValueMask.Text | EvmeDex.Platform.Answers.ValueMask.Number | EvmeDex.Platform.Answers.ValueMask.Date | EvmeDex.Platform.Answers.ValueMask.TrueFalse | EvmeDex.Platform.Answers.ValueMask.MultipleChoice
            };

            // The as-cast yields null for models that are not text models, and that null skips
            // every registration below.
            var textModel = model as ITextTemplateModel;

            if (textModel != null)
            {
                // A single inserter is handed to most of the child editors below.
                var instructionInserter = new InstructionInserter(textModel);
                // One find/replace model for the computation parameters; the expression editor
                // later gets its own instance, expressionFindReplaceModel.
                IFindReplaceModel findReplaceModel = new FindReplaceModel(fieldEditorTemplateModel, fieldEditorViewModel, fieldEditorViewModel);

                var computationParametersVM = new ExpressionComputationParametersVM(fieldDecisionTreeVMHelper.IfFieldSpec, findReplaceModel, fieldDecisionTreeVMHelper, variableFieldRepositoryHelper,
                    fieldDecisionTreeVMHelper.VariableFieldSpec.VariableName, dialogService, eventAggregator);

                var comparisonEditor = new ComparisonEditorVM(fieldDecisionTreeVMHelper, editorContext,
                                                              fieldDecisionTreeVMHelper.IfFieldSpec.IfConditionType,
                                                              fieldDecisionTreeVMHelper.IfFieldSpec.Operator,
                                                              fieldDecisionTreeVMHelper.IfFieldSpec.CompareToValue,
                                                              variableComponentNameSelectorVM,
                                                              computationParametersVM, fieldDecisionTreeVMHelper.IfFieldSpec);

                // The IfFieldVM gets this composite editor, a warning view model and a script
                // context typed as Number, all bound to IfFieldSpec.Expression.
                var compositeExpressionEditorVM = new CompositeExpressionEditorVM(fieldDecisionTreeVMHelper.IfFieldSpec.IfConditionType, comparisonEditor,
                    fieldDecisionTreeVMHelper.IfFieldSpec.Expression, new IfExpressionWarningVM(fieldDecisionTreeVMHelper.IfFieldSpec.Expression, fieldEditorViewModel), editorContext, eventAggregator, dialogService,
                    new ScriptEditContext(editorContext, EvmeDex.Platform.Answers.ValType.Number, eventAggregator));

                // Each AdvancedCommonFieldPropsVM created from Comment and PreserveEmptyParagraph
                // wraps the same specification properties, even where the instances differ.
                var advancedCommonFieldPropsVM = new AdvancedCommonFieldPropsVM(fieldDecisionTreeVMHelper.Comment, fieldDecisionTreeVMHelper.PreserveEmptyParagraph);
                var ifFieldEditorVM = new IfFieldVM(fieldEditorViewModel, fieldEditorViewModel, fieldDecisionTreeVMHelper, fieldDecisionTreeVMHelper.IfFieldSpec,
                    fieldEditorTemplateModel, comparisonEditor, compositeExpressionEditorVM, advancedCommonFieldPropsVM,
                    fieldDecisionTreeVMHelper.IfFieldSpec.IfConditionType, fieldDecisionTreeVMHelper.IfFieldSpec.VariableType, instructionInserter,
                    fieldSuggester, eventAggregator);

                // -- Begin setup repeated sub-fields in a SplitterIfField
                var elseFieldCommonPropsVM = new AdvancedCommonFieldPropsVM(fieldDecisionTreeVMHelper.Comment, fieldDecisionTreeVMHelper.PreserveEmptyParagraph);

                // elseFieldCommonPropsVM goes to both the else editor and the else-if editor, so
                // these two share one common-props object.
                var elseFieldEditorVM = new ElseFieldEditorVM(fieldEditorTemplateModel, fieldDecisionTreeVMHelper.IfFieldSpec.IfFieldType, fieldDecisionTreeVMHelper, fieldEditorViewModel,
                instructionInserter, fieldDecisionTreeVMHelper, elseFieldCommonPropsVM, fieldEditorViewModel, eventAggregator);

                // A second comparison editor and composite expression editor serve the else-if
                // editor. They bind the same IfFieldSpec properties, selector and computation
                // parameters, but are separate instances from the ones given to IfFieldVM.
                var elseIfFieldComparisonEditor = new ComparisonEditorVM(fieldDecisionTreeVMHelper, editorContext,
                                                              fieldDecisionTreeVMHelper.IfFieldSpec.IfConditionType,
                                                              fieldDecisionTreeVMHelper.IfFieldSpec.Operator,
                                                              fieldDecisionTreeVMHelper.IfFieldSpec.CompareToValue,
                                                              variableComponentNameSelectorVM,
                                                              computationParametersVM, fieldDecisionTreeVMHelper.IfFieldSpec);

                var elseIfFieldCompositeExpressionEditorVM = new CompositeExpressionEditorVM(fieldDecisionTreeVMHelper.IfFieldSpec.IfConditionType, elseIfFieldComparisonEditor,
                    fieldDecisionTreeVMHelper.IfFieldSpec.Expression, new IfExpressionWarningVM(fieldDecisionTreeVMHelper.IfFieldSpec.Expression, fieldEditorViewModel), editorContext, eventAggregator, dialogService,
                    new ScriptEditContext(editorContext, EvmeDex.Platform.Answers.ValType.Number, eventAggregator));

                var elseIfFieldEditorVM = new ElseIfFieldEditorVM(fieldEditorTemplateModel, fieldDecisionTreeVMHelper.IfFieldSpec.IfConditionType,
                                                                  fieldDecisionTreeVMHelper.IfFieldSpec.IfFieldType,
                                                                  fieldDecisionTreeVMHelper.IfFieldSpec.Expression, fieldDecisionTreeVMHelper, fieldEditorViewModel,
                                                                  instructionInserter, fieldDecisionTreeVMHelper, elseFieldCommonPropsVM, elseIfFieldCompositeExpressionEditorVM, fieldEditorViewModel,
                fieldDecisionTreeVMHelper.IfFieldSpec, eventAggregator);

                var endIfFieldEditorCommonPropsVM = new AdvancedCommonFieldPropsVM(fieldDecisionTreeVMHelper.Comment, fieldDecisionTreeVMHelper.PreserveEmptyParagraph);

                // The end-if editor gets the top field type property itself, alongside the shared
                // suggester.
                var endIfFieldEditorVM = new EndIfFieldEditorVM(fieldEditorTemplateModel, fieldEditorViewModel, endIfFieldEditorCommonPropsVM, fieldDecisionTreeVMHelper, fieldEditorViewModel, fieldSuggester,
                                                                fieldDecisionTreeVMHelper.TopFieldType, eventAggregator);

                // The splitter is registered under ModifyConditionalRegion and routes to its else,
                // else-if and end-if editors, keyed by IfFieldTypes.
                var ConditionalRegionSplitterVM = new ConditionalRegionSplitterVM(fieldDecisionTreeVMHelper.IfFieldSpec.IfFieldType, fieldDecisionTreeVMHelper.IfFieldSpec,
                    fieldEditorViewModel, fieldDecisionTreeVMHelper, fieldSuggester, fieldDecisionTreeVMHelper, eventAggregator);

                // Registrations are keyed, so adding the same key twice would depend on the
                // unshown AddChildFieldEditor; each key is used once here.
                ConditionalRegionSplitterVM.AddChildFieldEditor(IfFieldTypes.Else, elseFieldEditorVM);
                ConditionalRegionSplitterVM.AddChildFieldEditor(IfFieldTypes.ElseIf, elseIfFieldEditorVM);
                ConditionalRegionSplitterVM.AddChildFieldEditor(IfFieldTypes.EndIf, endIfFieldEditorVM);

                // -- End setup repeated sub-fields in a SplitterIfField

                //repeat
                var repeatFieldFieldVM = RepeatFieldVM.Create(new RepeatFieldModelHelper(textModel), editorContext, fieldDecisionTreeVMHelper.RepeatFieldSpec, eventAggregator, fieldEditorViewModel);

                //EndRepeat
                var endRepeatFieldVM = EndRepeatFieldVM.Create(fieldEditorTemplateModel, fieldDecisionTreeVMHelper.RepeatFieldSpec, fieldEditorViewModel, instructionInserter, eventAggregator);

                // Reads Comment and PreserveEmptyParagraph from VariableFieldSpec.FieldSpec rather
                // than from the specification's top-level properties. It is shared by the ask,
                // assemble, insert, insert-image and language editors.
                IAdvancedCommonFieldPropsVM advancedCommonFieldProps = new AdvancedCommonFieldPropsVM(fieldDecisionTreeVMHelper.VariableFieldSpec.FieldSpec.Comment, fieldDecisionTreeVMHelper.VariableFieldSpec.FieldSpec.PreserveEmptyParagraph);

                //ask
                var askFieldVM = AskFieldVM.Create(fieldDecisionTreeVMHelper.AskFieldSpec.ComponentName, instructionInserter, fieldEditorTemplateModel, advancedCommonFieldProps, fieldDecisionTreeVMHelper, variableFieldRepositoryHelper, fieldEditorViewModel, eventAggregator, fieldEditorViewModel);

                //assemble
                var assembleFieldVM = AssembleFieldVM.Create(editorContext.WorkspaceFolderPath, fieldDecisionTreeVMHelper.AssembleFieldSpec.SuppressInterview, fieldDecisionTreeVMHelper.AssembleFieldSpec.FileName,
                    fieldEditorTemplateModel, templateTranslationService, textModel.GetAllowedInsertTemplateTypes(), instructionInserter, fieldDecisionTreeVMHelper, advancedCommonFieldProps, eventAggregator, fieldEditorViewModel, fieldEditorViewModel,
                    fieldDecisionTreeVMHelper.AssembleFieldSpec.KeepRepeatContext);

                //insert fields
                var templateSelectorVM = new TemplateSelectorVM(
                    new TemplateSelectorModel(templateTranslationService, editorContext.WorkspaceFolderPath, textModel.GetAllowedInsertTemplateTypes()),
                    eventAggregator, fieldDecisionTreeVMHelper.InsertFieldSpec.FileName, fieldEditorViewModel);
                var insertFieldVM = new InsertFieldVM(fieldDecisionTreeVMHelper.InsertFieldSpec.KeepHeader, fieldDecisionTreeVMHelper.InsertFieldSpec.KeepFooter,
                                                      templateSelectorVM, instructionInserter, fieldEditorTemplateModel, fieldDecisionTreeVMHelper, advancedCommonFieldProps,
                                                      fieldEditorViewModel, fieldEditorViewModel, eventAggregator);

                // The file manager is used only by the insert-image editor.
                var fileManager = new Utility.FileManager();

                //insert image fields
                var insertImageFieldVM = new InsertImageFieldVM(fieldDecisionTreeVMHelper.InsertFieldSpec.FileName, fieldEditorTemplateModel, fieldDecisionTreeVMHelper,
                                                                instructionInserter, advancedCommonFieldProps, fieldEditorViewModel, fileManager, fieldDecisionTreeVMHelper,
                                                                fieldEditorViewModel, schedulerProvider, eventAggregator);

                //instruction
                var expressionFindReplaceModel = new FindReplaceModel(fieldEditorTemplateModel, fieldEditorViewModel, fieldEditorViewModel);
                // Two separate common-props objects: instructionFieldEditorCommonFieldProps goes
                // to the expression editor and formatStatementCommonFieldProps to the instruction
                // editor. Both are bound to the same Comment and PreserveEmptyParagraph
                // properties.
                var instructionFieldEditorCommonFieldProps = new AdvancedCommonFieldPropsVM(fieldDecisionTreeVMHelper.Comment, fieldDecisionTreeVMHelper.PreserveEmptyParagraph);
                // One field reader is shared by the instruction editor and the expression editor.
                var fieldReader = new FieldReader(fieldSpecComponentContext);
                var formatStatementCommonFieldProps = new AdvancedCommonFieldPropsVM(fieldDecisionTreeVMHelper.Comment, fieldDecisionTreeVMHelper.PreserveEmptyParagraph);
                var instructionFieldVM = new InstructionFieldVM(fieldDecisionTreeVMHelper.Statement, fieldEditorTemplateModel, fieldReader, formatStatementCommonFieldProps, fieldEditorViewModel, eventAggregator);

                //language
                var languageFieldVM = new LanguageFieldVM(fieldDecisionTreeVMHelper.Language, fieldDecisionTreeVMHelper.ThousandsSeparator, fieldDecisionTreeVMHelper.DecimalSeparator, advancedCommonFieldProps, fieldEditorTemplateModel,
                             fieldDecisionTreeVMHelper, instructionInserter, fieldEditorViewModel, fieldEditorViewModel, eventAggregator);
                //format marker
                var formatMarkerFieldVM = new FormatMarkerFieldVM(fieldEditorViewModel, fieldEditorTemplateModel, instructionInserter, fieldDecisionTreeVMHelper, fieldDecisionTreeVMHelper.MarkerFieldSpec.MarkerFieldType,
                                                                  fieldDecisionTreeVMHelper.MarkerFieldSpec.FontSizeChangeDirection, fieldDecisionTreeVMHelper.MarkerFieldSpec.FontSizePercentChange, fieldDecisionTreeVMHelper.MarkerFieldSpec.WebLink, fieldEditorViewModel, eventAggregator);

                var endMarkerFieldEditorVM = new EndMarkerFieldVM(fieldDecisionTreeVMHelper.EndMarkerFieldSpec.EndMarkerFieldType, eventAggregator);

                var beginListMarkerFieldVM = new BeginListMarkerFieldVM(fieldDecisionTreeVMHelper.BeginListMarkerFormat, variableFieldRepositoryHelper, fieldEditorTemplateModel, instructionInserter, fieldDecisionTreeVMHelper, fieldEditorViewModel, eventAggregator, fieldEditorViewModel);
                var listSeparatorMarkerFieldVM = new ListSeparatorMarkerFieldVM(fieldEditorTemplateModel, instructionInserter, fieldDecisionTreeVMHelper, fieldEditorViewModel, fieldEditorViewModel, eventAggregator);

                var punctuationEditorVM = new PunctuationMarkerFieldVM(fieldEditorViewModel, fieldEditorTemplateModel, instructionInserter,
                                                                  fieldDecisionTreeVMHelper, fieldDecisionTreeVMHelper.PunctuationMarkerFieldSpec.PunctuationMarkerFieldType, fieldEditorViewModel, eventAggregator);

                // The merge editor routes by ExpressionValueFieldType. The same variableEditorVM
                // is registered for text, number, true/false, date and image types. Single-select,
                // multi-select, multiple-choice, computation and expression types get their own
                // editors, while insert-template and insert-image reuse insertFieldVM and
                // insertImageFieldVM.
                var mergeFieldSelectorVM = new MergeFieldEditorVM(fieldDecisionTreeVMHelper.MergeValueFieldType, variableTypeProperty, fieldEditorViewModel, fieldDecisionTreeVMHelper.VariableFieldSpec, eventAggregator);
                var variableEditorVM = VariableFieldEditorVM.Create(variableFieldRepositoryHelper, fieldEditorTemplateModel, eventAggregator,
                        fieldDecisionTreeVMHelper, fieldEditorViewModel, variableTypeProperty, fieldEditorViewModel._linkableDialogCache, advancedMergeFieldPropsVM);
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.textVarType, variableEditorVM);
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.numberVarType, variableEditorVM);
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.trueFalseVarType, variableEditorVM);
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.dateVarType, variableEditorVM);
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.singleSelectVarType, SingleSelectVariableFieldEditorVM.Create(dialogService, editorContext, schedulerProvider, componentTranslationService, fieldEditorTemplateModel,
                        eventAggregator, fieldDecisionTreeVMHelper, fieldEditorViewModel, variableTypeProperty, fieldEditorViewModel._linkableDialogCache, advancedMergeFieldPropsVM));
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.multiSelectVarType, MultiSelectVariableFieldVM.Create(editorContext, schedulerProvider, fieldEditorTemplateModel,
                        dialogService, eventAggregator, fieldDecisionTreeVMHelper, fieldEditorViewModel, variableTypeProperty, fieldEditorViewModel._linkableDialogCache, advancedMergeFieldPropsVM));
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.imageVarType, variableEditorVM);
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.multChoiceVarType, MCVariableFieldEditorVM.Create(editorContext, componentTranslationService, fieldEditorTemplateModel,
                        dialogService, mergeTextService, eventAggregator, fieldDecisionTreeVMHelper, fieldEditorViewModel, variableTypeProperty, fieldEditorViewModel._linkableDialogCache, advancedMergeFieldPropsVM));
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.compVarType, ComputationFieldEditorVM.Create(variableFieldRepositoryHelper, dialogService, fieldEditorTemplateModel, eventAggregator,
                        fieldDecisionTreeVMHelper, fieldEditorViewModel, variableTypeProperty, advancedMergeFieldPropsVM));
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.expressionType, new ExpressionFieldEditorVM(fieldDecisionTreeVMHelper.Statement,
                        fieldDecisionTreeVMHelper.FormatName, fieldDecisionTreeVMHelper.MergeTextComponentName, fieldDecisionTreeVMHelper.PreserveEmptyParagraph,
                        fieldDecisionTreeVMHelper.Comment, fieldDecisionTreeVMHelper, fieldEditorTemplateModel, fieldEditorViewModel, fieldEditorViewModel, advancedMergeFieldPropsVM,
                        expressionFindReplaceModel, fieldReader, instructionFieldEditorCommonFieldProps, eventAggregator));
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.insertTemplateType, insertFieldVM);
                mergeFieldSelectorVM.AddChildFieldEditor(ExpressionValueFieldType.insertImageType, insertImageFieldVM);

                // Fourteen top field types are registered, one editor each, matching the fourteen
                // keys of FieldTypeDataMap.
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.Merge, mergeFieldSelectorVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.ConditionalRegion, ifFieldEditorVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.ModifyConditionalRegion, ConditionalRegionSplitterVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.Repeat, repeatFieldFieldVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.EndRepeat, endRepeatFieldVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.OtherInstruction, instructionFieldVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.Ask, askFieldVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.Language, languageFieldVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.Assemble, assembleFieldVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.FormattingMarker, formatMarkerFieldVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.BeginListMarker, beginListMarkerFieldVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.ListSeparatorMarker, listSeparatorMarkerFieldVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.EndMarker, endMarkerFieldEditorVM);
                fieldEditorViewModel.AddChildFieldEditor(Common.TopFieldType.Punctuation, punctuationEditorVM);
            }

            return fieldEditorViewModel;
        }

        /// <summary>
        /// Starts true. The setter raises PropertyChanged and IsSelectionEmptyChanged only when the
        /// value actually changes.
        /// </summary>
        private bool _isSelectionEmpty = true;
        public bool IsSelectionEmpty
        {
            get
            {
                return _isSelectionEmpty;
            }
            set
            {
                if (value != _isSelectionEmpty)
                {
                    _isSelectionEmpty = value;
                    RaisePropertyChanged(nameof(IsSelectionEmpty));
                    RaiseIsSelectionEmptyChanged();
                }
            }
        }
        /// <summary>
        /// Raised from the IsSelectionEmpty setter after the property-changed notification.
        /// </summary>
        public event EventHandler IsSelectionEmptyChanged;

        private void RaiseIsSelectionEmptyChanged()
        {
            if (IsSelectionEmptyChanged != null)
            {
                IsSelectionEmptyChanged(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// Created in the constructor from the template model; UpdateSelectionProperties refreshes
        /// its buttons for the selected field.
        /// </summary>
        public NavigateFieldsVM NavigateFields { get; }

        /// <summary>
        /// Starts empty, so HasError stays false until ErrorText is set to some other text.
        /// </summary>
        private string _errorText = "";

        /// <summary>
        /// Stores the collaborators and assigns the specification to both _fieldSpec and
        /// AutoChoose. Field properties are not loaded here; Initialize does that through
        /// OnNavigation.
        /// </summary>
        public FieldEditorViewModel(FieldEditor.DataBinding.IFieldProperty<TopFieldType> topFieldType, IFieldEditorTemplateModel model, IEditorComponentContext context, IComponentTranslationService componentTranslationService, 
            ITestBrowserService testBrowserService, IFieldSpecification fieldSpec, IFieldSuggester fieldSuggester, IDialogService dialogService, IEventAggregator eventAggregator,
            IResetFieldEditorFocusRequest resetFieldEditorFocusRequest, ISchedulerProvider schedulerProvider)
            : base(topFieldType, eventAggregator)
        {
            TopFieldType = topFieldType;
            _model = model;
            _context = context;
            _componentTranslationService = componentTranslationService;
            _testBrowserService = testBrowserService;
            _fieldSpec = fieldSpec;
            AutoChoose = fieldSpec;
            _fieldSuggester = fieldSuggester;
            _dialogService = dialogService;
            ResetFieldEditorFocusRequest = resetFieldEditorFocusRequest;
            // Commands must exist before UpdateSelectionProperties runs, because it sets
            // IsSelectionInField and that setter calls RaiseCanExecuteChanged on
            // ClearAllChoicesCommand and UpdateFieldCommand. NavigateFields must exist too, since
            // the same method updates its buttons.
            CreateCommands();
            NavigateFields = new NavigateFieldsVM(model);
            MessageBoxRequest = new MessageBoxRequest();
            UpdateSelectionProperties();
            // Subscribed last, so the constructor's own selection read raises no handler in this
            // class.
            SubscribeToEvents(schedulerProvider);
        }

        /// <summary>
        /// Undo, redo and delete are enabled only while the model is writable. Those predicates are
        /// re-queried when Model_IsReadOnlyChanged raises CanExecuteChanged. UpdateField requires
        /// the selection to be inside a field, and the IsSelectionInField setter refreshes it.
        /// </summary>
        private void CreateCommands()
        {
            ClearAllChoicesCommand = new DelegateCommand(ClearAllChoices,
                                                         CanClearAllChoices);

            UndoWordCommand = new DelegateCommand(UndoWord,
                                                  () => { return !IsReadOnly; } );

            RedoWordCommand = new DelegateCommand(RedoWord, 
                                                  () => { return !IsReadOnly; } );

            SaveTemplateCommand = new FieldEditorVSTOSafeCommand(SaveTemplate,
                                                   () => { return true; });

            DeleteFieldCommand = new DelegateCommand(DeleteField,
                                                     () => { return !IsReadOnly; });

            NavigateToTemplateCommand = new DelegateCommand(NavigateToTemplate);

            UpdateFieldCommand = new DelegateCommand(UpdateField, () => IsSelectionInField);
        }

        /// <summary>
        /// Unsubscribes first, while _fieldSpec and TopFieldType are still set, because
        /// UnsubscribeFromEvents removes handlers from both. The backing field _topFieldType is
        /// cleared directly, which raises no property-changed notification.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UnsubscribeFromEvents();

            _fieldSpec = null;
            AutoChoose = null;
            _topFieldType = null;
            ChildFieldEditorNodes.Clear();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the throttled persistence stream first, then handlers on the template model, the
        /// top field type, the specification and the component context.
        /// </summary>
        private void SubscribeToEvents(ISchedulerProvider schedulerProvider)
        {
            SubscribeToFieldChangeEvents(schedulerProvider);
            _model.SelectionChanged += _tplModel_SelectionChanged;
            _model.EndProgrammaticSelChanges += _tplModel_EndProgrammaticSelChanges;
            _model.ExceptionThrown += ExceptionThrownHandler;
            _model.OnNotifyUser += _model_OnNotifyUser;
            TopFieldType.AddResolvedChoiceChangedHandler(TopFieldType_ResolvedChoiceChanged);
            _fieldSpec.AvailableTopFieldTypesChanged += DecisionTree_AvailableTopFieldTypesChanged;
            // The anonymous handler re-evaluates CanClearAllChoices whenever the specification
            // reports a choice change.
            _fieldSpec.OnChoiceChanged += delegate { ClearAllChoicesCommand.RaiseCanExecuteChanged(); };
            _model.FieldDisplayModified += model_FieldDisplayModified;
            _model.BeforeSave += BeforeSave;
            _model.FieldReplaced += Model_FieldReplaced;
            _model.IsReadOnlyChanged += Model_IsReadOnlyChanged;
            _context.ComponentCollectionChanged += _context_ComponentCollectionChanged;
        }

        /// <summary>
        /// The null checks let this run after Dispose has begun clearing references. The last line
        /// drops every outside subscriber to IsSelectionInFieldChanged.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            _model.SelectionChanged -= _tplModel_SelectionChanged;
            _model.EndProgrammaticSelChanges -= _tplModel_EndProgrammaticSelChanges;
            _model.ExceptionThrown -= ExceptionThrownHandler;
            _model.OnNotifyUser -= _model_OnNotifyUser;
            TopFieldType?.RemoveResolvedChoiceChangedHandler(TopFieldType_ResolvedChoiceChanged);

            if (_fieldSpec != null)
            {
                _fieldSpec.AvailableTopFieldTypesChanged -= DecisionTree_AvailableTopFieldTypesChanged;
            }
            _model.FieldDisplayModified -= model_FieldDisplayModified;
            _model.BeforeSave -= BeforeSave;
            _model.FieldReplaced -= Model_FieldReplaced;
            _model.IsReadOnlyChanged -= Model_IsReadOnlyChanged;
            _context.ComponentCollectionChanged -= _context_ComponentCollectionChanged;
            IsSelectionInFieldChanged = null;
        }

        /// <summary>
        /// Re-queries the read-only command predicates and tells bindings that IsReadOnly changed.
        /// When the selection is outside a field, suggestions are recomputed and the dirty bit is
        /// cleared.
        /// </summary>
        private void Model_IsReadOnlyChanged(object sender, System.EventArgs e)
        {
            UndoWordCommand.RaiseCanExecuteChanged();
            RedoWordCommand.RaiseCanExecuteChanged();
            SaveTemplateCommand.RaiseCanExecuteChanged();
            DeleteFieldCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged("IsReadOnly");

            if (!IsSelectionInField)
            {
                UpdateFieldSuggestions(DirtyBitAction.Clear);
            }
        }

        /// <summary>
        /// Shows model notifications as a plain message box through the dispatcher-posted path.
        /// </summary>
        private void _model_OnNotifyUser(object sender, EventArgs.NotificationEventArgs e)
        {
            RaiseNotificationRequest(FieldEditorLocResources.ErrorTitle, e.Message);
        }

        /// <summary>
        /// Converts the specification's WriteablePropertyResolvedChoiceChanged into an observable;
        /// the adapter lambda drops the sender so each value is only the event args. Throttle waits
        /// on the thread-pool scheduler until no event has arrived for the configured delay, then
        /// passes on only the last one. ObserveOn moves it to the dispatcher. For example, three
        /// edits within the delay produce one call to OnWriteablePropertyResolvedChoiceChanged,
        /// carrying the third edit's args.
        /// </summary>
        private void SubscribeToFieldChangeEvents(ISchedulerProvider schedulerProvider)
        {
            _subscriptionToEventsDemandingFieldPersistence = Observable
                .FromEvent<WriteablePropertyResolvedChoiceChangedHandler, EventArgs.WriteablePropertyResolvedChoiceChangedEventArgs>(
                    handler => (sender, e) => handler(e),
                    fieldChangeHandler => _fieldSpec.WriteablePropertyResolvedChoiceChanged += fieldChangeHandler,
                    fieldChangeHandler => _fieldSpec.WriteablePropertyResolvedChoiceChanged -= fieldChangeHandler
                )
                .Throttle(TimeSpan.FromMilliseconds(FieldEditorConstants.FIELD_PERSISTENCE_THROTTLE_DELAY), schedulerProvider.ThreadPool)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(OnWriteablePropertyResolvedChoiceChanged);
        }

        /// <summary>
        /// Order matters: linked dialogs are refreshed and awaited first, then the suggester resets
        /// the available types on the specification, OnNavigation loads the field under the
        /// selection, and only then is the option list rebuilt from the resulting available types.
        /// </summary>
        public override async Task Initialize()
        {
            if (_linkableDialogCache != null) await _linkableDialogCache.UpdateLinkedDialogsAsync();

            _fieldSuggester.ResetAvailableFieldTypes(_fieldSpec);

            OnNavigation();
            UpdateAvailableTopFieldTypes();

            await base.Initialize();
        }

        /// <summary>
        /// Keeps _curField pointing at the replacement, so later persists and reloads target the
        /// field now in the document. The comparison uses ==.
        /// </summary>
        private void Model_FieldReplaced(object sender, EventArgs.FieldReplacedEventArgs e)
        {
            if (_curField == e.OldField)
            {
                _curField = e.NewField;
            }
        }

        /// <summary>
        /// Writes the current field into the document before saving, but only when one is loaded
        /// and the specification is dirty.
        /// </summary>
        private void BeforeSave(object sender, Common.Interfaces.IBeforeSaveEventArgs args)
        {
           if (_curField == null || !_fieldSpec.IsDirty) return;

            PersistField(_curField);
        }

        /// <summary>
        /// Runs on the dispatcher after throttling. Changes raised while a new field is being
        /// loaded are skipped, so loading a field never writes it straight back. Nothing happens
        /// outside a field.
        /// </summary>
        private void OnWriteablePropertyResolvedChoiceChanged(EventArgs.WriteablePropertyResolvedChoiceChangedEventArgs obj)
        {
            if (obj.IsLoadingNewField)
                return;

            if (_curField == null)
                return;

            try
            {
                // Exceptions are reported here, because nothing else observes the Rx subscriber's
                // call.
                PersistField(_curField);
            }
            catch (Exception ex)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }

        // PersistField may result in calling AllFieldPropertiesLoaded which will result in the clearing of the user's field settings
        // This field and method are needed to break out of that cycle
        private bool _persistingField = false;

        /// <summary>
        /// Re-entry guard: a nested call during a persist is ignored. The flag is reset even when
        /// base.PersistField throws, so a failed persist does not skip the later ones.
        /// </summary>
        public override void PersistField(Field field)
        {
            // The flag is a plain bool; the throttled path reaches this method on the dispatcher
            // through ObserveOn, and the other callers are UI handlers.
            if (_persistingField)
                return;

            _persistingField = true;
            try
            {
                base.PersistField(field);
            }
            finally
            {
                _persistingField = false;
            }
        }

        #region ClearAllChoices

        /// <summary>
        /// Enabled by CanClearAllChoices.
        /// </summary>
        public DelegateCommand ClearAllChoicesCommand { get; private set; }

        /// <summary>
        /// async void, so exceptions from the awaited clear are caught here and shown. The focus
        /// reset is requested only after a successful clear.
        /// </summary>
        private async void ClearAllChoices()
        {
            try
            {
                await OnClearAllChoices();

                ResetFieldEditorFocusRequest.Raise();
            }
            catch (Exception ex)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }

        /// <summary>
        /// True only when the selection is outside a field, the view model is not disposed (the
        /// specification is not null), and the specification holds at least one non-default choice.
        /// </summary>
        private bool CanClearAllChoices()
        {
            return !IsSelectionInField && _fieldSpec != null && _fieldSpec.HasNonDefaultChoice();
        }

        #endregion

        #region UndoWord

        public DelegateCommand UndoWordCommand { get; private set; }

        /// <summary>
        /// Undo and redo go straight to the model. A failure shows the exception dialog instead of
        /// reaching the command infrastructure.
        /// </summary>
        private void UndoWord()
        {
            try
            {
                _model.Undo();
            }
            catch (Exception ex)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }

        #endregion //UndoWord

        #region RedoWord

        public DelegateCommand RedoWordCommand { get; private set; }

        private void RedoWord()
        {
            try
            {
                _model.Redo();
            }
            catch (Exception ex)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }
        #endregion //RedoWord

        /// <summary>
        /// Its can-execute predicate always returns true, so read-only state does not disable
        /// saving.
        /// </summary>
        public FieldEditorVSTOSafeCommand SaveTemplateCommand { get; private set; }

        /// <summary>
        /// Failures inside the awaited save are caught and shown like the other command errors.
        /// </summary>
        private async Task SaveTemplate()
        {
            try
            {
                await _model.SaveTemplateAsync();
            }
            catch (Exception ex)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }

        #region DeleteField

        public DelegateCommand DeleteFieldCommand { get; private set; }

        private void DeleteField()
        {
            try
            {
                DeleteFieldInUndoGroup();
            }
            catch (Exception ex)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }

        /// <summary>
        /// Deletes the selected field inside a named undo group, so one undo restores it. Without a
        /// selected field it does nothing and opens no group.
        /// </summary>
        private void DeleteFieldInUndoGroup()
        {
            bool undoGroupStarted = false;

            try
            {
                var field = _model.SelectedField;

                if (field != null)
                {
                    _model.BeginUndoGroup("Delete field");
                    // Set only after BeginUndoGroup returns, so the finally block closes a group
                    // only when one was opened. If DeleteField throws, the group is still closed
                    // and the exception goes up to DeleteField, which shows it.
                    undoGroupStarted = true;

                    _model.DeleteField(field);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (undoGroupStarted)
                {
                    _model.EndUndoGroup();
                }
            }
        }
        #endregion // DeleteField

        #region NavigateToTemplateCommand
        public DelegateCommand NavigateToTemplateCommand { get; private set; }

        /// <summary>
        /// Moves keyboard focus back to the document through the model.
        /// </summary>
        private void NavigateToTemplate()
        {
            _model.SetFocusToDoc();
        }
        #endregion // NavigateToTemplateCommand

        public DelegateCommand UpdateFieldCommand { get; private set; }
        /// <summary>
        /// Writes the loaded field back to the document and then rechecks whether its appearance is
        /// inconsistent. The command is enabled only while the selection is inside a field.
        /// </summary>
        private void UpdateField()
        {
            PersistField(_curField);
            HasInconsistentFieldAppearance = _model.HasInconsistentFieldAppearance();
        }

        /// <summary>
        /// The view listens to this request; RaiseNotificationRequest raises it with the message
        /// text.
        /// </summary>
        public MessageBoxRequest MessageBoxRequest { get; private set; }

        /// <summary>
        /// ExceptionObject is typed as object, so an event that carries no Exception is ignored.
        /// </summary>
        private void ExceptionThrownHandler(object sender, System.UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;

            if (ex != null)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }

        // ISelectionMonitor
        public void RaiseNotificationRequestOfException(Exception ex)
        {
            // Logs the exception, then shows the localized unexpected-exception dialog whose
            // detail text is the message and stack trace on separate lines. The result callback is
            // empty, so closing the dialog triggers nothing.
            Logger.Log.Exception(ex);

            var exDetail = new StringBuilder();
            exDetail.AppendLine(ex.Message);
            exDetail.AppendLine(ex.StackTrace);

            var request = new MessageBoxInteractionRequest(FieldEditorLocResources.UnexpectedException, FieldEditorLocResources.UnhandledException, exDetail.ToString());

            _dialogService.ShowNotification("MessageBoxView", request, r => { });
        }

        /// <summary>
        /// Posts the message onto the calling thread's dispatcher queue, so it appears after the
        /// current call stack unwinds. Only content is placed in the request, with no icon.
        /// </summary>
        public void RaiseNotificationRequest(string title, string content)
        {
            // Needed to post this to the queue instead of directly raising the notification request because
            // exceptions were saying user wanted to cancel rather than delete a field which clearly did not happen.
            // THis decouples it from the exception stack.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                MessageBoxRequest.Raise(new MessageBoxRequestContext(content) { Image = MessageBoxImage.None }, null);
            }));
        }

        #region "ISelectionMonitor"

        /// <summary>
        /// Backing field for TopFieldType; the constructor assigns it, and Dispose clears it.
        /// </summary>
        private FieldEditor.DataBinding.IFieldProperty<TopFieldType> _topFieldType;

        /// <summary>
        /// The specification's top field type property. ResolvedChoiceChanged on it runs
        /// OnChoiceChanged.
        /// </summary>
        public FieldEditor.DataBinding.IFieldProperty<TopFieldType> TopFieldType
        {
            get { return _topFieldType; }
            set
            {
                if (value != _topFieldType)
                {
                    _topFieldType = value;

                    RaisePropertyChanged(nameof(TopFieldType));
                }
            }
        }

        /// <summary>
        /// Each read asks the model for the whole selection, so reading SelectionStart and then
        /// SelectionEnd makes two model calls.
        /// </summary>
        public int SelectionStart
        {
            get
            {
                int start, end;
                _model.GetSelection(out start, out end);

                return start;
            }
        }

        public int SelectionEnd
        {
            get
            {
                int start, end;
                _model.GetSelection(out start, out end);

                return end;
            }
        }

        private bool _isBusy;
        /// <summary>
        /// Unlike most setters here, this one raises PropertyChanged on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Read live from the model with no cached copy; Model_IsReadOnlyChanged raises the change
        /// notification.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _model.IsReadOnly;
            }
        }

        private IAutoChoose _autoChoose;
        /// <summary>
        /// The constructor sets this to the specification, and Dispose sets it to null. It raises a
        /// change only when the reference differs.
        /// </summary>
        public IAutoChoose AutoChoose
        {
            get
            {
                return _autoChoose;
            }
            set
            {
                if (value != _autoChoose)
                {
                    _autoChoose = value;

                    RaisePropertyChanged(nameof(AutoChoose));
                }
            }
        }

        private bool _isSelectionInField; //false by default
        /// <summary>
        /// Refreshes ClearAllChoicesCommand and UpdateFieldCommand on each change, because both
        /// predicates read this value.
        /// </summary>
        public bool IsSelectionInField
        {
            get
            {
                return _isSelectionInField;
            }
            set
            {
                if (value != _isSelectionInField)
                {
                    _isSelectionInField = value;
                    RaisePropertyChanged(nameof(IsSelectionInField));
                    RaiseIsSelectionInFieldChanged();
                    ClearAllChoicesCommand.RaiseCanExecuteChanged();
                    UpdateFieldCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public event EventHandler IsSelectionInFieldChanged;
        /// <summary>
        /// Set by UpdateSelectionProperties and by ReplaceField; it can differ from _curField
        /// between those updates.
        /// </summary>
        public Field SelectedField { get; set; }
        /// <summary>
        /// Holds RemainingOutsideField only during OnNavigationOutsideField and None otherwise, so
        /// code called from there can tell why it runs.
        /// </summary>
        public NavigationType CurrentNavigationType { get; private set; }

        private void RaiseIsSelectionInFieldChanged()
        {
            if (IsSelectionInFieldChanged != null)
            {
                IsSelectionInFieldChanged(this, new System.EventArgs());
            }
        }

        private bool _hasError;
        /// <summary>
        /// Setting it also sets HasError to whether the text is non-empty, before the ErrorText
        /// notification. For example, setting an error message makes HasError true, which makes
        /// UpdateCurrentPanel skip its Update call.
        /// </summary>
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                if (value != _errorText)
                {
                    _errorText = value;
                    HasError = _errorText != string.Empty;
                    RaisePropertyChanged(nameof(ErrorText));
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, including the one ErrorText makes.
        /// </summary>
        public bool HasError
        {
            get
            {
                return _hasError;
            }
            set
            {
                _hasError = value;
                RaisePropertyChanged(nameof(HasError));
            }
        }

        /// <summary>
        /// Rebuilds the list by testing each master entry against the specification's flags value.
        /// If the available types were Merge and Ask, the list gets Merge with advanced false,
        /// Merge with advanced true and Ask with advanced true: three items in master-list order,
        /// each a new item built from the master entry.
        /// </summary>
        private void UpdateAvailableTopFieldTypes()
        {
            var topFieldTypes = _fieldSpec.AvailableTopFieldTypes;

            AvailableTopFieldTypes.Clear();

            foreach (var option in s_possibleFieldTypeOptions)
            {
                if (topFieldTypes.HasFlag(option.Option))
                {
                    AvailableTopFieldTypes.Add(new FieldTypeOptionListBoxItem(option));
                }
            }
        }

        // Key used for registry
        public string AdvancedRegistryKey
        {
            get
            {
                return "Top level options expanded";
            }
        }

        /// <summary>
        /// Raised after ClearAllChoices succeeds.
        /// </summary>
        public IResetFieldEditorFocusRequest ResetFieldEditorFocusRequest { get; set; }

        private bool _hasInconsistentFieldAppearance;
        /// <summary>
        /// Refreshed by UpdateSelectionProperties and UpdateField from the model's check; a change
        /// is raised only when the value differs.
        /// </summary>
        public bool HasInconsistentFieldAppearance
        {
            get
            {
                return _hasInconsistentFieldAppearance;
            }

            set
            {
                if (_hasInconsistentFieldAppearance != value)
                {
                    _hasInconsistentFieldAppearance = value;
                    RaisePropertyChanged(nameof(HasInconsistentFieldAppearance));
                }
            }
        }

        /// <summary>
        /// Reloads the current field's properties when the component collection changes. Nothing
        /// happens outside a field.
        /// </summary>
        private void _context_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e)
        {
            // throttled changes will notify us when their change is done, so skip the throttled version while that's in progress
            // as we don't want to trigger the autochoose event multiple times
            var isThrottledChange = e.Tags.Any(t => t is ThrottledChangeTag);

            if (_curField != null && !isThrottledChange)
                OnEventRequiringFieldPropertiesLoaded(_curField);
        }

        /// <summary>
        /// The model raises this when programmatic selection changes end; the handler is async
        /// void, so failures are caught and shown here.
        /// </summary>
        private async void _tplModel_EndProgrammaticSelChanges(object sender, System.EventArgs e)
        {
            try
            {
                 await DispatchNavigationFromUnknownPositionAsync();
            }
            catch (Exception ex)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }

        /// <summary>
        /// Ordinary selection changes go through the synchronous dispatcher, and any exception
        /// shows the dialog.
        /// </summary>
        private void _tplModel_SelectionChanged(object sender, System.EventArgs e)
        {
            try
            {
                DispatchNavigation();
            }
            catch (Exception ex)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }

        /// <summary>
        /// Called from Initialize. It uses the dispatcher that ignores movement inside the same
        /// field.
        /// </summary>
        public void OnNavigation()
        {
            try
            {
                DispatchNavigationAsync();
            }
            catch (Exception ex)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }

        /// <summary>
        /// Takes the model's selection as the new current field without exit handling, so the
        /// previous field is neither persisted nor cleared here. An empty selection clears all
        /// choices and resets the editor; otherwise the field's properties are loaded.
        /// </summary>
        private async Task DispatchNavigationFromUnknownPositionAsync()
        {
            // nav from unknown position while in manual mode, just clear everything so that no decision tree nodes
            // get initialized to the current values

            var newField = _model.SelectedField;

            // A null field is given an empty ID, so the test below needs no null check.
            string newFieldId = newField != null ? newField.ID : "";

            _curField = newField;

            UpdateSelectionProperties();

            if (newFieldId == "")
            {
                await OnClearAllChoices();
            }
            else
            {
                OnFieldEntered(newField);
            }
        }

        /// <summary>
        /// Compares old and new field IDs to choose the handlers. Old A to new B: A is exited
        /// (persisted if dirty), then B is entered. Old A to no field: A is exited, then outside
        /// navigation runs. A to A: the properties are reloaded through OnNavigateInsideField. No
        /// field to no field: only outside navigation runs.
        /// </summary>
        private void DispatchNavigation()
        {
            var oldField = _curField;

            string oldFieldId = oldField != null ? oldField.ID : "";

            var newField = _model.SelectedField;
            string newFieldId = newField != null ? newField.ID : "";

            // _curField is updated before the exit handler runs, so OnFieldExited gets the old
            // field as an argument while _curField already holds the new one.
            _curField = newField;

            UpdateSelectionProperties();

            if (oldField != null && newFieldId != oldFieldId)
            {
                OnFieldExited(oldField);
            }

            if (newFieldId != "" && newFieldId != oldFieldId /*Need this here, because when entering text within the doc, we want to know.*/)
            {
                OnFieldEntered(newField);
            }
            else if (newFieldId == "")
            {
                OnNavigationOutsideFieldInternal();
            }
            else
            {
                OnNavigateInsideField();
            }
        }

        private void OnNavigationOutsideFieldInternal()
        {
            OnNavigationOutsideField();
        }

        /// <summary>
        /// Same as DispatchNavigation except for one case: moving within the same field does
        /// nothing, with no reload. Outside navigation calls the override directly. On the first
        /// call _curField is null, so any selected field counts as entered.
        /// </summary>
        private void DispatchNavigationAsync()
        {
            // navigation within doc or when template loaded

            var oldField = _curField;

            string oldFieldId = oldField != null ? oldField.ID : "";

            var newField = _model.SelectedField;
            string newFieldId = newField != null ? newField.ID : "";

            _curField = newField;

            UpdateSelectionProperties();

            if (oldField != null && newFieldId != oldFieldId)
            {
                OnFieldExited(oldField);
            }

            if (newFieldId != "" && newFieldId != oldFieldId /*Need this here, because when entering text within the doc, we want to know.*/)
            {
                OnFieldEntered(newField);
            }
            else if (newFieldId == "")
            {
                OnNavigationOutsideField();
            }
        }

        /// <summary>
        /// Persists before clearing, because ClearProperties wipes the specification and unsaved
        /// edits to the exited field would be lost. It then re-queries CanClearAllChoices.
        /// </summary>
        private void OnFieldExited(Field fieldExited)
        {
            if (_fieldSpec.IsDirty)
            {
                PersistField(fieldExited);
            }

            ClearProperties();
            ClearAllChoicesCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Every caller has already set _curField to the field passed in.
        /// </summary>
        private void OnFieldEntered(Field fieldEntered)
        {
            OnEventRequiringFieldPropertiesLoaded(fieldEntered);
        }

        private void OnNavigateInsideField()
        {
            OnEventRequiringFieldPropertiesLoaded(_curField);
        }

        // Also manual navigation or outside a field into a field
        private void OnEventRequiringFieldPropertiesLoaded(Field field) //Choice changed, navigation, or selection changed
        {
            // Nothing loads while GetInReplaceMode returns true. The UpdatingFieldProperties check
            // stops a nested load while one is already in progress.
            if (!GetInReplaceMode())
            {
                if (UpdatingFieldProperties)
                    return;

                EnterUpdatingFieldProperties();

                try
                {
                    ErrorText = "";
                    // Loads from _curField; each caller has just set it to, or passed, that same
                    // field.
                    LoadPropertiesFromField(_curField);
                }
                finally
                {
                    ExitUpdatingFieldProperties();
                }

                // The panel update runs after the updating scope closes, so the counter is back to
                // its previous value when Update runs.
                UpdateCurrentPanel();
            }
        }

        /// <summary>
        /// Clears the specification, then writes the field into it inside a property-change
        /// transaction, and finally calls OnLoadedPropertiesFromField. Called from
        /// OnEventRequiringFieldPropertiesLoaded, the counter goes 1, then 2 inside
        /// ClearProperties, then back to 1.
        /// </summary>
        private void LoadPropertiesFromField(Field field)
        {
            ClearProperties();

            _fieldSpec.BeginPropChangeTransaction();

            _fieldSpec.WriteFieldToDecisionTree(field);

            _fieldSpec.EndPropChangeTransaction();

            OnLoadedPropertiesFromField(field);
        }

        // Navigation
        public override void OnNavigationOutsideField()
        {
            // Set before the try and reset in finally, so it returns to None even when a
            // suggestion or panel update throws.
            CurrentNavigationType = NavigationType.RemainingOutsideField;

            try
            {
                if (!GetInReplaceMode())
                {
                    // Suggestions are recomputed without touching the dirty bit, and the panel is
                    // updated before the base handler runs.
                    UpdateFieldSuggestions(DirtyBitAction.None);

                    UpdateCurrentPanel();

                    base.OnNavigationOutsideField();
                }
            }
            finally
            {
                CurrentNavigationType = NavigationType.None;
            }
        }

        // Choice Changed
        public override async Task OnClearAllChoices()
        {
            // The base clear runs first; then the editor is reset from the current selection with
            // the dirty bit cleared.
            await base.OnClearAllChoices();

            ResetFieldEditor();
        }

        /// <summary>
        /// Clears advanced mode and every field property inside one updating scope, so the
        /// resulting change events are seen as part of an update.
        /// </summary>
        private void ClearProperties()
        {
            EnterUpdatingFieldProperties();

            try
            {
                ClearAdvancedMode();

                _fieldSpec.ClearAllFieldProperties();
            }
            finally
            {
                ExitUpdatingFieldProperties();
            }
        }

        /// <summary>
        /// Tells the user that a field's display was modified, through the posted message box.
        /// </summary>
        private void model_FieldDisplayModified(object sender, EventArgs.FieldDisplayModifiedEventArgs e)
        {
            RaiseNotificationRequest(FieldEditorLocResources.ErrorTitle, FieldEditorLocResources.FieldDisplayModified);
        }

        private void TopFieldType_ResolvedChoiceChanged(object sender, System.EventArgs args)
        {
            OnChoiceChanged(args);
        }

        /// <summary>
        /// Recomputes suggestions first, outside the try block. Inside it, advanced properties are
        /// cleared, the panel is updated and CanClearAllChoices is re-queried; only an
        /// AggregateException from those steps is caught and shown.
        /// </summary>
        private void OnChoiceChanged(System.EventArgs args)
        {
            UpdateFieldSuggestions(DirtyBitAction.None);

            try
            {
                _fieldSpec.ClearAdvancedProperties();

                UpdateCurrentPanel();
                ClearAllChoicesCommand.RaiseCanExecuteChanged();
            }
            catch (AggregateException ex)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }

        /// <summary>
        /// Keeps the option list in step with the specification's flags.
        /// </summary>
        private void DecisionTree_AvailableTopFieldTypesChanged(object sender, System.EventArgs e)
        {
            UpdateAvailableTopFieldTypes();
        }

        /// <summary>
        /// Order: clear all properties, reread selection state, recompute suggestions and clear the
        /// dirty bit, then update the panel.
        /// </summary>
        private void ResetFieldEditor()
        {
            ClearAllFieldProperties();
            UpdateSelectionProperties();
            UpdateFieldSuggestions(DirtyBitAction.Clear);
            UpdateCurrentPanel();
        }

        /// <summary>
        /// Same updating scope as ClearProperties, but advanced mode is left unchanged; exceptions
        /// propagate after the scope closes.
        /// </summary>
        private void ClearAllFieldProperties()
        {
            EnterUpdatingFieldProperties();
            try
            {
                _fieldSpec.ClearAllFieldProperties();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                ExitUpdatingFieldProperties();
            }
        }

        // Cursor Position
        public void UpdateSelectionProperties()
        {
            // Sets IsSelectionInField before SelectedField, so handlers of
            // IsSelectionInFieldChanged still see the previous SelectedField.
            var field = _model.SelectedField;
            IsSelectionInField = field != null;
            SelectedField = field;
            IsSelectionEmpty = _model.IsSelectionEmpty;
            HasInconsistentFieldAppearance = _model.HasInconsistentFieldAppearance();
            NavigateFields.UpdateNavigationButtons(field);
        }

        /// <summary>
        /// A depth counter rather than a bool, so nested scopes work. For example,
        /// OnEventRequiringFieldPropertiesLoaded enters (1), ClearProperties enters (2) and exits
        /// (1), and the outer finally exits (0).
        /// </summary>
        private int _updatingFieldProperties = 0;
        public bool UpdatingFieldProperties
        {
            get
            {
                return _updatingFieldProperties > 0;
            }
        }

        /// <summary>
        /// Each call opens a specification transaction and must be paired with
        /// ExitUpdatingFieldProperties, normally in a finally block.
        /// </summary>
        public void EnterUpdatingFieldProperties()
        {
            _updatingFieldProperties++;
            _fieldSpec.BeginPropChangeTransaction();
        }

        /// <summary>
        /// Ends the transaction before decrementing, the reverse of the entry order.
        /// </summary>
        public void ExitUpdatingFieldProperties()
        {
            _fieldSpec.EndPropChangeTransaction();
            _updatingFieldProperties--;
        }

        /// <summary>
        /// Skipped while any updating scope is open, so loading or clearing never triggers
        /// suggestions. The suggester updates the specification from the selection; a failure
        /// message becomes ErrorText. The dirty bit is cleared only for the Clear action, while
        /// still inside the scope.
        /// </summary>
        private void UpdateFieldSuggestions(DirtyBitAction dirtyBitAction)
        {
            if (UpdatingFieldProperties) return;

            EnterUpdatingFieldProperties();

            try
            {
                ErrorText = "";
                string errorMessage;
                if (!_fieldSuggester.UpdateDecisionTreeFromSelection(_fieldSpec, out errorMessage))
                {
                    ErrorText = errorMessage;
                }

                if (dirtyBitAction == DirtyBitAction.Clear)
                    _fieldSpec.IsDirty = false;
            }
            catch (Exception exc)
            {
                RaiseNotificationRequestOfException(exc);
            }
            finally
            {
                ExitUpdatingFieldProperties();
            }
        }

        /// <summary>
        /// None leaves the specification's dirty bit as it is; Clear sets it to false after the
        /// suggestions are applied.
        /// </summary>
        private enum DirtyBitAction { None, Clear }

        private void HandleUpdateCurrentPanel()
        {
            try
            {
                UpdateCurrentPanel();
            }
            catch (Exception ex)
            {
                RaiseNotificationRequestOfException(ex);
            }
        }

        /// <summary>
        /// While an error is shown, the panel is left as it is.
        /// </summary>
        private void UpdateCurrentPanel()
        {
            if (!HasError)
            {
                Update();
            }
        }

        /// <summary>
        /// Replaces the field in the model and keeps SelectedField pointing at the new field when
        /// the old one was selected. SelectedField is compared with ==.
        /// </summary>
        public void ReplaceField(Field oldField, Field newField)
        {
            _model.ReplaceField(oldField, newField);

            if (oldField == SelectedField)
            {
                SelectedField = newField;
            }
        }

        #endregion
    }
}
