/*
 * Edits a dialog element that links to a computed variable by name. LinkTarget maps to
 * ScriptLink.ComputedVariableName, with "NONE" stored when there is no link. Setting LinkTarget
 * can also rename the element to a suggested name within the same undo group, and then re-runs
 * validation. A validation rule checks the target's name syntax, whether it exists, and its type.
 * The result is copied into InvalidScriptLinkTargetError, which drives HasScriptLinkTargetError
 * and whether the Edit command is enabled. The Edit and Create commands both create a missing
 * computed variable with an undefined result type. Edit then asks for it to be opened, while
 * Create publishes it for background editing.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Developer.Services;
using MvvmValidation;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class ScriptLinkDialogElementViewModel : BaseLinkDialogElementViewModel
    {
        public ScriptLinkDialogElementViewModel(Component component,
            IDialogService dialogService,
            IMergeTextService mergeTextService,
            IAdvancedMergeFieldService advancedMergeFieldService,
            IComponentManagementService componentManagementService,
            IEventAggregator eventAggregator,
            IComponentRepositoryContext context,
            IComponentTranslationService componentTranslationService,
            ITestBrowserService testBrowserService,
            ISchedulerProvider schedulerProvider,
            bool isNewComponent,
            bool isModal) : base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal)
        {
            // The type check guarantees that the ScriptLink cast below succeeds for this
            // component.
            if (!(component is ScriptLinkDialogElement))
            {
                throw new ArgumentOutOfRangeException("component");
            }
            // This flag only decides which button the "does not exist" message tells the user to
            // click.
            IsNewComponent = isNewComponent;
            EditScriptComponentCommand = new DelegateCommand(EditScriptComponent, CanEditScriptComponent);
            CreateScriptComponentCommand = new DelegateCommand(CreateScriptComponent, CanCreateScriptComponent);

            ScriptLinkValidator = new ValidationHelper();
            // The handler is attached before the first Validate call, so the initial result
            // already fills InvalidScriptLinkTargetError.
            ScriptLinkValidator.ResultChanged += ScriptLinkValidator_ResultChanged;
            ScriptLinkValidator.AddRule(() => LinkTarget, () => ValidateScriptLinkTarget());
            // Validating once at construction means an existing bad target shows its error as soon
            // as the editor appears.
            ScriptLinkValidator.Validate(() => LinkTarget);
        }

        public override void SubscribeToEvents()
        {
            // The subscription is counted through _refCount, so every SubscribeToEvents call must
            // be paired with an UnSubscribeFromEvents call.
            _eventAggregator.SubscribeToEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(_componentCollection_ComponentCollectionChanged, ref _refCount);
            base.SubscribeToEvents();
        }

        public override void UnSubscribeFromEvents()
        {
            _eventAggregator.UnSubscribeFromEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(_componentCollection_ComponentCollectionChanged, ref _refCount);
            base.UnSubscribeFromEvents();
        }

        /// <summary>
        /// Adding or removing components can change whether the target exists. For that reason the
        /// list, the validation and the Create command's enabled state are all refreshed.
        /// </summary>
        private void _componentCollection_ComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("ComputationList");
            ScriptLinkValidator.Validate(() => LinkTarget);
            CreateScriptComponentCommand.RaiseCanExecuteChanged();
        }

        public bool IsNewComponent { get; }

        private ValidationHelper ScriptLinkValidator { get; set; }

        public override string SuggestedName
        {
            get
            {
                // For example, the target Total yields the localized element name followed by
                // "_Total", which is then passed through SanitizeName.
                return SanitizeName(EvmeDex.Platform.Views.Common.LocalResources.ViewsResources.ScriptLinkDialogElement + "_" + LinkTarget);
            }
        }

        public bool HasScriptLinkTargetError
        {
            get
            {
                return !String.IsNullOrEmpty(InvalidScriptLinkTargetError);
            }
        }

        private string _invalidScriptLinkTargetError;
        public string InvalidScriptLinkTargetError
        {
            get
            {
                return _invalidScriptLinkTargetError;
            }
            set
            {
                if (_invalidScriptLinkTargetError != value)
                {
                    _invalidScriptLinkTargetError = value;
                    RaisePropertyChanged("InvalidScriptLinkTargetError");
                    RaisePropertyChanged("HasScriptLinkTargetError");
                    EditScriptComponentCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private void ScriptLinkValidator_ResultChanged(object sender, ValidationResultChangedEventArgs e)
        {
            // A valid result stores an empty string, which makes HasScriptLinkTargetError false.
            // Multiple errors are joined with CRLF.
            InvalidScriptLinkTargetError = ScriptLinkValidator.GetResult().IsValid ? string.Empty : string.Join("\r\n", ScriptLinkValidator.GetResult().ErrorList);
        }

        private RuleResult ValidateScriptLinkTarget()
        {
            // An empty target means no link and is valid.
            if (!string.IsNullOrEmpty(LinkTarget))
            {
                string error;
                if (!NameChecker.IsValidName(LinkTarget, out error))
                {
                    return RuleResult.Invalid(error);
                }

                // The checks run in a fixed order: name syntax first, then existence, then
                // component type. Only the first failure is reported.
                var comp = Context.FindComponent(LinkTarget);
                if (comp == null)
                {
                    if (IsNewComponent)
                    {
                        return RuleResult.Invalid(string.Format("'{0}' does not exist. Click the New Component button to create it.", LinkTarget));
                    }
                    return RuleResult.Invalid(string.Format("'{0}' does not exist. Click the Edit Component button to create it.", LinkTarget));
                }

                // The name exists but belongs to a component of a different type. The message
                // names both that component's type and the expected variable type.
                if (comp.CompType != CompType.compVarType)
                {
                    return RuleResult.Invalid(string.Format(ComponentManagerViewResources.InvalidName_AlreadyExists, ComponentDisplayInfo.CompTypeDataMap[comp.CompType].ItemName, ComponentDisplayInfo.CompTypeDataMap[CompType.compVarType].ItemName));
                }
            }
            return RuleResult.Valid();
        }

        private ScriptLinkDialogElement ScriptLink
        {
            get
            {
                return (ScriptLinkDialogElement)Component;
            }
        }

        public List<string> ComputationList
        {
            get
            {
                // Every read queries the repository again for all computed variables; the list is
                // not cached.
                IQueryResult<IComponentDescriptor> computations = Context.QueryComponents(CompMask.M_COMPUTED_VAR);
                return computations.Items.ToList().ConvertAll((c) => c.Name);
            }
        }

        public override string LinkTarget
        {
            get
            {
                // The stored "NONE" value stands for no link and is shown as an empty target.
                if (ScriptLink == null || ScriptLink.ComputedVariableName == "NONE")
                {
                    return string.Empty;
                }
                return ScriptLink.ComputedVariableName;
            }
            set
            {
                // Null or empty input stores "NONE", and other input is trimmed. A whitespace-only
                // input such as "  " trims to an empty string, which is stored as is.
                string newComputedVariableName = string.IsNullOrEmpty(value) ? "NONE" : value.Trim();
                if (ScriptLink.ComputedVariableName != newComputedVariableName)
                {
                    // The link change and the optional rename share one undo group, so a single
                    // undo reverts both. The rename happens only when CanRenameInPlace and
                    // _useSuggestedName are both set.
                    using (Context.Repository.UndoGroup())
                    {
                        ScriptLink.ComputedVariableName = newComputedVariableName;
                        if (CanRenameInPlace && _useSuggestedName)
                        {
                            Name = SuggestedName;
                        }
                    }
                    EditScriptComponentCommand.RaiseCanExecuteChanged();
                    CreateScriptComponentCommand.RaiseCanExecuteChanged();
                    RaisePropertyChanged("LinkTarget");
                    // Validation runs after the new name is stored, because the rule reads
                    // LinkTarget.
                    ScriptLinkValidator.Validate(() => LinkTarget);
                }
            }
        }

        public DelegateCommand EditScriptComponentCommand { get; }

        private bool CanEditScriptComponent()
        {
            string message;
            // Edit is enabled when the target is non-blank and either has no validation error or
            // is a well-formed name that does not exist yet. This means the "does not exist" error
            // still allows Edit, since Edit creates the variable. A bad name or a wrong-type match
            // disables it.
            return !string.IsNullOrWhiteSpace(LinkTarget)
                && (string.IsNullOrWhiteSpace(InvalidScriptLinkTargetError)
                || (NameChecker.IsValidName(LinkTarget, out message) 
                    && Context.FindComponent(LinkTarget) == null));
        }

        private void EditScriptComponent()
        {
            // A new computed variable is created only when the name is neither among the
            // computations nor used by any other component.
            if (ComputationList.IndexOf(LinkTarget) < 0 && Context.FindComponent(LinkTarget) == null)
            {
                try
                {
                    using (Context.Repository.UndoGroup())
                    {
                        // The result type is set only when Create actually returns a
                        // ComputedVariable.
                        if (Context.Repository.Create(LinkTarget, DialogItemType.ComputedVariable) is ComputedVariable c)
                        {
                            c.ResultType = EvmeDex.Platform.Answers.ValType.Undefined;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Exception(ex);
                    // If creation fails, the exception is logged and the open event is not
                    // published.
                    return;
                }
            }
            // Only descriptors whose Name exactly equals LinkTarget are kept for opening.
            IEnumerable<IComponentDescriptor> descriptors = Context.QueryComponents(LinkTarget, CompMask.M_COMPUTED_VAR).Items.Where((d) => d.Name == LinkTarget);
            _eventAggregator.GetEvent<OpenComponentsEvent>().Publish(descriptors);
        }

        public DelegateCommand CreateScriptComponentCommand { get; }

        private bool CanCreateScriptComponent()
        {
            string message;
            // Create is enabled only for a well-formed name that no component uses yet.
            return NameChecker.IsValidName(LinkTarget, out message) && Context.FindComponent(LinkTarget) == null;
        }

        private void CreateScriptComponent()
        {
            // The existence check is repeated at execution time. If the name is taken by then,
            // nothing happens.
            if (Context.FindComponent(LinkTarget) == null)
            {
                try
                {
                    ComputedVariable comp = null;
                    using (Context.Repository.UndoGroup())
                    {
                        comp = Context.Repository.Create(LinkTarget, DialogItemType.ComputedVariable) as ComputedVariable;
                        if (comp != null)
                        {
                            comp.ResultType = EvmeDex.Platform.Answers.ValType.Undefined;
                        }
                    }
                    if (comp != null)
                    {
                        // The new variable is published only after its undo group has closed.
                        _eventAggregator.GetEvent<EditComponentInBackgroundEvent>().Publish(comp);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Exception(ex);
                }
            }
        }
        protected override void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Model changes to ComputedVariableName, for example through undo, are re-announced as
            // LinkTarget so the bound field refreshes.
            if (e.PropertyName == "ComputedVariableName")
            {
                RaisePropertyChanged("LinkTarget");
            }
            base.component_PropertyChanged(sender, e);
        }

        protected override string GetVMPropertyFromComponentProperty(string propertyName)
        {
            // Maps the model name to LinkTarget for callers that translate component properties
            // into view model properties. All other names are left to the base.
            if (propertyName == "ComputedVariableName")
            {
                return "LinkTarget";
            }
            return base.GetVMPropertyFromComponentProperty(propertyName);
        }
    }
}
