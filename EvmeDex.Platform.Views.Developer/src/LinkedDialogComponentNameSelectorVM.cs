/*
 * View model for choosing the dialog linked to a variable, kept in step with a separate variable
 * name selector. Events from that selector drive this class: its validation reloads the variable's
 * current link, and its start and completion events suppress repository refreshes here.
 * GetComponentActions offers one command at most, picked from whether the named dialog exists and
 * which dialog the variable was last linked to. Each command runs through
 * PerformComponentActionAsync, which looks up both descriptors, runs the repository steps and
 * reloads the link.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    public class LinkedDialogComponentNameSelectorVM : DialogComponentNameSelectorVM, ILinkedDialogComponentNameSelector
    {
        /// <summary>
        /// Name of the dialog the selected variable is linked to, or empty; GetComponentActions
        /// compares the typed name with it to choose between link and re-link commands.
        /// </summary>
        private string _lastDialogLinkedToVariable;
        /// <summary>
        /// Signature of the steps each command runs once PerformComponentActionAsync has looked up
        /// the dialog and variable descriptors.
        /// </summary>
        private delegate Task ActionToPerformAsync(IComponentDescriptor dialogDescriptor, string dialogName, IComponentDescriptor variableDescriptor, bool dialogHasNoErrors);
        /// <summary>
        /// Hides the base member of the same name, so lookups in this class use the variable list
        /// type.
        /// </summary>
        private new CompType _componentType { get; } = CompType.variableListType;
        private IVariableComponentNameSelector _linkedVariableNameSelector;
        /// <summary>
        /// Selector whose pending actions run before any link change; it starts as the linked
        /// variable selector and can be replaced through OverrideComponentActionAntecedent.
        /// </summary>
        private IFieldComponentNameSelector _antecedentVariableNameSelector;
        private ILinkableDialogsCache _linkableDialogCache;
        /// <summary>
        /// True while the variable selector reports a modification in progress; repository change
        /// notifications are ignored during that time.
        /// </summary>
        private bool _executingPerformComponentActions;
        /// <summary>
        /// Set by Validate from whether a dialog name is present and read by IsComponentEditable.
        /// </summary>
        private bool _hasComponentName;


        public LinkedDialogComponentNameSelectorVM(
            IFieldProperty<string> componentName,
            IVariableComponentNameSelector linkedVariableNameSelector,
            IVariableFieldRepositoryHelper repositoryHelper,
            ILinkableDialogsCache linkableDialogCache,
            ISelectionMonitor selectionMonitor,
            IEventAggregator eventAggregator,
            IUserNotification exceptionNotification,
            ISchedulerProvider schedulerProvider
        )
            : base(componentName, repositoryHelper, selectionMonitor, eventAggregator, exceptionNotification, schedulerProvider)
        {
            _linkableDialogCache = linkableDialogCache;
            _linkedVariableNameSelector = linkedVariableNameSelector;
            _antecedentVariableNameSelector = linkedVariableNameSelector;

            // Validation of the variable selector reloads the linked dialog and revalidates this
            // selector; its modification events toggle _executingPerformComponentActions.
            _linkedVariableNameSelector.OnComponentSelectionValidated += LinkedVariableValidationCompleted;
            _linkedVariableNameSelector.ComponentModificationStarted += LinkedVariableNameSelector_ComponentModificationStarted;
            _linkedVariableNameSelector.ComponentModificationCompleted += LinkedVariableNameSelector_ComponentModificationCompleted;

            CreateDialogAndLinkVariableCommand = SetupCommand(CreateDialogAndLinkVariable);
            CreateDialogAndReLinkVariableCommand = SetupCommand(CreateDialogAndReLinkVariable);
            ReLinkDialogCommand = SetupCommand(ReLinkDialog);
            LinkDialogCommand = SetupCommand(LinkDialog);
        }

        /// <summary>
        /// The selection can change only while the repository is writable;
        /// OnRepositoryComponentCollectionChanged re-raises this after each refresh.
        /// </summary>
        public override bool IsSelectionMutable => _repositoryHelper.IsRepositoryWritable();

        private async Task PerformComponentActionAsync(ActionToPerformAsync action)
        {
            try
            {
                // Raised first so listeners know a change is under way; the finally block raises
                // the completion event even when the error check below returns early or a step
                // throws.
                ComponentModificationStarted?.Invoke(this, new EventArgs());

                _isUpdatingComponents = true;
                string dlgName = ComponentName;
                string varName = _linkedVariableNameSelector.ComponentName;

                // No repository step runs unless this selector, the variable selector and the
                // antecedent selector all report no errors.
                if (!_linkedVariableNameSelector.HasNoErrors || !_antecedentVariableNameSelector.HasNoErrors || !HasNoErrors)
                    return;

                // The antecedent's pending actions run first, so whatever they change in the
                // repository is in place before the descriptors are looked up.
                if (_antecedentVariableNameSelector.HasPendingActions)
                    await _antecedentVariableNameSelector.PerformComponentActionsAsync();

                // Either descriptor is null when no component of that name and type exists; each
                // command checks these nulls to decide whether to act.
                IComponentDescriptor variableDescriptor = _repositoryHelper.GetComponentDescriptorByNameAndType(varName, _linkedVariableNameSelector.FilterComponentType);
                IComponentDescriptor dd = _repositoryHelper.GetComponentDescriptorByNameAndType(dlgName, CompMask.M_VARIABLE_LIST);

                await action(dd, dlgName, variableDescriptor, HasNoErrors);
                // Reloads the link from the repository so _lastDialogLinkedToVariable and the
                // shown name match what was just stored.
                GetCurrentLinkedDialog();
            }
            finally
            {
                _isUpdatingComponents = false;
                ComponentModificationCompleted?.Invoke(this, new EventArgs());
            }
        }

        public DelegateCommand LinkDialogCommand { get; private set; }
        private async Task LinkDialog()
        {
            // Links the variable to an existing dialog; does nothing unless both the dialog and
            // the variable are found.
            await PerformComponentActionAsync(async (dd, dlgName, vd, hasNoErrors) =>
            {
                if (dd != null && vd != null)
                {
                    await _repositoryHelper.SetVariableLinkedDialogAsync(vd.Name, dlgName);
                    _lastDialogLinkedToVariable = dlgName;
                }
            });
        }

        public DelegateCommand ReLinkDialogCommand { get; private set; }
        private async Task ReLinkDialog()
        {
            await PerformComponentActionAsync(async (dd, dlgName, vd, hasNoErrors) =>
            {
                if (dd != null && vd != null)
                {
                    await _repositoryHelper.RemoveLinkedVariables(new List<string>() { vd.Name });
                    await _repositoryHelper.SetVariableLinkedDialogAsync(vd.Name, dlgName);
                    _lastDialogLinkedToVariable = dlgName;
                }
            });
        }

        public event EventHandler ComponentModificationStarted;
        public event EventHandler ComponentModificationCompleted;

        public override bool IsComponentEditable
        {
            get
            {
                if (_hasComponentName == false || _linkedVariableNameSelector.HasNoErrors == false)
                    return false;

                return base.IsComponentEditable;
            }
        }

        /// <summary>
        /// Always returns true; results are reported through _hasComponentName, HasValidName and
        /// the IsComponentEditable notification.
        /// </summary>
        public override bool Validate(ComponentCollectionChangedEventArgs args = null)
        {
            base.Validate();
            if (string.IsNullOrEmpty(ComponentName))
                _hasComponentName = false;
            else
                _hasComponentName = true;

            RaisePropertyChanged(nameof(IsComponentEditable));

            // For example, a non-empty name with no errors sets HasValidName true, while an empty
            // name sets it false whatever the errors.
            HasValidName = HasNoErrors && !string.IsNullOrEmpty(ComponentName);
            return true;
        }

        public DelegateCommand CreateDialogAndLinkVariableCommand { get; private set; }
        private async Task CreateDialogAndLinkVariable()
        {
            // Creates the dialog and links the variable only when the variable exists, no dialog
            // of that name exists yet and this selector has no errors.
            await PerformComponentActionAsync(async (dd, dlgName, vd, hasNoErrors) =>
            {
                if (vd != null && dd == null && hasNoErrors)
                {
                    _repositoryHelper.CreateOrUpdateDialog(dlgName);
                    await _repositoryHelper.SetVariableLinkedDialogAsync(vd.Name, dlgName);
                    _lastDialogLinkedToVariable = dlgName;
                }
            });
        }

        public DelegateCommand CreateDialogAndReLinkVariableCommand { get; private set; }
        private async Task CreateDialogAndReLinkVariable()
        {
            // Like CreateDialogAndLinkVariable, except that the variable's existing links are
            // removed before the new link is set.
            await PerformComponentActionAsync(async (dd, dlgName, vd, hasNoErrors) =>
            {
                if (vd != null && dd == null && hasNoErrors)
                {
                    _repositoryHelper.CreateOrUpdateDialog(dlgName);
                    await _repositoryHelper.RemoveLinkedVariables(new List<string>() { vd.Name });
                    await _repositoryHelper.SetVariableLinkedDialogAsync(vd.Name, dlgName);
                    _lastDialogLinkedToVariable = dlgName;
                }
            });
        }

        protected override void OnRepositoryComponentCollectionChanged(ComponentCollectionChangedEventArgs args)
        {
            // Skips refreshes while the variable selector is modifying components, so the
            // repository events raised by that work do not reload state part-way through.
            if (_executingPerformComponentActions)
                return;

            base.OnRepositoryComponentCollectionChanged(args);
            GetCurrentLinkedDialog();
            RaisePropertyChanged(nameof(IsSelectionMutable));
        }
        /// <summary>
        /// Overrides the validation routing for Linkable Dialogs. Includes checks for choices which are valid names which don't exist, validations that are
        /// unique to LinkableDialogs, and checks against the currently selected Variable.
        /// </summary>
        protected override string GetComponentError()
        {
            var dialogName = ComponentName;

            // Checks run in order and the first failure wins: an empty name or one that is not a
            // chosen value gives no error; then name validity, a match with the component type, an
            // existing dialog missing from the linkable cache, and a name equal to the variable's
            // name each return their own message.
            if (string.IsNullOrEmpty(dialogName))
                return string.Empty;
            if (!string.IsNullOrEmpty(dialogName) && !HasChoice)
                return (string.Empty);

            var validationResult = IsNameValidError(dialogName);

            if (!validationResult.Item1)
                return validationResult.Item2;

            string errorMsg = CheckNameMatchesComponentType(dialogName, _componentType);
            if (!string.IsNullOrEmpty(errorMsg))
                return errorMsg;

            bool isDialogLinkableDialog = _linkableDialogCache.IsLinkableDialog(dialogName);
            Dialog d = _repositoryHelper.FindDialog(dialogName);
            // A dialog that exists but is not in the linkable cache gets an error, with its name
            // put into the localized message.
            if (d != null && !isDialogLinkableDialog)
            {
                errorMsg = s_resourceAccessor.GetLocalizedString("DialogNotLinkedToVariables");
                return string.Format(errorMsg, dialogName);
            }

            if (_linkedVariableNameSelector.ComponentName == dialogName)
                return s_resourceAccessor.GetLocalizedString("VarNameAndDialogNameSame");

            return string.Empty;
        }

        public void GetCurrentLinkedDialog()
        {
            try
            {
                IComponentDescriptor dd = null;
                string varName = _linkedVariableNameSelector.ComponentName;

                // With no variable name nothing changes; otherwise the resolved choice takes the
                // linked dialog's name and _lastDialogLinkedToVariable the resulting
                // ComponentName, or both are cleared when no dialog is linked.
                if (!string.IsNullOrEmpty(varName))
                {
                    dd = _repositoryHelper.GetVariableLinkedDialog(varName);
                    if (dd != null)
                    {
                        _componentName.ResolvedChoice = dd.Name ?? string.Empty;
                        _lastDialogLinkedToVariable = this.ComponentName;
                    }
                    else
                    {
                        _componentName.ResolvedChoice = string.Empty;
                        _lastDialogLinkedToVariable = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures go to the user notification service instead of being thrown to the
                // caller.
                _exceptionNotification.RaiseNotificationRequestOfException(ex);
            }
        }

        protected override List<ComponentActionItem> GetComponentActions()
        {
            var varName = _linkedVariableNameSelector.ComponentName;
            var filterCompType = _linkedVariableNameSelector.FilterComponentType;

            List<ComponentActionItem> actions = new List<ComponentActionItem>();

            string dlgName = ComponentName;
            string varTypeText = s_resourceAccessor.GetLocalizedString(filterCompType.ToString() + "_UpperText");
            string infoTextToShow;
            string buttonTextToShow;

            // No actions are offered while either selector has errors or no dialog name is
            // entered.
            if (!HasNoErrors || String.IsNullOrEmpty(ComponentName) || !_linkedVariableNameSelector.HasNoErrors)
                return actions;

            // Four cases: a new dialog with no previous link offers create-and-link; a new dialog
            // when the variable was linked elsewhere offers create-and-relink; an existing dialog
            // with no previous link offers link; an existing dialog different from the previous
            // link offers relink. For example, if the variable was last linked to A and the user
            // types an existing B, only relink is offered; typing A again offers nothing.
            if (!DoesComponentExist)
            {
                if (string.IsNullOrEmpty(_lastDialogLinkedToVariable))
                {
                    infoTextToShow = string.Format(s_resourceAccessor.GetLocalizedString("CreateDialogAndLinkVariabletoDialogText"), dlgName);
                    buttonTextToShow = s_resourceAccessor.GetLocalizedString("CreateDialogAndLinkVariabletoDialogButtonText");
                    actions.Add(new ComponentActionItem { InformationText = infoTextToShow, ButtonText = buttonTextToShow, ButtonCommand = CreateDialogAndLinkVariableCommand });
                }
                else
                {
                    infoTextToShow = string.Format(s_resourceAccessor.GetLocalizedString("LinkVariableToNewDialogText"), varTypeText, varName, _lastDialogLinkedToVariable);
                    buttonTextToShow = s_resourceAccessor.GetLocalizedString("CreateDialogAndReLinkVariabletoDialogButtonText");
                    actions.Add(new ComponentActionItem { InformationText = infoTextToShow, ButtonText = buttonTextToShow, ButtonCommand = CreateDialogAndReLinkVariableCommand });
                }
            }
            else if (DoesComponentExist)
            {
                if (string.IsNullOrEmpty(_lastDialogLinkedToVariable))
                {
                    infoTextToShow = string.Format(s_resourceAccessor.GetLocalizedString("LinkVariableToDialogText"), varTypeText, varName, ComponentName);
                    buttonTextToShow = s_resourceAccessor.GetLocalizedString("LinkVariableToDialogButtonText");
                    actions.Add(new ComponentActionItem { InformationText = infoTextToShow, ButtonText = buttonTextToShow, ButtonCommand = LinkDialogCommand });
                }
                else
                {
                    if (dlgName != _lastDialogLinkedToVariable)
                    {
                        infoTextToShow = string.Format(s_resourceAccessor.GetLocalizedString("LinkVariableToNewDialogText"), varTypeText, varName, _lastDialogLinkedToVariable);
                        buttonTextToShow = s_resourceAccessor.GetLocalizedString("ReLinkVariableToDialogButtonText");
                        actions.Add(new ComponentActionItem { InformationText = infoTextToShow, ButtonText = buttonTextToShow, ButtonCommand = ReLinkDialogCommand });
                    }
                }
            }
            return actions;
        }

        /// <summary>
        /// Fills in the suggested name when nothing is chosen and runs pending actions only when
        /// there are no errors. It then returns the component with the chosen name, or null when no
        /// component of that name and type exists.
        /// </summary>
        public async override Task<Component> CreateOrGetComponentAsync()
        {
            Component comp = null;
            string dialogName = ComponentName;

            if (!HasChoice)
            {
                _componentName.MakeSuggestionChoice();
            }

            if (HasNoErrors)
                await PerformComponentActionsAsync();

            // dialogName is read again after MakeSuggestionChoice, so the lookup uses the chosen
            // name.
            dialogName = ComponentName;
            var descriptor = _repositoryHelper.GetComponentDescriptorByNameAndType(dialogName, _componentType);
            if (descriptor != null)
                comp = descriptor.GetComponent(true);

            return comp;
        }

        private async Task SetLinkedDialog()
        {
            var dlgName = ComponentName;
            Dialog linkedDialog = _repositoryHelper.FindDialog(dlgName);

            string linkedVariableName = _linkedVariableNameSelector.ComponentName;

            await _repositoryHelper.SetVariableLinkedDialogAsync(linkedVariableName, dlgName);
        }

        private async Task DoUnLinkDialog(string linkedVariableName)
        {
            await _repositoryHelper.RemoveLinkedVariables(new List<string>() { linkedVariableName });
        }

        private void LinkedVariableValidationCompleted(object sender, ComponentSelectionValidationEventArgs args)
        {
            // Choosing an existing variable loads its current link; choosing a new name clears the
            // remembered link, so only the create-and-link or link commands can be offered.
            if (args.IsExistingComponentNameSelected)
                GetCurrentLinkedDialog();
            else
                _lastDialogLinkedToVariable = String.Empty;

            Validate();
        }

        private void LinkedVariableNameSelector_ComponentModificationCompleted(object sender, EventArgs e)
        {
            _executingPerformComponentActions = false;
        }

        private void LinkedVariableNameSelector_ComponentModificationStarted(object sender, EventArgs e)
        {
            _executingPerformComponentActions = true;
        }

        /// <summary>
        /// Replaces the selector that PerformComponentActionAsync checks for errors and whose
        /// pending actions it runs before any link change.
        /// </summary>
        public void OverrideComponentActionAntecedent(IFieldComponentNameSelector selector)
        {
            _antecedentVariableNameSelector = selector;
        }
    }
}
