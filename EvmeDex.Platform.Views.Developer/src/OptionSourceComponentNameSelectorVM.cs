/*
 * Lets the user pick, create or change the option source of a selection variable, keeping that
 * choice in step with two linked selectors: one for the variable and one for a linked dialog. It
 * listens to the modification start and completion events of both selectors. The resulting flags
 * make it ignore repository change notifications while either selector is writing. Both commands
 * go through PerformComponentActionAsync, which first runs a pending linked action, then looks up
 * the variable and option source descriptors and applies the change. GetComponentError and
 * GetComponentActions read the same state to decide which error to show and which create, set or
 * update button to offer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;

namespace EvmeDex.Platform.Views.Developer
{
    public class OptionSourceComponentNameSelectorVM : QueryComponentNameSelectorVM, IOptionSourceComponentNameSelector
    {
        private delegate Task ActionToPerformAsync(IComponentDescriptor dialogDescriptor, string dialogName, IComponentDescriptor variableDescriptor, bool dialogHasNoErrors);
        /// <summary>
        /// These are the component types a chosen name must match in CheckNameMatchesComponentType:
        /// variable list, fixed table or table variable.
        /// </summary>
        private CompType[] _componentTypes { get; } = new CompType[] { CompType.variableListType, CompType.fixedTableType, CompType.tableVarType };

        #region Private Fields

        /// <summary>
        /// Holds the option source currently recorded on the linked variable in the repository. It
        /// is empty when the variable has none or is not an existing one. GetComponentActions
        /// compares the chosen name against it.
        /// </summary>
        private string _lastOptionSourceName;
        private readonly IDialogService _dialogService;
        private IVariableComponentNameSelector _linkedVariableNameSelector;
        private ILinkedDialogComponentNameSelector _linkedDialogNameSelector;
        /// <summary>
        /// True between the linked variable selector's modification start and completion events.
        /// While set, this selector skips repository change handling and the variable's validation
        /// callback.
        /// </summary>
        private bool _executingVarPerformComponentActions = false;
        /// <summary>
        /// Works the same way for the linked dialog selector. It also stops
        /// PerformComponentActionAsync from starting that selector's pending actions again while
        /// they are already running.
        /// </summary>
        private bool _executingDlgPerformComponentActions = false;
        /// <summary>
        /// GetComponentError sets this when the option source is a record with no fields or no key
        /// field. HasNoErrors then stays true, so those messages act as warnings rather than
        /// blocking errors.
        /// </summary>
        private bool _ignoreErrors = false;
        private bool _hasComponentName = false;
        #endregion

        public OptionSourceComponentNameSelectorVM(IDialogService dialogService, IFieldProperty<string> componentName, IVariableComponentNameSelector linkedVariableNameSelector, ILinkedDialogComponentNameSelector linkedDialogNameSelector, 
                                        IVariableFieldRepositoryHelper repositoryHelper, ISelectionMonitor selectionMonitor,
                                        IEventAggregator eventAggregator, IUserNotification exceptionNotification, ISchedulerProvider schedulerProvider) : base(componentName, repositoryHelper, selectionMonitor, eventAggregator, 
                                                                                                                exceptionNotification, schedulerProvider)
        {
            if (linkedDialogNameSelector == null)
            {
                throw new ArgumentNullException("linkedDialogNameSelector");
            }

            // The modification events tell this selector when either linked selector is writing to
            // the repository. The variable selector's validation event keeps the current option
            // source in step with the chosen variable.
            _linkedDialogNameSelector = linkedDialogNameSelector;
            _linkedDialogNameSelector.ComponentModificationStarted += DialogNameSelector_ComponentModificationStarted;
            _linkedDialogNameSelector.ComponentModificationCompleted += DialogNameSelector_ComponentModificationCompleted;
            _dialogService = dialogService;
            _linkedVariableNameSelector = linkedVariableNameSelector;
            _linkedVariableNameSelector.OnComponentSelectionValidated += LinkedVariableValidationCompleted;

            _linkedVariableNameSelector.ComponentModificationStarted += LinkedVariableNameSelector_ComponentModificationStarted;
            _linkedVariableNameSelector.ComponentModificationCompleted += LinkedVariableNameSelector_ComponentModificationCompleted;

            CreateOptionSourceAndSetCommand = SetupCommand(CreateOptionSourceAndSet);
            SetOptionSourceCommand = SetupCommand(SetOptionSource);

            // The inherited component refresh runs last, once the commands and subscriptions are
            // in place.
            UpdateComponents();
        }

        public override bool IsSelectionMutable => _repositoryHelper.IsRepositoryWritable();

        /// <summary>
        /// Perform all necessary component and variable modifications in the repository as a single antecedent action
        /// </summary>
        private async Task PerformComponentActionAsync(ActionToPerformAsync action)
        {
            // Note - we perform the dependent actions directly here rather than call the base implementation 
            // because the linked repeated dialog and option source selectors are linked to the each so actions
            // get tied together and we need to monitor when those methods are called.
            try
            {
                // While this flag is set, Validate and GetComponentError return early, so
                // intermediate repository states are not reported as errors. The finally block
                // clears it.
                _isUpdatingComponents = true;
                // Both names are captured before any pending linked action runs, and the lookups
                // and the action below use these captured values.
                string dlgName = ComponentName;
                string varName = _linkedVariableNameSelector.ComponentName;
                // An error in either this selector or the linked variable aborts the operation.
                // The finally block still clears the flag and revalidates.
                if (!_linkedVariableNameSelector.HasNoErrors || !this.HasNoErrors)
                {
                    return;
                }

                // At most one linked selector runs its pending actions here. The dialog selector
                // goes first unless its actions are already executing; otherwise the variable
                // selector's pending actions run.
                if (_linkedDialogNameSelector.HasPendingActions && !_executingDlgPerformComponentActions)
                {
                    await _linkedDialogNameSelector.PerformComponentActionsAsync();
                }
                else if (_linkedVariableNameSelector.HasPendingActions)
                {
                    await _linkedVariableNameSelector.PerformComponentActionsAsync();
                }

                // Either descriptor is null when no component with that name and type exists, and
                // each action decides from these nulls whether it can go ahead.
                var vd = _repositoryHelper.GetComponentDescriptorByNameAndType(varName, _linkedVariableNameSelector.FilterComponentType);
                var od = _repositoryHelper.GetComponentDescriptorByNameAndType(dlgName, OptionSourceAndSelectionVariableInfo.optionSourceMask);
                await action(od, dlgName, vd, HasNoErrors);
                // Re-reads the variable's option source from the repository, so ComponentName and
                // _lastOptionSourceName reflect what the action wrote.
                GetCurrentOptionSource();
            }
            finally
            {
                _isUpdatingComponents = false;
                Validate();
            }
        }

        public DelegateCommand SetOptionSourceCommand { get; private set; }

        private async Task SetOptionSource()
        {
            await PerformComponentActionAsync(async (osd, osName, vd, hasNoErrors) =>
            {
                // Both the option source and the variable must already exist; otherwise nothing is
                // written, and GetCurrentOptionSource then reloads the repository's value.
                if (osd != null && vd != null && hasNoErrors)
                {
                    _repositoryHelper.SetSelectionVariableOptionSource(vd.Name, osName);
                    _lastOptionSourceName = osName;
                }
                await Task.CompletedTask;
            });
        }

        public override bool HasNoErrors
        {
            // The warnings flagged by GetComponentError (a record without fields or without a key)
            // count as no error here.
            get { return _ignoreErrors || base.HasNoErrors; }
        }

        public override bool IsComponentEditable
        {
            get
            {
                // Editing needs a chosen name and an error-free linked variable before the base
                // rules are even consulted.
                if (!_hasComponentName || !_linkedVariableNameSelector.HasNoErrors)
                {
                    return false;
                }
                return base.IsComponentEditable;
            }
        }

        #region Validate

        public override bool Validate(ComponentCollectionChangedEventArgs args = null)
        {
            // Returning false here skips validation while PerformComponentActionAsync is running.
            // Its finally block calls Validate again once the flag is cleared.
            if (_isUpdatingComponents)
            {
                return false;
            }

            base.Validate();

            if (string.IsNullOrEmpty(ComponentName))
            {
                _hasComponentName = false;
            }
            else
            {
                _hasComponentName = true;
            }
            RaisePropertyChanged(nameof(IsComponentEditable));
            // A name counts as valid only when it is non-empty and error-free, and the warning
            // cases still count as error-free.
            HasValidName = HasNoErrors && !string.IsNullOrEmpty(ComponentName);

            return true;
        }

        #endregion

        protected override CompMask CompMask => OptionSourceAndSelectionVariableInfo.optionSourceMask;

        protected override string WhatWillBeCreated => string.Empty;

        public DelegateCommand CreateOptionSourceAndSetCommand { get; private set; }

        private async Task CreateOptionSourceAndSet()
        {
            await PerformComponentActionAsync(async (osd, osNAme, vd, hasNoErrors) =>
            {
                // Creation is offered only when the variable exists, no option source with that
                // name exists, there are no errors, and the name is not the literal "BUILTIN".
                if (vd != null && osd == null && hasNoErrors && osNAme != "BUILTIN")
                {
                    var request = new SelectNewComponentTypeInteractionRequest(ComponentManagerViewResources.SelectNewOptionSourceTypeTitle)
                    {
                        AvailableComponentTypes = new HashSet<CompType> { CompType.fixedTableType, CompType.variableListType },
                        ComponentName = osNAme,
                        IsNameValidAsComponentName = (name) =>
                        {
                            // The dialog's name check returns an error message for a name that is
                            // already in use, and an empty string for an acceptable one.
                            return _repositoryHelper.DoesComponentNameAlreadyExist(name) ? string.Format(ComponentManagerViewResources.InvalidName_GenericComponentExists, name) : string.Empty;
                        }
                    };
                    _dialogService.ShowNotification("SelectNewComponentTypeView", request, r =>
                    {
                        // Nothing is created if the dialog is cancelled or confirmed without a
                        // type. On success, the variable is pointed at the new source using the
                        // name from the request, which the user may have changed in the dialog.
                        if (request.Confirmed)
                        {
                            if (request.ComponentType.HasValue)
                            {
                                _repositoryHelper.CreateOptionSource(request.ComponentName, request.ComponentType.Value);
                                _repositoryHelper.SetSelectionVariableOptionSource(vd.Name, request.ComponentName);
                                _lastOptionSourceName = request.ComponentName;
                            }
                        }
                    });
                }
                await Task.CompletedTask;
            });

        }

        protected override void OnRepositoryComponentCollectionChanged(ComponentCollectionChangedEventArgs args)
        {
            // Intermediate repository changes made by either linked selector are ignored here
            // while it is writing.
            if (_executingVarPerformComponentActions || _executingDlgPerformComponentActions)
            {
                return;
            }
            base.OnRepositoryComponentCollectionChanged(args);
            // After the base refresh, the choice is synced again with the variable's recorded
            // option source. IsSelectionMutable is raised so bound views re-read whether the
            // repository is writable.
            GetCurrentOptionSource();
            RaisePropertyChanged(nameof(IsSelectionMutable));
        }

        /// <summary>
        /// The name is validated only for an existing field, or once the linked variable has a
        /// choice.
        /// </summary>
        protected override bool ValidateComponentName => IsExistingField || _linkedVariableNameSelector.HasChoice;

        protected override string GetComponentError()
        {
            // This is skipped in the middle of an update, so no message is produced for transient
            // state.
            if (_isUpdatingComponents)
            {
                return string.Empty;
            }

            // The checks run in order and the first failure wins: empty name, name validity,
            // matching type, repeated dialog, a name different from the variable's, then a record
            // with fields and a key field.
            string name = ComponentName;
            // This is reset on every evaluation, so a warning from an earlier name does not
            // linger; only the two record checks below set it again.
            _ignoreErrors = false;
            if (name == "")
            {
                return FieldEditorLocResources.MissingOptionSourceErrorText;
            }

            var result = IsNameValidError(name);
            if (!result.Item1)
            {
                return result.Item2;
            }

            string nameError = CheckNameMatchesComponentType(name, _componentTypes);
            if (!string.IsNullOrEmpty(nameError))
            {
                return nameError;
            }

            var dialog = _repositoryHelper.FindDialog(ComponentName);
            // An existing dialog with this name is accepted only if it is repeated.
            if (dialog != null && !dialog.IsRepeated)
            {
                return string.Format(FieldEditorLocResources.RepeatedDialgRequiredForOptionSource, ComponentName);
            }

            if (_linkedVariableNameSelector.ComponentName == name)
            {
                return s_resourceAccessor.GetLocalizedString("OptionSourceAndSelectionVariableNameSame");
            }
            if (!string.IsNullOrWhiteSpace(name))
            {
                var d = _repositoryHelper.GetComponentDescriptor(name);
                if (d != null)
                {
                    var comp = d.GetComponent(true) as IRecordComponent;
                    if (comp != null)
                    {
                        // For example, choosing an existing fixed table that has fields but none
                        // marked as key returns the no-key message, while HasNoErrors stays true.
                        if (!comp.HasFields)
                        {
                            _ignoreErrors = true;
                            return string.Format(s_resourceAccessor.GetLocalizedString("OptionSourceNoFields"), name);
                        }
                        else if (!comp.Fields.Any(f => f.IsKey))
                        {
                            _ignoreErrors = true;
                            return string.Format(s_resourceAccessor.GetLocalizedString("OptionSourceNoKey"), name);
                        }
                    }
                }
            }

            return string.Empty;
        }

        public void GetCurrentOptionSource()
        {
            try
            {
                string varName = _linkedVariableNameSelector.ComponentName;
                // When no variable is chosen, both the current choice and _lastOptionSourceName
                // are left unchanged.
                if (!string.IsNullOrEmpty(varName))
                {
                    var osName = _repositoryHelper.GetSelectionVariableOptionSource(varName);
                    // A null result means the variable has no option source, so the choice and the
                    // recorded name are cleared to empty.
                    if (osName != null)
                    {
                        _componentName.ResolvedChoice = osName;
                        _lastOptionSourceName = ComponentName;
                    }
                    else
                    {
                        _componentName.ResolvedChoice = string.Empty;
                        _lastOptionSourceName = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // Repository failures here are reported to the user instead of being rethrown to
                // the caller.
                _exceptionNotification.RaiseNotificationRequestOfException(ex);
            }

        }

        protected override List<ComponentActionItem> GetComponentActions()
        {
            string variableName = _linkedVariableNameSelector.ComponentName;
            CompType componentType = _linkedVariableNameSelector.FilterComponentType;
            var componentActionItems = new List<ComponentActionItem>();
            string osName = ComponentName;
            // The resource key is built from the variable type's name; for example,
            // multiSelectVarType looks up "multiSelectVarType_UpperText".
            string typeText = s_resourceAccessor.GetLocalizedString(componentType.ToString() + "_UpperText");

            // No actions are offered while this selector or the linked variable has errors, or
            // while no name is chosen.
            if (!HasNoErrors || String.IsNullOrEmpty(ComponentName) || !_linkedVariableNameSelector.HasNoErrors)
            {
                return componentActionItems;
            }

            // There are four possible outcomes. A new name with no recorded source offers
            // create-and-set, and a new name replacing a recorded source offers create-and-update.
            // An existing name for a variable without a source offers set, and an existing name
            // that differs from the recorded one offers update.
            if (!DoesComponentExist)
            {
                if (string.IsNullOrEmpty(_lastOptionSourceName))
                {
                    string informationText = string.Format(s_resourceAccessor.GetLocalizedString("CreateOptionSourceAndSetOnSelectionText"), osName);
                    string buttonText = s_resourceAccessor.GetLocalizedString("CreateOptionSourceAndSetOnVariableButtonText");
                    componentActionItems.Add(new ComponentActionItem { InformationText = informationText, ButtonText = buttonText, ButtonCommand = CreateOptionSourceAndSetCommand });
                }
                else
                {
                    // Single- and multi-select variables reuse the create wording, filled with the
                    // previously recorded name. Other variable types get the update wording,
                    // naming the type, the variable and the old source.
                    string informationText = (componentType == CompType.multiSelectVarType || componentType == CompType.singleSelectVarType) ?
                           string.Format(s_resourceAccessor.GetLocalizedString("CreateOptionSourceAndSetOnSelectionText"), _lastOptionSourceName) :
                           string.Format(s_resourceAccessor.GetLocalizedString("UpdateSelectionVariableOptionSourceText"), typeText, variableName, _lastOptionSourceName);
                    string buttonText = s_resourceAccessor.GetLocalizedString("CreateOptionSourceAndUpdateVariableButtonText");
                    componentActionItems.Add(new ComponentActionItem { InformationText = informationText, ButtonText = buttonText, ButtonCommand = CreateOptionSourceAndSetCommand });
                }
            }
            else
            {
                if (string.IsNullOrEmpty(_lastOptionSourceName))
                {
                    string informationText = string.Format(s_resourceAccessor.GetLocalizedString("SetOptionSourceText"), typeText, variableName, ComponentName);
                    string buttonText = s_resourceAccessor.GetLocalizedString("SetSelectionVariableOptionSourceButtonText");
                    componentActionItems.Add(new ComponentActionItem { InformationText = informationText, ButtonText = buttonText, ButtonCommand = SetOptionSourceCommand });
                }
                else if (osName != _lastOptionSourceName)
                {
                    string informationText = string.Format(s_resourceAccessor.GetLocalizedString("UpdateSelectionVariableOptionSourceText"), typeText, variableName, _lastOptionSourceName);
                    string buttonText = s_resourceAccessor.GetLocalizedString("UpdateSelectionVariableOptionSourceButtonText");
                    componentActionItems.Add(new ComponentActionItem { InformationText = informationText, ButtonText = buttonText, ButtonCommand = SetOptionSourceCommand });
                }
            }

            return componentActionItems;
        }

        #region Overrides

        public override async Task<Component> CreateOrGetComponentAsync()
        {
            Component component = null;
            // This first read is replaced below, after a suggested name may have been accepted.
            string dialogName = ComponentName;

            // If no choice has been made, the suggested name is accepted before creating anything.
            if (!HasChoice)
            {
                _componentName.MakeSuggestionChoice();
            }

            if (HasNoErrors)
            {
                // Pending actions run only when HasNoErrors is true, which includes the warning
                // cases.
                await PerformComponentActionsAsync();
            }

            // The lookup uses the chosen name. It returns null if the actions did not run or failed,
            // and null is then returned.
            dialogName = ComponentName;
            var cd = _repositoryHelper.GetComponentDescriptorByNameAndType(dialogName, CompMask);
            if (cd != null)
            {
                component = cd.GetComponent(true);
            }
            return component;
        }

        #endregion

        #region Event Handlers

        private void LinkedVariableValidationCompleted(object sender, ComponentSelectionValidationEventArgs args)
        {
            if (_executingVarPerformComponentActions)
            {
                return;
            }
            // A variable that is not an existing component has no recorded option source, so the
            // last name is cleared rather than read from the repository.
            if (args.IsExistingComponentNameSelected)
            {
                GetCurrentOptionSource();
            }
            else
            {
                _lastOptionSourceName = string.Empty;
            }
            Validate();
        }

        /// <summary>
        /// These four handlers only bracket each linked selector's writes with its flag. Each flag
        /// is cleared only by the matching completion event.
        /// </summary>
        private void LinkedVariableNameSelector_ComponentModificationCompleted(object sender, System.EventArgs e)
        {
            _executingVarPerformComponentActions = false;
        }

        private void LinkedVariableNameSelector_ComponentModificationStarted(object sender, System.EventArgs e)
        {
            _executingVarPerformComponentActions = true;
        }

        private void DialogNameSelector_ComponentModificationCompleted(object sender, System.EventArgs e)
        {
            _executingDlgPerformComponentActions = false;
        }

        private void DialogNameSelector_ComponentModificationStarted(object sender, System.EventArgs e)
        {
            _executingDlgPerformComponentActions = true;
        }
        #endregion
    }
}
