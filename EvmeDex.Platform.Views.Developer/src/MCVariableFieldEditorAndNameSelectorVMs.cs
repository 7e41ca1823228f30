using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.Services;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace EvmeDex.Platform.Views.Developer {
  #region EvmeDex.Platform.Views.Developer.MCVariableFieldEditorVM
  /// <summary>
  /// Represents a multiple-choice variable field editor.
  /// </summary>
  public class MCVariableFieldEditorVM : VariableFieldEditorVM {
    /// <summary>Creates a MCVariableFieldEditorVM object.</summary>
    /// <param name="context">The component context.</param>
    /// <param name="componentTranslationService">Provides UI-element templates for the specified component.</param>
    /// <param name="mergeTextService">Merge text service.</param>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="dialogService">The service to use for opening dialogs.</param>
    /// <param name="fieldSpec">The field spec.</param>
    /// <param name="fieldEditorViewModel">The field editor view model.</param>
    /// <param name="variableType">The field property to use for the variable's type.</param>
    /// <param name="linkableDialogsCache">A cache of linkable dialogs that can be linked to in field editors.</param>
    public static MCVariableFieldEditorVM Create(
      IEditorComponentContext context,
      IComponentTranslationService componentTranslationService,
      IFieldEditorTemplateModel fieldEditorTemplateModel,
      IDialogService dialogService,
      IMergeTextService mergeTextService,
      IEventAggregator eventAggregator,
      FieldSpecification fieldSpec,
      FieldEditorViewModel fieldEditorViewModel,
      FieldProperty<CompType> variableType,
      ILinkableDialogsCache linkableDialogsCache,
      AdvancedMergeFieldPropsVM advancedMergeFieldPropsVM) {
      IVariableFieldRepositoryHelper repositoryHelper = new VariableFieldRepositoryHelper(context, eventAggregator);

      IFindReplaceModel modelHelper = new FindReplaceModel(fieldEditorTemplateModel, fieldEditorViewModel, fieldEditorViewModel);
      SchedulerProvider schedulerProvider = new SchedulerProvider();
      IMultipleChoiceOptionsVM optionsVM = new MultipleChoiceOptionsViewModel(dialogService, mergeTextService, context, componentTranslationService, eventAggregator,
        new ComponentPropertyTemplateModel(context), schedulerProvider) {
        AutoSaveMergeText = false,
        CanEditPrompts = false,
        CanEditResources = false,
        MergeTextColumnHeader = s_resourceAccessor.GetLocalizedString("MergeText"),
        MergeTextPrompt = s_resourceAccessor.GetLocalizedString("MergeTextPrompt")
      };

      // Selects the component name and merge list name from the drop downs
      IMultipleChoiceComponentNameSelector variableSelector = new MultipleChoiceComponentNameSelectorVM(fieldSpec.VariableFieldSpec.VariableName, variableType,
        fieldSpec.VariableFieldSpec.MergeTextComponentName, optionsVM, repositoryHelper, fieldEditorViewModel, eventAggregator, fieldEditorViewModel, schedulerProvider);

      ILinkedDialogComponentNameSelector linkedDialogSelector = new LinkedDialogComponentNameSelectorVM(fieldSpec.VariableFieldSpec.LinkedDialogName,
        variableSelector, repositoryHelper, linkableDialogsCache, fieldEditorViewModel, eventAggregator, fieldEditorViewModel, schedulerProvider);

      IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM = new AdvancedCommonFieldPropsVM(fieldSpec.VariableFieldSpec.FieldSpec.Comment, fieldSpec.VariableFieldSpec.FieldSpec.PreserveEmptyParagraph);

      return new MCVariableFieldEditorVM(fieldSpec, variableType, fieldSpec.VariableFieldSpec.VariableFormat, variableSelector, linkedDialogSelector, optionsVM, advancedMergeFieldPropsVM,
        advancedCommonFieldPropsVM, fieldEditorTemplateModel, modelHelper, repositoryHelper, fieldSpec, fieldEditorViewModel, eventAggregator, fieldEditorViewModel);
    }

    /// <summary>
    /// Constructs a variable field view model.
    /// </summary>
    /// <param name="repositoryHelper">The VariableFieldRepositoryHelper.</param>
    /// <param name="variableType">The field property to use for the variable's type.</param>
    /// <param name="variableFormat">The field property to use for the variable's format.</param>
    /// <param name="fieldEditorTemplateModel">The model to use for the field editor's UI templates.</param>
    /// <param name="fieldCreator">The IFieldCreator implementation to use to create new fields.</param>
    /// <param name="advancedMergeFieldPropsVM">The advanced merge field properties view model.</param>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="exceptionNotification">The user notification interface to raise notification events to.</param>
    public MCVariableFieldEditorVM(
      IAutoChoose autoChoose,
      IFieldProperty<CompType> variableType,
      IFieldProperty<string> variableFormat,
      IMultipleChoiceComponentNameSelector variableSelector,
      ILinkedDialogComponentNameSelector linkedDialogSelector,
      IMultipleChoiceOptionsVM optionsVM,
      IAdvancedMergeFieldPropsVM advancedMergeFieldPropsVM,
      IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM,
      IFieldEditorTemplateModel fieldEditorTemplateModel,
      IFindReplaceModel modelHelper,
      IVariableFieldRepositoryHelper repositoryHelper,
      IFieldCreator fieldCreator,
      ISelectionMonitor selectionMonitor,
      IEventAggregator eventAggregator,
      IUserNotification exceptionNotification)
      : base(autoChoose, variableType, variableFormat, variableSelector, linkedDialogSelector, advancedMergeFieldPropsVM, advancedCommonFieldPropsVM, fieldEditorTemplateModel, modelHelper,
        repositoryHelper, fieldCreator, selectionMonitor, eventAggregator, exceptionNotification) {
      VariableSelector = variableSelector;
      // The generic variable options are hidden because this editor shows its own multiple-choice
      // options.
      ShowVariableFieldOptions = false;
    }

    /// <summary>
    /// The variable name selector for multiple choice variables.
    /// </summary>
    public IMultipleChoiceComponentNameSelector VariableSelector { get; }

    /// <inheritdoc />
    public override void Update() {
      // A plain Variable type has no option list, so the editor is emptied. For MCVar, the list is
      // reloaded from the stored component.
      if (VariableType.ResolvedChoice == CompType.lastType) {
        VariableSelector.ResetOptions();
      }
      if (VariableType.ResolvedChoice == CompType.multChoiceVarType) {
        VariableSelector.UpdateMultipleChoiceOptionsFromComponent();
      }
    }

    /// <inheritdoc />
    internal override void PersistTypeSpecificData(Field field) {
      if (field is MultipleChoiceField) {
        VariableSelector.ResetMergeText();
      }
    }

    /// <inheritdoc />
    internal override async Task OnBeforeSaveToField(Field field) {
      // The order matters. The component is created or updated first, then the merge text name is
      // copied to the field, and then Update reloads the options from the stored variable.
      await VariableSelector.PerformComponentActionsAsync();
      VariableSelector.SaveMergeTextToFieldProperty();
      Update();
    }

    /// <inheritdoc />
    protected override bool IsRecognisedVariableTypeforMergeField(CompType compType) {
      // Only MCVar is accepted as a variable type for a merge field in this editor.
      return CompType.multChoiceVarType == compType;
    }

    public override async Task OnClearAllChoices() {
      await base.OnClearAllChoices();
      // After the base clears the choices, the options editor is emptied so that no list from the
      // previous variable remains.
      VariableSelector.ResetOptions();
    }
  }
  #endregion
  #region EvmeDex.Platform.Views.Developer.MultipleChoiceComponentNameSelectorVM
  internal class MultipleChoiceComponentNameSelectorVM : VariableComponentNameSelectorVM, IMultipleChoiceComponentNameSelector {
    // Used to compare what the last persisted MC options list was, so we can determine if the current option choices are dirty.
    private OptionList _lastOptions = null;
    private IFieldProperty<string> _mergeTextName;
    private bool _previousNameIsExistingComponent = false;

    private IMultipleChoiceOptionsVM _optionsVM;
    public IMultipleChoiceOptionsVM OptionsVM {
      get {
        return _optionsVM;
      }
      private set {
        _optionsVM = value;
        if (_optionsVM != null) {
          _optionsVM.RegisterOptionsChanged(OptionsVM_OptionsChanged);
          // Only the concrete view model is known to raise PropertyChanged. Other
          // IMultipleChoiceOptionsVM implementations get only the options-changed callback, so
          // their default merge list changes are not copied back.
          if (_optionsVM is MultipleChoiceOptionsViewModel) {
            // PropertyChanged event is heavier than using Event or Delegate types.
            // Unfortunately MultipleChoiceOptionsVM does not raise events for the DefaultMergeListName property, so we're forced to use the PropertyChanged event for now.
            (_optionsVM as MultipleChoiceOptionsViewModel).PropertyChanged += OptionsVMPropertyChanged;
          }
        }
      }
    }

    private bool _leftField = false;

    public MultipleChoiceComponentNameSelectorVM(IFieldProperty<string> variableName, IFieldProperty<CompType> variableType, IFieldProperty<string> mergeTextName, IMultipleChoiceOptionsVM mcoptions, 
      IVariableFieldRepositoryHelper repositoryHelper, ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator, IUserNotification exceptionNotification, ISchedulerProvider schedulerProvider)
        : base(variableName, variableType, repositoryHelper, selectionMonitor, eventAggregator, exceptionNotification, schedulerProvider) {
      // OptionsVM must be assigned before ResetOptions runs, because ResetOptions dereferences it.
      // _mergeTextName must be assigned before any handler that writes to it can fire.
      OptionsVM = mcoptions;
      _mergeTextName = mergeTextName;
      ResetOptions();
      UpdateMCOptionsCommand = SetupCommand(UpdateMCVariableComponent);
      selectionMonitor.IsSelectionInFieldChanged += SelectionMonitor_IsSelectionInFieldChanged;
      OnComponentSelectionValidated += MultipleChoiceComponentNameSelectorVM_OnComponentSelectionValidated;
    }

    private void MultipleChoiceComponentNameSelectorVM_OnComponentSelectionValidated(object e, ComponentSelectionValidationEventArgs args) {
      if (!_ignoreNextReset) {
        // Options are reloaded from the store when an existing component is now selected, or when
        // the previous name was not an existing one either. Only the move from an existing name to
        // a new name clears the list, so options typed for a new name survive further typing.
        if (args.IsExistingComponentNameSelected || !_previousNameIsExistingComponent) {
          UpdateMultipleChoiceOptionsFromComponent();
        } else {
          ResetOptions();
        }
      } else {
        _ignoreNextReset = false;
      }

      // This is recorded on every validation, including the skipped one, so the next transition is
      // judged against the latest selection.
      _previousNameIsExistingComponent = args.IsExistingComponentNameSelected;
    }

    /// <inheritdoc />
    public override async Task PerformComponentActionsAsync() {
      await UpdateMCVariableComponent();
    }

    /// <inheritdoc />
    public void UpdateMultipleChoiceOptionsFromComponent() {
      try {
        // For any type other than MCVar, the snapshot is dropped, so option comparisons fall back
        // to the empty-list rule.
        if (FilterComponentType == CompType.multChoiceVarType) {
          string varName = ComponentName;
          MultipleChoiceVariable mcVarExisting = _variableFieldRepositoryHelper.GetMultipleChoiceVariable(varName);

          string mergeTextName = string.Empty;
          bool isReadOnly = false;
          string defaultMergeList = null;
          OptionList options = null;
          if (mcVarExisting != null) {
            mergeTextName = _mergeTextName.ResolvedChoice;
            isReadOnly = mcVarExisting.IsReadOnly;
            defaultMergeList = mcVarExisting.DefaultMergeList;
            // The copy keeps the editor from changing the stored variable's option list in place.
            options = mcVarExisting.Options.DeepCopy(false);
            OptionsVM.Reset(varName, mergeTextName, defaultMergeList, options, isReadOnly);
          } 

          // The snapshot is taken from the options view model even when no existing variable was
          // found, so for a new name it records whatever list is on screen, usually the empty list
          // from ResetOptions. Later comparisons then treat that as the saved state.
          _lastOptions = OptionsVM.OptionList.DeepCopy(true);
        } else {
          _lastOptions = null;
        }

        UpdateMultipleChoiceSaveActions();
      } catch (Exception ex) {
        _exceptionNotification.RaiseNotificationRequestOfException(ex);
      }
    }

    /// <inheritdoc />
    public void ResetOptions() {
      OptionsVM.Reset(string.Empty, string.Empty, default, new OptionList(), false);
    }

    /// <inheritdoc />
    public void ResetMergeText() {
      // Unlike SaveMergeTextToFieldProperty, a null default here still overwrites the field with
      // an empty string.
      _mergeTextName.Choice = OptionsVM.DefaultMergeListName ?? string.Empty;
    }

    /// <inheritdoc />
    public void SaveMergeTextToFieldProperty() {
      // A null default leaves the field's existing merge text name untouched.
      if (OptionsVM.DefaultMergeListName != null) {
        _mergeTextName.Choice = OptionsVM.DefaultMergeListName;
      }
    }

    /// <inheritdoc />
    public bool IsMCOptionSaveNeeded {
      get {
        return MCOptionsSaveActions.Any();
      }
    }

    /// <inheritdoc />
    public List<ComponentActionItem> MCOptionsSaveActions {
      get {
        List<ComponentActionItem> actions = new List<ComponentActionItem>();
        IComponentDescriptor descriptor = _repositoryHelper.GetComponentDescriptorByNameAndType(ComponentName, CompMask.M_MULT_CHOICE_VAR);
        // An options change only needs an action when an MCVar with this name already exists,
        // because otherwise the options are written when the variable is created. Dirty merge text
        // needs an action whenever merge text is present, whether the variable is new or existing.
        if ((OptionsListHasChangedValues() && descriptor != null) || (OptionsVM.HasMergeText && (OptionsVM.IsMergeTextDirty || OptionsVM.IsFallbackMergeTextDirty))) {
          string informationText = s_resourceAccessor.GetLocalizedString("MultipleChoiceOptions");
          string buttonText = s_resourceAccessor.GetLocalizedString("UpdateButtonText");
          actions.Add(new ComponentActionItem {
            InformationText = informationText,
            ButtonText = buttonText,
            ButtonCommand = UpdateMCOptionsCommand
          });
        }
        return actions;
      }
    }

    /// <inheritdoc />
    public DelegateCommand UpdateMCOptionsCommand { get; private set; }

    private void VariableName_OnResolvedChoiceChanged(ReactiveFieldPropertyChangedEventArgs args) {
      UpdateMultipleChoiceOptionsFromComponent();
    }

    private void SelectionMonitor_IsSelectionInFieldChanged(object sender, EventArgs e) {
      if (!_selectionMonitor.IsSelectionInField) {
        // While the flag is set, the DefaultMergeListName change raised by ResetOptions is ignored
        // in OptionsVMPropertyChanged. This keeps the field's merge-text property from being
        // cleared just because the selection left the field.
        _leftField = true;
        // User may have been editing the list before the field was unselected. Discard that editing, and reset with what was last saved.
        ResetOptions();
        _leftField = false;
      } else {
        _leftField = false;
      }
    }

    #region Protected Methods
    /// <inheritdoc />
    public override bool HasPendingActions {
      get {
        return base.HasPendingActions || MCOptionsSaveActions.Any();
      }
    }

    /// <inheritdoc />
    protected override void CreateVariable(string name) {
      _variableFieldRepositoryHelper.CreateMultipleChoiceVariable(name, OptionsVM.OptionList.DeepCopy(false));
    }

    /// <inheritdoc />
    protected override async Task ExecuteTypeSpecificSaveLogic() {
      // The list is copied before the merge text is saved, so the options written to the variable
      // are the ones present at save time even if saving the merge text changes the view model's
      // list.
      OptionList optionsToPersist = OptionsVM.OptionList.DeepCopy(false);
      await OptionsVM.SaveMergeTextChangesAsync();
      _variableFieldRepositoryHelper.UpdateMultipleChoiceOptionsOnVariable(ComponentName, optionsToPersist);
      // The snapshot is taken after both saves, so a following OptionsListHasChangedValues call
      // reports no change until the user edits again.
      _lastOptions = OptionsVM.OptionList.DeepCopy(true);

      RaisePropertyChanged(nameof(MCOptionsSaveActions));
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Both selectively updates the component with options and merge text from the OptionsVM if necessary
    /// and then updates the list from the component since properties on other fields in this field may have changed.
    /// </summary>
    private async Task UpdateMCVariableComponent() {
      // Pending base actions, such as creating the variable, run first, so the options update
      // below targets a component that exists.
      if (HasPendingActions) {
        await base.PerformComponentActionsAsync();
      }
      if (OptionsListHasChangedValues()) {
        _variableFieldRepositoryHelper.UpdateMultipleChoiceOptionsOnVariable(ComponentName, OptionsVM.OptionList.DeepCopy(false));
      }
      if (OptionsVM.IsMergeTextDirty || OptionsVM.IsFallbackMergeTextDirty) {
        await OptionsVM.SaveMergeTextChangesAsync();
      }

      // A null default merge list is treated as empty, and the property is written only when it
      // differs, which avoids a needless change notification.
      string defaultMergeList = OptionsVM.DefaultMergeListName ?? string.Empty;
      if (_mergeTextName.ResolvedChoice != defaultMergeList) {
        _mergeTextName.ResolvedChoice = defaultMergeList;
      }
      // The options are reloaded from the store last, so the displayed list and the snapshot
      // reflect what was actually persisted.
      UpdateMultipleChoiceOptionsFromComponent();
    }

    /// <summary>
    /// Called after the MC options tool content or context has been refreshed, or the MC variable name or type is changed.
    /// Raises change notifications so that the MC option save actions are re-evaluated.
    /// </summary>
    private void UpdateMultipleChoiceSaveActions() {
      RaisePropertyChanged(nameof(IsMCOptionSaveNeeded));
      RaisePropertyChanged(nameof(MCOptionsSaveActions));
    }

    /// <summary>
    /// Returns true if the current list of options in the tools content differs from the last saved list of options.
    /// </summary>
    private bool OptionsListHasChangedValues() {

      // With no snapshot, any non-empty list counts as changed, and an empty one does not. For
      // example, a null snapshot and 2 options gives true, while a snapshot of 3 options and a
      // current list of 2 gives true without comparing any items.
      bool optionsCountsChanged = (_lastOptions == null) ? (OptionsVM.OptionList.Count != 0) : (_lastOptions.Count != OptionsVM.OptionList.Count);
      if (_lastOptions != null && !optionsCountsChanged) {

        // Ensure that both lists have the same options, in the same order 
        for (int i = 0; i < _lastOptions.Count; ++i) {
          if (!_lastOptions[i].Equals(OptionsVM.OptionList[i])) {
            optionsCountsChanged = true;
          }
        }
      }

      return optionsCountsChanged;
    }

    /// <summary>
    /// Called each time the Display, Value, or IsDefault property value of the options list is changed.
    /// </summary>
    private void OptionsVM_OptionsChanged(object sender, EventArgs e) {
      UpdateMultipleChoiceSaveActions();
    }

    private void OptionsVMPropertyChanged(object sender, PropertyChangedEventArgs e) {
      // Change notifications for other properties are ignored. Only the default merge list name is
      // copied to the field, and a null value is stored as an empty string.
      if (e.PropertyName.Equals(nameof(IMultipleChoiceOptionsVM.DefaultMergeListName)) && !_leftField) {
        // If choice was left blank, we'll be passed string.Empty
        _mergeTextName.Choice = OptionsVM.DefaultMergeListName ?? string.Empty;
      }
    }
    #endregion
  }
  #endregion

  #region EvmeDex.Platform.Views.Developer.VariableComponentNameSelectorVM
  /// <summary>
  /// General ViewModel for variable component name selectors, used for both MC Variable Field Editor and Variable Field Editor.
  /// </summary>
  public class VariableComponentNameSelectorVM : QueryComponentNameSelectorVM, IVariableComponentNameSelector {
    #region Private Members
    private IFieldProperty<CompType> _variableComponentType { get; set; }
    protected IVariableFieldRepositoryHelper _variableFieldRepositoryHelper;
    protected bool _ignoreNextReset = false;
    #endregion

    #region IVariableComponentNameSelector Properties
    /// <summary>
    /// Computation components have a return type.
    /// For the Computation Component Name Selector, this is the default value set based on the selected computation's presence in the database.
    /// </summary>
    public ValType DefaultComputationReturnType { get; set; } = ValType.Text;

    // Value types of the components a variable field may name; tables hold a list of records.
    private const ValueMask VariableComponentValueMask = ValueMask.Text | ValueMask.Number | ValueMask.Date | ValueMask.TrueFalse | ValueMask.MultipleChoice | ValueMask.Image;
    private const ValueMask TableComponentValueMask = ValueMask.RecordList;

    public ValueMask ValueMask { get; set; } = VariableComponentValueMask | TableComponentValueMask;

    // Value types which are suitable for the Jump to File variable field in addition to those suitable for Value variables
    public ValueMask AcceptableValueMask { get; set; } = VariableComponentValueMask;
    #endregion

    #region Public Constructor
    /// <summary>
    /// Initializes a new VariableComponentNameSelectorVM using the provided field props
    /// to determine which component(s) should be used in its autosuggest box and how it should behave.
    /// </summary>
    /// <param name="variableName">Field prop specifying the variable name</param>
    /// <param name="variableComponentType">Field prop specifying whether to look for Variables, MC Variables, Computations, or Files in the Unified Repo</param>
    /// <param name="repositoryHelper">Repository helper, which provides a repo context</param>
    /// <param name="selectionMonitor">The selection monitor</param>
    /// <param name="eventAggregator">The event aggregator</param>
    /// <param name="exceptionNotification">The user notification interface to raise notification events to</param>
    /// <param name="schedulerProvider">Provider for configurable schedulers to use.</param>
    public VariableComponentNameSelectorVM(IFieldProperty<string> variableName, IFieldProperty<CompType> variableComponentType, IVariableFieldRepositoryHelper repositoryHelper,
      ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator, IUserNotification exceptionNotification, ISchedulerProvider schedulerProvider)
        : base(variableName, repositoryHelper, selectionMonitor, eventAggregator, exceptionNotification, schedulerProvider) {

      // This check runs before the handler is subscribed, so a null type fails at construction
      // instead of at the first type change.
      if (variableComponentType == null)
        throw new ArgumentNullException(nameof(variableComponentType));

      _variableFieldRepositoryHelper = repositoryHelper;
      _variableComponentType = variableComponentType;
      _variableComponentType.AddResolvedChoiceChangedHandler(VariableTypeChangedHandler);

      UpdateValueMask();
    }

    /// <summary>
    /// For variable selectors, this is the mask of component types that will be allowed in the autosuggest box,
    /// and determines whether the component name is saved as a "Variable", "MCVariable", "Computation", or "FileVariable".
    /// </summary>
    public CompType FilterComponentType {
      get { return _variableComponentType.ResolvedChoice; }
      set { _variableComponentType.ResolvedChoice = value; }
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Indicates whether the variable dictionary is currently available to be displayed.
    /// </summary>
    public bool IsVariableDictionaryAvailable {
      get {
        IEnumerable<VariableDictionaryEntry> entries = _repositoryHelper.ComponentRepoContext.Repository.VariableDictionary;
        return entries != null && entries.Any(e => e.ComponentType == FilterComponentType);
      }
    }
    #endregion

    #region Protected Methods and Properties
    /// <inheritdoc />
    protected override CompMask CompMask {
      get { return Component.CompTypeToMask(FilterComponentType); }
    }

    /// <inheritdoc />
    protected override IEnumerable<IComponentDescriptor> GetComponents() {
      return _repositoryHelper.GetComponentDescriptorsByTypeAndValueType(CompMask, ValueMask, "Name").Items;
    }

    /// <inheritdoc />
    protected override string GetComponentError() {
      // Verify format for brackets rules for name and/or for componentType name transformations
      Tuple<bool, string> retInformation = IsNameValidError(ComponentName);
      // The checks run in order and the first message found is returned, so a name format error
      // hides any type or value-type problem.
      if (!retInformation.Item1) {  
        return retInformation.Item2;
      }

      // Verify choice of variable type was made when naming a new variable
      string chooseVarTypeMsg = ChooseVariableTypeMessage(FilterComponentType);
      if (!string.IsNullOrEmpty(chooseVarTypeMsg)) {
        return chooseVarTypeMsg;
      }

      // Check that the variable type is consistent with what's in the database
      string compatibilityMsg = CheckNameMatchesComponentType(ComponentName, FilterComponentType);
      if (!string.IsNullOrEmpty(compatibilityMsg)) {
        return compatibilityMsg;
      }

      // Check that a variable has the appropriate value type, if it is a Computation
      string valueTypeErrorMessage = CheckComputationMatchesValueType(ComponentName);
      if (!string.IsNullOrEmpty(valueTypeErrorMessage)) {
        return valueTypeErrorMessage;
      }

      return CheckExistingFieldWhenReadOnly(ComponentName);
    }

    private string CheckComputationMatchesValueType(string componentName) {
      var comp = _repositoryHelper.GetComponentDescriptor(componentName);
      if (comp != null) {
        ValueMask valueMask = Value.ValueTypeToMask(comp.ValueType);
        // Only Computations are limited by AcceptableValueMask. Other component types pass this
        // check whatever their value type.
        if (comp.Type == CompType.compVarType && !AcceptableValueMask.HasFlag(valueMask)) {
          return string.Format(s_resourceAccessor.GetLocalizedString("ValTypeUnsupported"), componentName, ComponentDisplayInfo.ValTypeStringMap[comp.ValueType]);
        }
      }
      return string.Empty;
    }

    /// <inheritdoc />
    protected override string WhatWillBeCreated {
      get {
        StringBuilder whatWillBeCreated = new StringBuilder();

        // The resource key is built from the enum name. For example, MCVar gives the key
        // "MCVar_UpperText".
        string varKey = $"{FilterComponentType}_UpperText";
        string questionPart1 = s_resourceAccessor.GetLocalizedString(varKey);
        whatWillBeCreated.Append(questionPart1);

        // Questions and Computations do not have a "Variable" suffix, so we don't need to add it in these cases.
        if (FilterComponentType != CompType.compVarType) {
          string linkVarKey = "Variable_lower";
          whatWillBeCreated.AppendFormat(" {0}", s_resourceAccessor.GetLocalizedString(linkVarKey));
        }

        return whatWillBeCreated.ToString();
      }
    }

    /// <summary>
    /// If a new variable has been created through the Variable Field Editor, provide the component
    /// so that editors can be refreshed.
    /// </summary>
    public event EventHandler<ComponentCreatedEventArg> VariableCreated;

    private void RaiseVariableCreated(ComponentCreatedEventArg e) {
      VariableCreated?.Invoke(this, e);
    }

    /// <summary>
    /// Gets the component specified in the autosuggest box.
    /// The component is created if it does not already exist and the name is valid.
    /// </summary>
    /// <returns>The specified component.</returns>
    public override async Task<Component> CreateOrGetComponentAsync() {
      // This is set before anything else so that the validation triggered by choosing a suggestion
      // or creating the component skips one options reset in the selector.
      _ignoreNextReset = true; // Assumption: Typing in a new name / modifying the name will not need to reset the list of options

      // EnsureChoice helps us know which autosuggest suggestion is being used when selecting a variable through the variable dictionary
      if (!HasChoice) {
        _componentName.MakeSuggestionChoice();
      }

      Component comp = null;
      ComponentModificationStarted?.Invoke(this, new EventArgs());

      try {
        // Use the ComponentName, which pulls from the autosuggest text box
        string name = ComponentName;
        // An empty name yields null without creating or looking up anything, but the started and
        // completed events are still raised.
        if (!string.IsNullOrEmpty(name)) {
          bool attemptedCreate = false;
          // When there are errors, nothing is created or saved, but an existing component of the
          // filtered type is still looked up and returned.
          if (HasNoErrors) {
            // If the component doesn't exist, create it.
            if (!VerifyDoesComponentExist()) {
              CreateVariable(name);
              attemptedCreate = true;
            }

            // Execute any component type specific save logic.
            await ExecuteTypeSpecificSaveLogic();
          }

          // Get the variable's descriptor based on the type and name
          IComponentDescriptor comDescriptor = _repositoryHelper.GetComponentDescriptorByNameAndType(name, FilterComponentType);

          if (comDescriptor != null) {
            comp = comDescriptor.GetComponent(true);

            // Raise a notification event that the component has been created
            if (attemptedCreate && comp!= null) {
              RaiseVariableCreated(new ComponentCreatedEventArg { Component = comp });
            }
          }
        }
      } catch (Exception ex) {
        _exceptionNotification.RaiseNotificationRequestOfException(ex);
      } finally {
        // The completed event always follows the started event, even if an exception is raised.
        ComponentModificationCompleted?.Invoke(this, new EventArgs());
      }

      return comp;
    }


    /// <summary>
    /// Creates a new component. Must be called before trying to retrieve a component if the component does not exist yet.
    /// </summary>
    protected virtual void CreateVariable(string name) {
      // Computations are created with the default return type. Other types are created under the
      // filtered component type, with the notes attached.
      if (FilterComponentType == CompType.compVarType) {
        _variableFieldRepositoryHelper.CreateComputation(name, DefaultComputationReturnType);
      } else {
        _variableFieldRepositoryHelper.CreateVariable(name, FilterComponentType, ComponentNotes);
      }
    }

    /// <summary>
    /// This method is called in var field editor's saveCommand, before any changes to the current un-processed EvmeDex-Bracket object occur.
    /// Any unique changes to a variable type, such as changes of a MC Variable's options list, are handled here.
    /// </summary>
    protected virtual async Task ExecuteTypeSpecificSaveLogic() {
      RaiseTypeSpecificLogicSaving();
      await Task.CompletedTask;
    }

    /// <summary>
    /// Gets a list of actions based on the current filter type, name, and current type.
    /// </summary>
    /// <returns>A list of component action items.</returns>
    protected override List<ComponentActionItem> GetComponentActions() {
      List<ComponentActionItem> actions = new List<ComponentActionItem>();

      // The create action is offered only for a non-empty, error-free name that does not exist yet
      // and can be edited.
      if (!String.IsNullOrEmpty(ComponentName) && string.IsNullOrEmpty(ComponentError) && !DoesComponentExist && IsComponentEditable) {
        string text = CreateMessageText;
        string buttonText = s_resourceAccessor.GetLocalizedString("CreateNow_Content");
        actions.Add(new ComponentActionItem {
          InformationText = text,
          ButtonText = buttonText,
          ButtonCommand = CreateComponentCommand
        });
      }
      return actions;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// If the variable name specified did not exist previously and a type (e.g. Computation or MC Variable) has yet to be selected, an information message is created
    /// to ask the user to select a type.
    /// </summary>
    /// <param name="varType">The currently selected type, from the type dropdown.</param>
    /// <returns>A string containing an informational message, or empty string if not applicable.</returns>
    private string ChooseVariableTypeMessage(CompType varType) {
      if (!DoesComponentExist) {
        // For a new name, Variable and Unknown are treated as no type chosen yet, so the user must
        // pick a specific type before the name is accepted.
        if (varType == CompType.lastType) {
          return s_resourceAccessor.GetLocalizedString("ChooseVariableType_Text");
        }
      }
      return string.Empty;
    }


    /// <summary>
    /// Updates the variable filter whenever the variable type is changed.
    /// This method handles the subscribed FieldPropertyChangedHandler delegate.
    /// </summary>
    private void VariableTypeChangedHandler(object sender, EventArgs args) {
      // The mask must be updated before the component list is refreshed, because GetComponents
      // filters by ValueMask.
      UpdateValueMask();
      UpdateComponents();
    }

    private void UpdateValueMask() {
      // File and Table get their own value masks. Every other type, including MCVar and
      // Computation, uses the variable mask.
      switch (_variableComponentType.ResolvedChoice) {
        case CompType.tableVarType:
          ValueMask = TableComponentValueMask;
          break;
        default:
          ValueMask = VariableComponentValueMask;
          break;
      }
    }
    #endregion

    #region Private Events
    /// <summary>
    /// Event triggered when a variable notices it needs to update its options entries from an external editor
    /// </summary>
    public event EventHandler ComponentModificationStarted;
    /// <summary>
    /// Event triggered when a variable notices it needs to update its options entries from an external editor is done performing its updates
    /// </summary>
    public event EventHandler ComponentModificationCompleted;
    /// <summary>
    /// Event triggered when type-specific logic for the variable is being saved.
    /// </summary>
    public event EventHandler<EventArgs> TypeSpecificLogicSaving;
    private void RaiseTypeSpecificLogicSaving() {
      TypeSpecificLogicSaving?.Invoke(this, new EventArgs());
    }
    #endregion

    #region IMultipleChoiceComponentNameSelector Members
    string _lastComponentName;
    public void SetFieldComponentName(string fieldComponentName) {
      _lastComponentName = fieldComponentName;
    }
    #endregion
  }
  #endregion
}
