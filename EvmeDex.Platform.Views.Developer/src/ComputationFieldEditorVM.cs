/*
 * Edits a computation field by joining a variable selector, a computation parameters view model
 * and advanced property view models to the variable field editor base. Create builds these
 * collaborators from a field specification and passes them to the constructor. When a parameter
 * value changes, the parameters are revalidated and then either written to the field under the
 * selection or used to refresh whether a new field can be inserted. After a component selection is
 * validated, the parameters are rebuilt for the chosen name and validated before SelectedField is
 * assigned and the format-option visibility is recomputed. Insertion is enabled only when the
 * parameters are valid, the selector has no pending validation and the base editor also allows it.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
  public class ComputationFieldEditorVM : VariableFieldEditorBaseVM
  {
    private IComputationParametersVM<ComputationField> _computationParametersViewModel;

    private bool _showFormatOptions;
    IFindReplaceModel _modelHelper;

    public static ComputationFieldEditorVM Create(IVariableFieldRepositoryHelper variableRepositoryHelper, IDialogService dialogService, IFieldEditorTemplateModel fieldEditorTemplateModel,
        IEventAggregator eventAggregator, FieldSpecification fieldSpec, FieldEditorViewModel fieldEditorViewModel, FieldProperty<CompType> variableType,
        AdvancedMergeFieldPropsVM advancedMergeFieldPropsVM)
    {
      // The editor view model is passed in two of the helper's argument positions, so the
      // find/replace model and the editor share one object for both roles.
      var modelHelper = new FindReplaceModel(fieldEditorTemplateModel, fieldEditorViewModel, fieldEditorViewModel);

      var schedulerProvider = new SchedulerProvider();
      // The selector starts from the variable name in the field specification and gets the same
      // variableType property as the editor, so both read one type value.
      IVariableComponentNameSelector component = new VariableComponentNameSelectorVM(fieldSpec.VariableFieldSpec.VariableName, variableType, variableRepositoryHelper, fieldEditorViewModel, eventAggregator, fieldEditorViewModel, schedulerProvider);
      IComputationParametersVM<ComputationField> computationParametersVM = new PlaceholderComputationParametersVM(fieldSpec, variableRepositoryHelper,
          fieldSpec.VariableFieldSpec.VariableName, dialogService, eventAggregator);
      // The common advanced properties are seeded from the comment and preserve-empty-paragraph
      // settings already stored in the field specification.
      IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM = new AdvancedCommonFieldPropsVM(fieldSpec.VariableFieldSpec.FieldSpec.Comment, fieldSpec.VariableFieldSpec.FieldSpec.PreserveEmptyParagraph);

      // fieldSpec fills both the IAutoChoose and IFieldCreator parameters, and
      // fieldEditorViewModel fills ISelectionMonitor and IUserNotification, so each of those
      // objects serves two roles in the base editor.
      return new ComputationFieldEditorVM(fieldSpec, variableType, fieldSpec.VariableFieldSpec.VariableFormat, component, computationParametersVM, advancedMergeFieldPropsVM, advancedCommonFieldPropsVM, fieldEditorTemplateModel,
          modelHelper, variableRepositoryHelper, fieldSpec, fieldEditorViewModel, eventAggregator, fieldEditorViewModel);
    }

    /// <summary>
    /// Assigning ComputationParametersViewModel here runs its setter, which subscribes to parameter
    /// changes before any edit can occur.
    /// </summary>
    public ComputationFieldEditorVM(IAutoChoose autoChoose, IFieldProperty<CompType> variableType, IFieldProperty<string> variableFormat,
      IVariableComponentNameSelector variableSelector, IComputationParametersVM<ComputationField> computationParametersVM, IAdvancedMergeFieldPropsVM advancedMergeFieldPropsVM, IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM,
      IFieldEditorTemplateModel fieldEditorTemplateModel, IFindReplaceModel modelHelper, IVariableFieldRepositoryHelper repositoryHelper,
      IFieldCreator fieldCreator, ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator, IUserNotification exceptionNotification) :
      base(autoChoose, variableType, variableFormat, variableSelector, advancedMergeFieldPropsVM, advancedCommonFieldPropsVM, fieldEditorTemplateModel, modelHelper, repositoryHelper, fieldCreator, selectionMonitor, eventAggregator, exceptionNotification)
    {
      _modelHelper = modelHelper;
      ComputationParametersViewModel = computationParametersVM;
      // While the selector validates a name, insertion stays disabled; this subscription
      // re-evaluates that state when validation starts or finishes.
      variableSelector.IsValidationPendingChanged += VariableSelector_IsValidationPendingChanged;
      // Only computations whose value is one a field can merge (text, number, date, true/false,
      // multiple choice, image) are accepted as the computed variable.
      variableSelector.AcceptableValueMask = ValueMask.Text | ValueMask.Number | ValueMask.Date | ValueMask.TrueFalse | ValueMask.MultipleChoice | ValueMask.Image;
    }

    /// <summary>
    /// The setter moves the ParametersValuesChanged subscription from the old view model to the new
    /// one, so only the current parameters drive persistence; assigning the same instance does
    /// nothing and raises no notification.
    /// </summary>
    public IComputationParametersVM<ComputationField> ComputationParametersViewModel
    {
      get => _computationParametersViewModel;
      private set
      {
        if (_computationParametersViewModel != value)
        {
          if (_computationParametersViewModel != null)
          {
            _computationParametersViewModel.ParametersValuesChanged -= _computationParametersViewModel_ParametersValuesChanged;
          }
          _computationParametersViewModel = value;
          if (_computationParametersViewModel != null)
          {
            _computationParametersViewModel.ParametersValuesChanged += _computationParametersViewModel_ParametersValuesChanged;
          }
          RaisePropertyChanged();
        }
      }
    }

    /// <summary>
    /// Validation is awaited first so that PersistField and CanExecuteInsert read an up-to-date
    /// AreParametersValid. Inside a field the change is written straight away; outside one, only
    /// the insert command and new-field state are refreshed.
    /// </summary>
    private async void _computationParametersViewModel_ParametersValuesChanged(object sender, EventArgs e)
    {
      await ComputationParametersViewModel.ValidateParameters();
      if (_selectionMonitor.IsSelectionInField)
      {
        PersistField(ComputationParametersViewModel.SelectedField);
      }
      else
      {
        RaiseCanExecuteInsert();
        UpdateIsNewFieldAllowed();
      }
    }
    public override async Task RepositoryChangedRaised()
    {
      // If the model helper's selection is not a ComputationField, SelectedField becomes null and
      // the parameters are rebuilt for a null variable name.
      ComputationParametersViewModel.SelectedField = _modelHelper.SelectedField as ComputationField;
      ComputationParametersViewModel.UpdateParametersForView(ComputationParametersViewModel.SelectedField?.VariableName);
      
      await base.RepositoryChangedRaised();
    }

    public override async Task OnComponentSelectionValidated(ComponentSelectionValidationEventArgs args)
    {
      // The base handler runs first so that VariableComponentNameSelector.ComponentName and
      // SelectedValueType reflect the validated selection before the parameters are rebuilt from
      // them.
      await base.OnComponentSelectionValidated(args);

      ComputationParametersViewModel.UpdateParametersForView(VariableComponentNameSelector.ComponentName);
      await ComputationParametersViewModel.ValidateParameters();
      RaiseCanExecuteInsert();

      /// Selected computed field must be populated after all the parameters have been
      /// added to the ComputationParameters because it calls ToXml on the variables..
      ComputationParametersViewModel.SelectedField = _modelHelper.SelectedField as ComputationField;
      ShowFormatOptions = GetShowFormatOptions();
    }

    public override void PersistField(Field field)
    {
      // Writes when the selection is in a field, or, outside a field, while AreParametersValid is
      // true.
      if (_selectionMonitor.IsSelectionInField || ComputationParametersViewModel.AreParametersValid)
      {
        base.PersistField(field);
      }
    }

    /// <summary>
    /// Writes the current parameter values into the field before it is saved; fields of any other
    /// type are left untouched.
    /// </summary>
    internal override void PersistTypeSpecificData(Field field)
    {
      if (field is ComputationField computationField)
      {
        ComputationParametersViewModel.UpdateFieldParametersForSelectedField(computationField);
      }
    }

    /// <summary>
    /// After saving, the parameters are written again and the saved field becomes SelectedField, so
    /// later parameter edits target the field that now exists.
    /// </summary>
    internal override void OnAfterSaveToField(Field field)
    {
      if (field is ComputationField computationField)
      {
        ComputationParametersViewModel.UpdateFieldParametersForSelectedField(computationField);
        ComputationParametersViewModel.SelectedField = computationField;
      }
    }

    /// <summary>
    /// Only compVarType counts as a variable type this editor accepts for a merge field.
    /// </summary>
    protected override bool IsRecognisedVariableTypeforMergeField(CompType compType) => compType == CompType.compVarType;



    /// <summary>
    /// Set from GetShowFormatOptions after each validated component selection; a notification is
    /// raised only when the value actually changes.
    /// </summary>
    public bool ShowFormatOptions
    {
      get => _showFormatOptions;
      set
      {
        if (value != _showFormatOptions)
        {
          _showFormatOptions = value;
          RaisePropertyChanged();
        }
      }
    }

    public bool GetShowFormatOptions()
    {
      // Format options are hidden for image values and shown for every other type.
      return VariableComponentNameSelector.SelectedValueType != ValType.Image;
    }

    /// <summary>
    /// All three conditions must hold: for example, valid parameters with a selector validation
    /// still pending give false.
    /// </summary>
    protected override bool CanExecuteInsert()
    {
      return _computationParametersViewModel.AreParametersValid && !VariableComponentNameSelector.IsValidationPending && base.CanExecuteInsert();
    }

    private void VariableSelector_IsValidationPendingChanged(object sender, EventArgs e)
    {
      RaiseCanExecuteInsert();
      UpdateIsNewFieldAllowed();
    }
  }
}
