/*
 * Edits script-based components, computations (ComputedVariable) and dialogs (Dialog), in the
 * component studio, and exposes their script text, result type, parameters and local variables to
 * the view. A factory checks the edit context and component type before construction. The
 * constructor wires the list commands. InitializeAsync selects the Script panel and, for
 * computations, subscribes to component collection events. UpdateComponentAsync hooks
 * collection-change handlers on the component and builds a fresh ComponentsViewModel. The add,
 * rename, remove and move commands change the component's own collections and raise the Has*
 * notifications and command re-evaluations the view binds to, and Dispose unhooks the handlers and
 * disposes the edit context and components view model it owns.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public partial class ScriptComponentViewModel : VariableComponentViewModel
    {
        #region Static Methods

        /// <summary>
        /// Checks its input before constructing. A null context throws ArgumentNullException. A
        /// component whose type is neither computation (compVarType) nor dialog (variableListType)
        /// throws ArgumentException with a localized message. A context whose component is null
        /// passes both checks and is constructed.
        /// </summary>
        public static ScriptComponentViewModel FactoryMethod(
            ComponentScriptEditContext scriptEditcontext,
            IComponentTranslationService componentTranslationService,
            IDialogService dialogService,
            IMergeTextService mergeTextService,
            IAdvancedMergeFieldService advancedMergeFieldService,
            IComponentManagementService componentManagementService,
            IEventAggregator eventAggregator,
            ITestBrowserService testBrowserService,
            ISchedulerProvider schedulerProvider,
            bool isModal)
        {
            if (scriptEditcontext == null)
            {
                throw new ArgumentNullException("scriptEditContext");
            }

            if (scriptEditcontext.Component != null)
            {
                if (scriptEditcontext.Component.CompType != CompType.compVarType && scriptEditcontext.Component.CompType != CompType.variableListType)
                {
                    throw new ArgumentException(s_resourceAccessor.GetLocalizedString("Error_CannotCreateScriptComponentVM"));
                }
            }

            return new ScriptComponentViewModel(scriptEditcontext, componentTranslationService, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, testBrowserService, schedulerProvider, isModal);
        }

        #endregion

        #region Constructor

        /// <summary>For the XAML designer only.</summary>
        protected ScriptComponentViewModel()
        {
        }

        /// <summary>
        /// Edits the component of the script edit context in that context's repository.
        /// </summary>
        protected ScriptComponentViewModel(ComponentScriptEditContext scriptEditContext, IComponentTranslationService componentTranslationService,
            IDialogService dialogService, IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService,
            IComponentManagementService componentManagementService, IEventAggregator eventAggregator, ITestBrowserService testBrowserService,
            ISchedulerProvider schedulerProvider, bool isModal)
            : base(scriptEditContext.Component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator,
                scriptEditContext.ComponentRepositoryContext, componentTranslationService, testBrowserService, schedulerProvider, isModal)
        {
            // Goes through the property setter, which disposes any earlier context. From here this
            // view model owns the context, and Dispose releases it.
            ScriptEditContext = scriptEditContext;

            AddNewParameterCommand = new DelegateCommand(AddNewParameter);
            RenameParameterCommand = new DelegateCommand(RenameParameter);
            RemoveParameterCommand = new DelegateCommand(RemoveParameter);
            // Only the move commands have CanExecute predicates, because moving needs a neighbour
            // in the list. The rename and remove handlers look up the selection themselves and do
            // nothing when it is not in the list.
            MoveParameterLeftCommand = new DelegateCommand(MoveParamLeft, CanMoveParamLeft);
            MoveParameterRightCommand = new DelegateCommand(MoveParamRight, CanMoveParamRight);

            AddNewLocalVariableCommand = new DelegateCommand(AddNewLocalVariable);
            RenameLocalVariableCommand = new DelegateCommand(RenameLocalVariable);
            RemoveLocalVariableCommand = new DelegateCommand(RemoveLocalVariable);
            MoveLocalLeftCommand = new DelegateCommand(MoveLocalLeft, CanMoveLocalLeft);
            MoveLocalRightCommand = new DelegateCommand(MoveLocalRight, CanMoveLocalRight);

            // Takes a component name as its parameter. CanExecute enables it only when the
            // repository context finds a component with that name.
            OpenComponentCommand = new DelegateCommand<string>(ExecuteOpenComponentCommand, CanExecuteOpenComponentCommand);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// After base initialization, shows the Script panel and side panel 0. If the panel value
        /// changes here, ActivePanel's setter dereferences ComponentsViewModel, so that view model
        /// must exist by then.
        /// </summary>
        public async override Task InitializeAsync(Component component)
        {
            await base.InitializeAsync(component);

            ActivePanel = DialogContentView.Script;
            ActiveSidePanel = 0;

            // Only computations subscribe, because only a computation's result type can change
            // IsBehaviorTabVisible. Dispose unsubscribes under the same type test, which keeps
            // _refCount balanced.
            if (this.Component is ComputedVariable)
            {
                _eventAggregator.SubscribeToEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(ScriptComponentViewModel_ComponentCollectionChanged, ref _refCount);
            }
        }

        /// <summary>
        /// Reacts only to an Update of a computation whose name equals the edited component's name.
        /// It then re-raises IsBehaviorTabVisible, since that computation's result type may have
        /// changed.
        /// </summary>
        private void ScriptComponentViewModel_ComponentCollectionChanged(ComponentCollectionChangedEventArgs obj)
        {
            ComputedVariable compVariable = obj.Item as ComputedVariable;

            if (compVariable != null)
            {
                if (compVariable.Name == this.Component?.Name && obj.Action == ComponentCollectionChangedAction.Update)
                {
                    RaisePropertyChanged(nameof(this.IsBehaviorTabVisible));
                }
            }
        }

        /// <summary>
        /// Raised by the components pane when a new component is requested; the work is forwarded
        /// to AddComponent.
        /// </summary>
        private void ComponentsViewModel_CreateComponentHandler(object sender, AddComponentEventArg e)
        {
            AddComponent(e);
        }

        /// <summary>
        /// This method is async void, so an exception would reach the synchronization context with
        /// no caller to observe it; the catch logs it instead.
        /// </summary>
        private async void AddComponent(AddComponentEventArg eventArg)
        {
            try
            {
                await _componentManagementService.RaiseCreateNewComponentRequest(eventArg, Context, this.ComponentTranslationService, null, _dialogService, _mergeTextService, _advancedMergeFieldService, _eventAggregator);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }       
        }
        
        /// <summary>
        /// Can run more than once for the same component. Removing each handler before adding it
        /// keeps exactly one subscription per collection, so notifications are never raised twice.
        /// Dialogs have only local variables, so that is the only collection hooked for them.
        /// </summary>
        public async override Task UpdateComponentAsync()
        {
            ComputedVariable compVariable = this.Component as ComputedVariable;
            if(compVariable != null)
            {                
                compVariable.Parameters.CollectionChanged -= Parameters_CollectionChanged;
                compVariable.Parameters.CollectionChanged += Parameters_CollectionChanged;

                compVariable.LocalVars.CollectionChanged -= LocalVars_CollectionChanged;
                compVariable.LocalVars.CollectionChanged += LocalVars_CollectionChanged;
            }
            else
            {
                Dialog dialog = this.Component as Dialog;
                if (dialog != null)
                {
                    dialog.LocalVars.CollectionChanged -= LocalVars_CollectionChanged;
                    dialog.LocalVars.CollectionChanged += LocalVars_CollectionChanged;
                }
            }

            // Points the edit context at the current component, then builds a new
            // ComponentsViewModel for it. The property setter disposes the previous one and hooks
            // the create handler on the new one. The base update runs last, after these handlers
            // are in place.
            if (ScriptEditContext != null)
            {
                ScriptEditContext.Component = this.Component;
            }
            this.ComponentsViewModel = new ComponentsViewModel(this.Context, this.ComponentTranslationService, _componentManagementService, _eventAggregator, new SchedulerProvider(), new ClipboardManager(), this.Component);

            await base.UpdateComponentAsync();
        }

        #endregion

        #region Public Properties

        public List<DialogContentView> Tabs { get; set; }

        /// <summary>
        /// Replacing the context disposes the previous one, and setting the same instance again
        /// does nothing. Setting null, as Dispose does, disposes the current context.
        /// </summary>
        public ComponentScriptEditContext ScriptEditContext
        {
            get 
            { 
                return _scriptEditContext; 
            }
            private set 
            {
                if(_scriptEditContext != value)
                {
                    if(_scriptEditContext != null)
                    {
                        _scriptEditContext.Dispose();
                    }

                    _scriptEditContext = value;
                }
            }
        }

        /// <summary>
        /// Computations get the computation toolbar; every other component, dialogs included, gets
        /// the dialog toolbar.
        /// </summary>
        public ToolbarModeType ToolbarMode
        {
            get
            {
                if (this.Component is ComputedVariable)
                {
                    return ToolbarModeType.Computation;
                }
                else
                {
                    return ToolbarModeType.Dialog;
                }
            }
        }

        /// <summary>
        /// Reads and writes the script through IScriptComponent. A component that is not one reads
        /// as an empty string and ignores writes, and writes to a read-only component are dropped
        /// silently.
        /// </summary>
        public String ExpressionText
        {
            get
            {
                IScriptComponent scriptComponent = this.Component as IScriptComponent;
                return (scriptComponent == null ? String.Empty : scriptComponent.Script);
            }
            set
            {
                if (this.Component.IsReadOnly)
                {
                    return;
                }

                IScriptComponent scriptComponent = this.Component as IScriptComponent;
                if (scriptComponent != null)
                {
                    scriptComponent.Script = value;
                }
            }
        }

        /// <summary>
        /// The Has* values and ComponentsViewModel.ShowingScriptPanel follow the active panel, so
        /// all of them are refreshed whenever it changes.
        /// </summary>
        public DialogContentView ActivePanel
        {
            get
            {
                return _activePanel;
            }
            set
            {
                if (value != _activePanel)
                {
                    _activePanel = value;

                    this.RaisePropertyChanged("ActivePanel");
                    this.RaisePropertyChanged("HasParameters");
                    this.RaisePropertyChanged("HasLocalVariables");
                    this.RaisePropertyChanged("HasLocalsOrParameters");
                    this.ComponentsViewModel.ShowingScriptPanel = _activePanel == DialogContentView.Script;

                    // Leaving the Script panel resets side panels above index 1 to 0, while
                    // indexes 0 and 1 survive the switch. Example: with ActiveSidePanel at 2,
                    // switching to another panel gives 0; at 1 it stays 1.
                    if (value != DialogContentView.Script)
                    {
                        if (this.ActiveSidePanel > 1)
                        {
                            this.ActiveSidePanel = 0;
                            this.RaisePropertyChanged("ActiveSidePanel");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Index of the selected side panel; ActivateLocalsTabIfNeeded sets it to 1 when locals or
        /// parameters exist. The property raises no change event itself, so writers that need the
        /// view updated raise ActiveSidePanel by hand.
        /// </summary>
        public int ActiveSidePanel { get; set; }

        public DelegateCommand AddNewParameterCommand { get; private set; }
        public DelegateCommand RenameParameterCommand { get; private set; }
        public DelegateCommand RemoveParameterCommand { get; private set; }
        public DelegateCommand MoveParameterLeftCommand { get; private set; }
        public DelegateCommand MoveParameterRightCommand { get; private set; }

        public DelegateCommand AddNewLocalVariableCommand { get; private set; }
        public DelegateCommand RenameLocalVariableCommand { get; private set; }
        public DelegateCommand RemoveLocalVariableCommand { get; private set; }
        public DelegateCommand MoveLocalLeftCommand { get; private set; }
        public DelegateCommand MoveLocalRightCommand { get; private set; }

        public DelegateCommand<string> OpenComponentCommand { get; private set; }

        /// <summary>
        /// Disposes the view model it replaces, so the held instance is owned here. The create
        /// handler is removed before it is added, so it is attached to the new instance at most
        /// once.
        /// </summary>
        public ComponentsViewModel ComponentsViewModel 
        {
            get
            {
                return _componentsViewModel;
            }
            set
            {
                if (value != _componentsViewModel)
                {
                    if (_componentsViewModel != null)
                    {
                        _componentsViewModel.Dispose();
                    }

                    _componentsViewModel = value;

                    if (_componentsViewModel != null)
                    {
                        _componentsViewModel.CreateComponentHandler -= ComponentsViewModel_CreateComponentHandler;
                        _componentsViewModel.CreateComponentHandler += ComponentsViewModel_CreateComponentHandler;                        
                    }

                    this.RaisePropertyChanged("ComponentsViewModel");
                }
            }            
        }

        /// <summary>
        /// Only computations have parameters; any other component reports false.
        /// </summary>
        public bool HasParameters
        {
            get { return this.Component is ComputedVariable && ((ComputedVariable)this.Component).HasParameters(); }
        }

        public bool HasLocalVariables
        {
            get
            {
                switch (this.Component.CompType)
                {
                    case CompType.compVarType:
                        // CompType decides the cast: a computation is a ComputedVariable and a dialog
                        // is a Dialog; any other type has no local variables.
                        return ((ComputedVariable)this.Component).LocalVars.Count > 0;
                    case CompType.variableListType:
                        return ((Dialog)this.Component).LocalVars.Count > 0;
                    default:
                        return false;
                };
            }
        }

        /// <summary>
        /// Decides whether the locals side panel is shown; see ActivateLocalsTabIfNeeded.
        /// </summary>
        public bool HasLocalsOrParameters
        {
            get
            {
                return this.HasParameters || this.HasLocalVariables;
            }
        }

        /// <summary>
        /// Changing the selection re-evaluates both move commands, because whether a move is
        /// possible depends on the selected index.
        /// </summary>
        public CompParameterDef SelectedParameter
        {
            get
            {
                return _selectedParameter;
            }
            set
            {
                if (value != _selectedParameter)
                {
                    _selectedParameter = value;

                    this.MoveParameterLeftCommand.RaiseCanExecuteChanged();
                    this.MoveParameterRightCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// As with SelectedParameter, a new selection re-evaluates the local move commands.
        /// </summary>
        public LocalVarDef SelectedLocalVariable
        {
            get
            {
                return _selectedLocalVariable;
            }
            set
            {
                if (value != _selectedLocalVariable)
                {
                    _selectedLocalVariable = value;

                    this.MoveLocalLeftCommand.RaiseCanExecuteChanged();
                    this.MoveLocalRightCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Built on first read once ScriptEditContext is set, using the context's script item
        /// restriction. While the context is null the getter returns null and tries again on the
        /// next read.
        /// </summary>
        public DraggableScriptItemListViewControlViewModel ScriptItemListViewModel
        {
            get
            {
                if (_scriptItemListViewModel == null)
                {
                    if (ScriptEditContext != null)
                    {
                        _scriptItemListViewModel = new DraggableScriptItemListViewControlViewModel(new ScriptItemProvider(this.ScriptEditContext.ScriptItemRestriction));
                    }
                    return _scriptItemListViewModel;
                }

                return _scriptItemListViewModel;
            }
        }

        /// <summary>
        /// Result types offered for a computation, read once per instance.
        /// </summary>
        public IEnumerable<ValType> ComputationResultTypes { get; } = SimpleValTypeValues.ResultValues;

        public bool ShowResultType
        {
            get 
            {
                return this.Component is ComputedVariable;
            }
        }

        /// <summary>
        /// ResultType reads Text for any component that is not a computation, so the tab is hidden
        /// only for a computation whose result type is None. Example: a dialog reports Text, so its
        /// tab is visible.
        /// </summary>
        public override bool IsBehaviorTabVisible
        {
            get
            {
                return !(this.ResultType == ValType.None);
            }
        }

        /// <summary>
        /// Reads the computation's ResultType, and non-computations report Text. Writes to a
        /// read-only component or to a non-computation are ignored.
        /// </summary>
        public ValType ResultType
        {
            get
            {
                ValType retVal = ValType.Text;
                ComputedVariable compVariable = this.Component as ComputedVariable;
                if (compVariable != null)
                {
                    retVal = compVariable.ResultType;
                }

                return retVal;
            }
            set
            {
                if (this.Component.IsReadOnly)
                {
                    return;
                }

                ComputedVariable compVariable = this.Component as ComputedVariable;
                if (compVariable != null)
                {
                    compVariable.ResultType = value;
                }
            }
        }

        /// <summary>
        /// Watermark for the default format field of this kind of component.
        /// </summary>
        public override string DefaultFormatWatermark
        {
            get
            {
                return ComponentManagerViewResources.DefaultFormat_WatermarkCO;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Maps component property names to this view model's property names and tab before the
        /// base class focuses them. ValType and ResultType go to ResultType and Script goes to
        /// ExpressionText, all on the Script tab. LocalVars stays on the Script tab and Parameters
        /// goes to the Behavior tab. Any other name keeps the tag passed in.
        /// </summary>
        public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
        {
            switch (propertyName)
            {
                case "ValType":
                case "ResultType":
                    tag = ExpanderTag.ScriptTab;
                    propertyName = "ResultType";
                    break;
                case "Script":
                    tag = ExpanderTag.ScriptTab;
                    propertyName = "ExpressionText";
                    break;
                case "ExpressionText":
                    tag = ExpanderTag.ScriptTab;
                    break;
                case "LocalVars":
                    tag = ExpanderTag.ScriptTab;
                    break;
                case "Parameters":
                    tag = ExpanderTag.BehaviorTab;
                    break;
                default:
                    break;
            }

            return base.SetFocusedProperty(propertyName, focusData, tag);
        }

        #endregion

        #region Private Methods

        private void MoveParamLeft()
        {
            MoveParam(-1);
        }

        /// <summary>
        /// Enabled when the selected parameter of a computation is past the first slot. IndexOf
        /// gives -1 when nothing is selected, which also disables the command.
        /// </summary>
        private bool CanMoveParamLeft()
        {
            if (!(this.Component is ComputedVariable))
            {
                return false;
            }

            CompParametersDef parameters = ((ComputedVariable)this.Component).Parameters;

            int selIndex = parameters.IndexOf(this.SelectedParameter);
            
            return selIndex > 0;
        }

        private void MoveParamRight()
        {
            MoveParam(1);
        }

        /// <summary>
        /// Enabled when a selection exists and is not the last item. Example: with three
        /// parameters, index 1 can move right but index 2 cannot.
        /// </summary>
        private bool CanMoveParamRight()
        {
            if (!(this.Component is ComputedVariable))
            {
                return false;
            }

            CompParametersDef parameters = ((ComputedVariable)this.Component).Parameters;

            int selIndex = parameters.IndexOf(this.SelectedParameter);

            return selIndex >= 0 && selIndex < parameters.Count - 1;
        }
        
        /// <summary>
        /// Moves the selected parameter by delta places: -1 moves it left and +1 moves it right. It
        /// relies on the CanExecute checks to keep both indexes in range. Both commands are then
        /// re-evaluated, because the new position can change either one.
        /// </summary>
        private void MoveParam(int delta)
        {
            CompParametersDef parameters = ((ComputedVariable)this.Component).Parameters;

            if (parameters != null)
            {
                int selIndex = parameters.IndexOf(this.SelectedParameter);

                parameters.Move(selIndex, selIndex + delta);

                this.MoveParameterLeftCommand.RaiseCanExecuteChanged();
                this.MoveParameterRightCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Returns the locals of a computation or dialog, and null for any other component type.
        /// </summary>
        private LocalVarsDef GetLocals()
        {
            LocalVarsDef locals = null;

            switch (this.Component.CompType)
            {
                case CompType.compVarType:
                    locals = ((ComputedVariable)this.Component).LocalVars;
                    break;
                case CompType.variableListType:
                    locals = ((Dialog)this.Component).LocalVars;
                    break;
                default:
                    break;
            };

            return locals;
        }

        /// <summary>
        /// Works like MoveParam on locals; a component with no locals collection does nothing.
        /// </summary>
        private void MoveLocal(int delta)
        {            
            LocalVarsDef locals = this.GetLocals();
            if (locals != null)
            {
                int selIndex = locals.IndexOf(this.SelectedLocalVariable);

                locals.Move(selIndex, selIndex + delta);

                this.MoveLocalLeftCommand.RaiseCanExecuteChanged();
                this.MoveLocalRightCommand.RaiseCanExecuteChanged();
            }
        }
        
        private void MoveLocalLeft()
        {
            MoveLocal(-1);
        }

        /// <summary>
        /// Enabled when the selected local is past the first slot; no selection gives -1 and
        /// disables it.
        /// </summary>
        private bool CanMoveLocalLeft()
        {
            LocalVarsDef locals = this.GetLocals();
            int selIndex = locals.IndexOf(this.SelectedLocalVariable);          

            return selIndex > 0;
        }

        private void MoveLocalRight()
        {           
            MoveLocal(1);
        }

        /// <summary>
        /// Enabled when the selected local exists and is not last. Example: with two locals, only
        /// index 0 can move right.
        /// </summary>
        private bool CanMoveLocalRight()
        {
            LocalVarsDef locals = this.GetLocals();
            int selIndex = locals.IndexOf(this.SelectedLocalVariable);

            return selIndex >= 0 && selIndex < locals.Count - 1;
        }

        #region RenameLocal Methods

        /// <summary>
        /// Renames the parameter or local at index, in both the script text and the component's
        /// definitions. It throws for a null context or component, for a component that is neither
        /// a computation nor a dialog, for a parameter rename on a dialog, for an out-of-range
        /// index, and for a null or empty name. It does not itself check that the new name is valid
        /// or unused; the instance callers pass the existing names to the rename dialog as
        /// exclusions.
        /// </summary>
        public static void RenameLocal(IComponentRepositoryContext context, IScriptComponent scriptCmp, bool isParam, int index, string newName)
        {            
            #region Validation

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (scriptCmp == null)
            {
                throw new ArgumentNullException("scriptCmp");
            }

            if (scriptCmp.CompType != CompType.compVarType && scriptCmp.CompType != CompType.variableListType)
            {
                throw new InvalidOperationException("scriptCmp");
            }

            if (isParam && scriptCmp.CompType != CompType.compVarType)
            {
                throw new InvalidOperationException("isParam");
            }

            if (index < 0)
            {
                throw new IndexOutOfRangeException("index");
            }

            // The count checked depends on isParam. Example: with two parameters, index 2 throws
            // for a parameter rename.
            if ((isParam && index >= scriptCmp.GetParamsCount()) || (!isParam && index >= scriptCmp.GetLocalVarsCount()))
            {
                throw new IndexOutOfRangeException("index");
            }

            if (String.IsNullOrEmpty(newName))
            {
                throw new ArgumentNullException("newName");
            }

            #endregion

            //NOTE:  Create an undo group for everything, because all of these things have to come back if we undo
            //       the rename.
            using (context.Repository.UndoGroup(null))
            {
                // This inner group holds only the script rewrite, while the definition change
                // below sits in the outer group alone.
                using(context.Repository.UndoGroup(""))
                {
                    // rename the variable
                    String localName = scriptCmp.GetLocalName(isParam, index);

                    String originalScript = scriptCmp.Script;

                    FindReplaceNameList frNameList = new FindReplaceNameList();
                    frNameList.Add(localName, newName);

                    // The script is parsed for this component and its type, and every occurrence
                    // of the old name is replaced. If Initialize fails the text is left unchanged,
                    // but the definition below is still renamed.
                    ScriptParseItem script = new ScriptParseItem(context.FilePath, context, originalScript, scriptCmp.CompType);
                    script.SetScriptComponent(scriptCmp);
                    FindReplaceScanParser frParser = new FindReplaceScanParser();

                    if (script.Initialize())
                    {
                        frParser.FindReplaceNames(script, frNameList, true, scriptCmp.Name, false, false, false);
                    }
                }

                // change the name data structures
                if (isParam)
                {
                    // Only computations reach this branch, because validation above has already
                    // rejected parameter renames on dialogs.
                    ComputedVariable compVariable = scriptCmp as ComputedVariable;
                    if (compVariable != null)
                    {
                        compVariable.Parameters[index].Name = newName;
                    }
                }
                else
                {
                    ComputedVariable compVariable = scriptCmp as ComputedVariable;
                    if (compVariable != null)
                    {
                        compVariable.LocalVars[index].Name = newName;
                        // Returning here leaves the outer using block, which still disposes the
                        // undo group. The Dialog branch below therefore runs only for dialogs.
                        return;
                    }

                    Dialog dialog = scriptCmp as Dialog;
                    if(dialog != null)
                    {
                        dialog.LocalVars[index].Name = newName;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the rename dialog with the current name and the existing parameter and local names
        /// as exclusions. It returns true with the entered name only when the user confirmed. The
        /// result is read as soon as ShowNotification returns, so it reflects the dialog only if
        /// the callback has run by then; otherwise it returns false with newName equal to oldName.
        /// </summary>
        private bool ShowRenameLocalDialog(IScriptComponent scriptCmp, String oldName, bool isParam, out String newName)
        {
            RenameLocalRequestContext context = new RenameLocalRequestContext(isParam ? ComponentManagerViewResources.RenameLocalsDlgTitle_RenameParameters : ComponentManagerViewResources.RenameLocalsDlgTitle_RenameLocalVariable)
            {
                IsParam = isParam,
                LocalName = oldName,
                ExcludedParamNames = this.GetExcludedParamNames(scriptCmp, oldName),
                ExcludedLocalNames = this.GetExcludedLocalNames(scriptCmp, oldName),
            };

            //Default return values
            String tNewName = oldName;
            bool confirmed = false;

            _dialogService.ShowNotification("RenameLocalView", context, r =>
            {
                if (context.Confirmed == true)
                {
                    tNewName = context.LocalName;
                    confirmed = true;
                }
            });

            //Substitute out and out params for compiler safety
            newName = tNewName;

            return confirmed;
        }

        /// <summary>
        /// Collects every current parameter name, the old name included, into a set, so duplicate
        /// names collapse to one entry. A component without parameters gives an empty set.
        /// </summary>
        private ISet<String> GetExcludedParamNames(IScriptComponent scriptCmp, String oldName)
        {
            List<String> paramNames = new List<string>();

            for (int i = 0; i < scriptCmp.GetParamsCount(); i++)
            {
                paramNames.Add(scriptCmp.GetParam(i).Name);
            }

            return new HashSet<String>(paramNames);
        }

        /// <summary>
        /// Collects every current local name into a set in the same way, the old name included.
        /// </summary>
        private ISet<String> GetExcludedLocalNames(IScriptComponent scriptCmp, String oldName)
        {
            List<String> localNames = new List<string>();

            for (int i = 0; i < scriptCmp.GetLocalVarsCount(); i++)
            {
                localNames.Add(scriptCmp.GetLocalVar(i).Name);
            }

            return new HashSet<String>(localNames);
        }

        #endregion //End RenameLocal Methods

        /// <summary>
        /// Renames only when the selected parameter is in the list, the user confirmed, and the
        /// name actually changed. An unchanged name skips the script rewrite and the undo group.
        /// </summary>
        private void RenameParameter()
        {
            CompParametersDef parameters = ((ComputedVariable)this.Component).Parameters;
            bool isParam = true;
            int index = parameters.IndexOf(this.SelectedParameter);

            if (index >= 0)
            {
                IScriptComponent script = (IScriptComponent)this.Component;
                String oldName = script.GetLocalName(isParam, index);
                String newName;

                if (this.ShowRenameLocalDialog(script, oldName, isParam, out newName))
                {
                    if (oldName != newName)
                    {
                        ScriptComponentViewModel.RenameLocal(this.Context, script, isParam, index, newName);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected parameter and selects its neighbour so the list keeps a selection.
        /// Example: with [a, b, c], removing b (index 1) leaves two items and selects index min(1,
        /// 1), which is c; removing c (index 2) selects index min(2, 1), which is b. When the list
        /// becomes empty, no new selection is made.
        /// </summary>
        private void RemoveParameter()
        {
            CompParametersDef parameters = ((ComputedVariable)this.Component).Parameters;
            int index = parameters.IndexOf(this.SelectedParameter);
            
            if (index >= 0)
            {
                parameters.Remove(this.SelectedParameter);

                if (parameters.Count > 0)
                {
                    this.SelectedParameter = parameters[Math.Min(index, parameters.Count - 1)];
                    this.RaisePropertyChanged("SelectedParameter");
                }

                this.RaisePropertyChanged("HasParameters");
            }
        }

        /// <summary>
        /// Finds the selected local in the computation's or dialog's collection and renames it
        /// through the dialog and RenameLocal, under the same conditions as RenameParameter.
        /// </summary>
        private void RenameLocalVariable()
        {
            bool isParam = false;
            int index;
            IScriptComponent scriptCmp = (IScriptComponent)this.Component;
            LocalVarsDef locals = null;

            switch (this.Component.CompType)
            {
                case CompType.compVarType:
                    locals = ((ComputedVariable)this.Component).LocalVars;
                    break;
                case CompType.variableListType:
                    locals = ((Dialog)this.Component).LocalVars;
                    break;
            }                     
            
            if (locals != null)
            {
                index = locals.IndexOf(this.SelectedLocalVariable);
                if (index >= 0)
                {
                    String oldName = scriptCmp.GetLocalName(isParam, index);
                    String newName;
                    if (this.ShowRenameLocalDialog(scriptCmp, oldName, isParam, out newName))
                    {
                        if (oldName != newName)
                        {
                            ScriptComponentViewModel.RenameLocal(this.Context, scriptCmp, isParam, index, newName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected local and picks its neighbour by the same clamping as
        /// RemoveParameter, then refreshes both Has flags.
        /// </summary>
        private void RemoveLocalVariable()
        {
            LocalVarsDef locals = null;

            switch (this.Component.CompType)
            {
                case CompType.compVarType:
                    locals = ((ComputedVariable)this.Component).LocalVars;
                    break;
                case CompType.variableListType:
                    locals = ((Dialog)this.Component).LocalVars;
                    break;
            }    

            if (locals != null)
            {
                int index  = locals.IndexOf(this.SelectedLocalVariable);
                if (index >= 0)
                {
                    locals.Remove(this.SelectedLocalVariable);

                    if (locals.Count > 0)
                    {
                        this.SelectedLocalVariable = locals[Math.Min(index, locals.Count - 1)];
                        this.RaisePropertyChanged("SelectedLocalVariable");
                    }

                    this.RaisePropertyChanged("HasLocalVariables");
                    this.RaisePropertyChanged("HasLocalsOrParameters");
                }
            }
        }        

        /// <summary>
        /// The request carries the component's locals and, for a computation, its parameters, so
        /// the dialog has both collections at hand. Any component that is not a computation is cast
        /// to Dialog here. The new local is appended, because AddLocal gets index -1.
        /// </summary>
        private void AddNewLocalVariable()
        {
            CreateNewLocalInteractionRequest request = new CreateNewLocalInteractionRequest(BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("NewLocalVariable"))
            {
                LocalVariables = this.Component.CompType == CompType.compVarType ? ((ComputedVariable)this.Component).LocalVars : ((Dialog)this.Component).LocalVars
            };

            if (this.Component.CompType == CompType.compVarType)
            {
                request.Parameters = ((ComputedVariable)this.Component).Parameters;
            }            

            _dialogService.ShowNotification("CreateNewLocalView", request, r =>
            {
                this.AddLocal(request, request.LocalVariables, -1);
            });
        }

        /// <summary>
        /// Does nothing for a component that is not a computation, since only computations have
        /// parameters.
        /// </summary>
        private void AddNewParameter()
        {
            CreateNewLocalInteractionRequest request;

            ComputedVariable computedVariable = this.Component as ComputedVariable;
            if (computedVariable != null)
            {
                request = new CreateNewLocalInteractionRequest(BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("NewParameter"))
                {
                    Parameters = computedVariable.Parameters,
                    LocalVariables = computedVariable.LocalVars
                };

                _dialogService.ShowNotification("CreateNewLocalView", request, r =>
                {
                    this.AddLocal(request, request.Parameters, -1);
                });
            }
        }

        /// <summary>
        /// Runs after the create dialog closes, and an unconfirmed request adds nothing. Only
        /// Number, Text and TrueFalse are accepted; any other type, such as Date, is dropped
        /// without a message.
        /// </summary>
        private void AddLocal(CreateNewLocalInteractionRequest requestItem, object coll, int index)
        {
            if (requestItem.Confirmed)
            {
                if (requestItem.ValueType != ValType.Number
                    && requestItem.ValueType != ValType.Text
                    && requestItem.ValueType != ValType.TrueFalse)
                {
                    return;
                }
                    
                // Trimmed so surrounding spaces never become part of the name. The name is checked
                // with parameter rules for a parameter collection and local-variable rules
                // otherwise. An invalid name is logged under ComponentStudio instead of being
                // added.
                String newName = requestItem.Name.Trim();

                String errMsg;
                if (NameChecker.IsValidName(newName, out errMsg, (coll is CompParametersDef ? NameKind.Parameter : NameKind.LocalVariable), relaxedRules: false))
                {
                    if (coll is CompParametersDef)
                    {
                        CompParametersDef parameters = (CompParametersDef)coll;
                        CompParameterDef tmpParam = new CompParameterDef() { Name = newName, Type = requestItem.ValueType };

                        // A negative index appends; otherwise the index is clamped to the last
                        // slot. Example: with three parameters, index 5 inserts at 2, before the
                        // current last item.
                        if (index < 0)
                        {
                            parameters.Add(tmpParam);
                        }
                        else
                        {
                            parameters.Insert(Math.Min(index, parameters.Count - 1), tmpParam);
                        }

                        // The added item can change which selected positions may move, so both
                        // commands are re-evaluated.
                        this.MoveParameterRightCommand.RaiseCanExecuteChanged();
                        this.MoveParameterLeftCommand.RaiseCanExecuteChanged();
                    }
                    else if (coll is LocalVarsDef)
                    {
                        LocalVarsDef locals = (LocalVarsDef)coll;
                        LocalVarDef tmpLocal = new LocalVarDef() { Name = newName, Type = requestItem.ValueType };

                        if (index < 0)
                        {
                            locals.Add(tmpLocal);
                        }
                        else
                        {
                            locals.Insert(Math.Min(index, locals.Count - 1), tmpLocal);
                        }

                        this.MoveLocalLeftCommand.RaiseCanExecuteChanged();
                        this.MoveLocalRightCommand.RaiseCanExecuteChanged();
                    }
                }
                else
                {
                    Logger.Log.Error(SubSystem.ComponentStudio, errMsg);
                }
            }
        }

        /// <summary>
        /// Shows side panel 1 whenever any local or parameter exists. When none remain and panel 1
        /// is showing, it falls back to 0. Any other panel is left alone while the lists are empty.
        /// </summary>
        private void ActivateLocalsTabIfNeeded()
        {
            if (this.HasLocalsOrParameters)
            {
                this.ActiveSidePanel = 1;
                this.RaisePropertyChanged("ActiveSidePanel");
            }
            else if (this.ActiveSidePanel == 1)
            {
                this.ActiveSidePanel = 0;
                this.RaisePropertyChanged("ActiveSidePanel");
            }
        }

        /// <summary>
        /// Runs on every change to a hooked locals collection, moves included, and keeps the flags
        /// and side panel in step with it.
        /// </summary>
        private void LocalVars_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged("HasLocalVariables");
            this.RaisePropertyChanged("HasLocalsOrParameters");

            this.ActivateLocalsTabIfNeeded();
        }

        /// <summary>
        /// Runs on every change to a computation's parameter collection and refreshes the same
        /// flags and side panel.
        /// </summary>
        private void Parameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged("HasParameters");
            this.RaisePropertyChanged("HasLocalsOrParameters");

            this.ActivateLocalsTabIfNeeded();
        }

        /// <summary>
        /// For ValType and Script it raises the mapped view model property and skips the base
        /// handler; every other property goes to the base class.
        /// </summary>
        protected override void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ValType":
                    this.RaisePropertyChanged("ResultType");
                    // The default format list follows the result type.
                    this.Refresh();
                    break;
                case "Script":
                    this.RaisePropertyChanged("ExpressionText");
                    break;
                default:
                    base.component_PropertyChanged(sender, e);
                    return;
            }
        }

        /// <summary>
        /// The same two names are mapped in component_PropertyChanged and SetFocusedProperty, so a
        /// change to one mapping belongs in all three places.
        /// </summary>
        protected override String GetVMPropertyFromComponentProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "ValType":
                    return "ResultType";
                case "Script":
                    return "ExpressionText";
                default:
                    return base.GetVMPropertyFromComponentProperty(propertyName);
            }
        }

        /// <summary>
        /// Queries the repository by name and keeps only exact, case-sensitive (ordinal) matches.
        /// The open event is published only when exactly one component matches, so zero or several
        /// matches do nothing.
        /// </summary>
        private void ExecuteOpenComponentCommand(string parameter)
        {
            var component = ScriptEditContext.ComponentRepositoryContext.QueryComponents(parameter).Items.Where(cd => cd.Name.Equals(parameter, StringComparison.Ordinal)).ToList();

            if (component.Count == 1)
            {
                _eventAggregator.PublishEvent<OpenComponentsEvent, IEnumerable<IComponentDescriptor>>(component);
            }
        }

        /// <summary>
        /// Enabled when FindComponent returns a component for the name. This method and the execute
        /// handler both read through ScriptEditContext, which must be non-null.
        /// </summary>
        private bool CanExecuteOpenComponentCommand(string parameter)
        {
            return ScriptEditContext.ComponentRepositoryContext.FindComponent(parameter) != null;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Unhooks handlers under the same type tests used when hooking them. It then sets
        /// ScriptEditContext and ComponentsViewModel to null, and their setters dispose them. The
        /// base Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {         
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (this.Component is ComputedVariable)
                    {
                        ((ComputedVariable)this.Component).Parameters.CollectionChanged -= Parameters_CollectionChanged;
                        ((ComputedVariable)this.Component).LocalVars.CollectionChanged -= LocalVars_CollectionChanged;
                        _eventAggregator.UnSubscribeFromEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(ScriptComponentViewModel_ComponentCollectionChanged, ref _refCount);
                    }
                    else if (this.Component is Dialog)
                    {
                        ((Dialog)this.Component).LocalVars.CollectionChanged -= LocalVars_CollectionChanged;
                    }

                    this.ComponentsViewModel.CreateComponentHandler -= ComponentsViewModel_CreateComponentHandler;

                    this.ScriptEditContext = null;
                    this.ComponentsViewModel = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Picks the format component mask from the computation's value type. Number, Text, Date
        /// and TrueFalse get their own format masks and None gets the null mask. Any other type, or
        /// a variable that is not a computation, gets the text variable mask.
        /// </summary>
        protected override CompMask GetVariableFormatCompMask()
        {
            CompMask formatMask;
            ComputedVariable compVar = this.Variable as ComputedVariable;

            if (compVar == null)
            {
                return CompMask.M_TEXT_VAR;
            }

            switch (compVar.ValType)
            {
                case ValType.Number:
                    formatMask = CompMask.M_NUMBER_FORMAT;
                    break;
                case ValType.Text:
                    formatMask = CompMask.M_TEXT_FORMAT;
                    break;
                case ValType.Date:
                    formatMask = CompMask.M_DATE_FORMAT;
                    break;
                case ValType.TrueFalse:
                    formatMask = CompMask.M_TRUE_FALSE_FORMAT;
                    break;
                case ValType.None:
                    formatMask = CompMask.M_NULL_MASK;
                    break;
                default:
                    formatMask = CompMask.M_TEXT_VAR;
                    break;
            }
            return formatMask;
        }

        #endregion

        #region Private Data

        /// <summary>
        /// Backing field of ActivePanel, written only through its setter so the dependent
        /// notifications fire.
        /// </summary>
        private DialogContentView _activePanel;
        private CompParameterDef _selectedParameter;
        /// <summary>
        /// Created on first read of ScriptItemListViewModel and kept for the life of this view
        /// model.
        /// </summary>
        private DraggableScriptItemListViewControlViewModel _scriptItemListViewModel;
        private LocalVarDef _selectedLocalVariable;
        /// <summary>
        /// Owned here: disposed when replaced or cleared.
        /// </summary>
        private ComponentScriptEditContext _scriptEditContext;
        /// <summary>
        /// Owned here: disposed when replaced or when Dispose clears it.
        /// </summary>
        private ComponentsViewModel _componentsViewModel;

        #endregion
    }
}
