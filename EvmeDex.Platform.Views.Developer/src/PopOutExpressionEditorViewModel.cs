using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Actions;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// View model for the UI that provides editing of an expression.
    /// </summary>
    public class PopOutExpressionEditorViewModel : DialogViewModelBase<PopOutExpressionEditorConfirmation>, IInteractionWindowViewModel
    {
        /// <summary>
        /// Localized resources used in this view along with all field editor views.
        /// </summary>
        protected static ResourceAccessor s_resourceAccessor = new ResourceAccessor("FieldEditorLocResources");
        /// <summary>
        /// Both child view models are created lazily, since the dialog context may not be set when
        /// the view model is constructed.
        /// </summary>
        private DraggableScriptItemListViewControlViewModel _scriptItemListViewModel = null;
        private ComponentsViewModel _componentsViewModel = null;

        private readonly IDialogService _dialogService;

        private readonly IMergeTextService _mergeTextService;
        private readonly IAdvancedMergeFieldService _advancedMergeFieldService;
        private readonly IComponentManagementService _componentManagementService;

        public PopOutExpressionEditorViewModel(
            IDialogService dialogService,
            IMergeTextService mergeTextService,
            IAdvancedMergeFieldService advancedMergeFieldService,
            IComponentManagementService componentManagementService)
        {
            Component = null;

            OpenComponentCommand = new DelegateCommand<string>(OpenComponent);

            _dialogService = dialogService;
            _mergeTextService = mergeTextService;
            _advancedMergeFieldService = advancedMergeFieldService;
            _componentManagementService = componentManagementService;
        }

        /// <summary>
        /// Component explorer create new component.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComponentsViewModel_CreateComponentHandler(object sender, AddComponentEventArg e)
        {
            AddComponent(e);
        }

        /// <summary>
        /// Add new component in Component Explorer.
        /// </summary>
        /// <param name="eventArg"></param>
        private async void AddComponent(AddComponentEventArg eventArg)
        {
            try
            {
                await _componentManagementService.RaiseCreateNewComponentRequest(
                    eventArg,
                    Context.ScriptEditContext.ComponentRepositoryContext,
                    null,
                    null,
                    _dialogService,
                    _mergeTextService,
                    _advancedMergeFieldService,
                    EventAggregator
                );
            }
            catch(Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }
        /// <summary>
        /// Gets EventAggregator instance.
        /// </summary>
        public IEventAggregator EventAggregator { 
            get
            {
                return Context?.EventAggregator;
            } 
        }

        public DelegateCommand<string> OpenComponentCommand { get; private set; }

        public DelegateCommand<EventData> WindowActivatedCommand { get; private set; }
        /// <summary>
        /// Gets the ScriptEditContext.
        /// </summary>
        public IScriptEditContext ScriptEditContext => Context?.ScriptEditContext;

        /// <summary>
        /// Gets the ScriptItemViewModel.
        /// </summary>
        public DraggableScriptItemListViewControlViewModel ScriptItemListViewModel
        {
            get
            {
                // Stays null and is retried on later reads until a script context exists, so early
                // bindings get null rather than a throw.
                if (_scriptItemListViewModel == null)
                {
                    if (ScriptEditContext != null) // caller may not have set the property before asking for this.
                    {
                        IScriptItemProvider provider = new ScriptItemProvider(ScriptEditContext.ScriptItemRestriction);
                        _scriptItemListViewModel = new DraggableScriptItemListViewControlViewModel(provider);
                    }

                    else return null;
                }

                return _scriptItemListViewModel;
            }
        }

        /// <summary>
        /// Gets toolbarMode type.
        /// </summary>
        public ToolbarModeType ToolbarMode => ToolbarModeType.Expression;

        /// <summary>
        /// Gets or sets the expression text.
        /// </summary>
        public string ExpressionText
        {
            get
            {
                return Context?.ExpressionText;
            }

            set
            {
                if (Context != null)
                {
                    Context.ExpressionText = value;
                }
            }
        }

        public IComponentsViewModel ComponentsViewModel
        {
            get
            {
                // Built once per window; WindowClosed disposes it and clears the field so the next
                // read builds a fresh one.
                if (Context!= null && _componentsViewModel == null)
                {
                    _componentsViewModel = new ComponentsViewModel(
                        Context.ScriptEditContext.ComponentRepositoryContext,
                        null,
                        _componentManagementService,
                        EventAggregator,
                        new SchedulerProvider(),
                        new ClipboardManager(),
                        null
                    );
                    _componentsViewModel.CreateComponentHandler += ComponentsViewModel_CreateComponentHandler;

                    // These creation entries are removed from the context menu so the pop-out
                    // explorer offers none of them.
                    ComponentsViewModel.ContextMenuItems.RemoveAll(m => m.Type == Platform.Views.Common.MenuItemType.CreateNode);
                    ComponentsViewModel.ContextMenuItems.RemoveAll(m => m.Type == Platform.Views.Common.MenuItemType.ApplicationProperty);
                    ComponentsViewModel.ContextMenuItems.RemoveAll(m => m.Type == Platform.Views.Common.MenuItemType.CreateRegularComponentVariable);
                    ComponentsViewModel.ContextMenuItems.RemoveAll(m => m.Type == Platform.Views.Common.MenuItemType.DateComponentVariable);
                    ComponentsViewModel.ContextMenuItems.RemoveAll(m => m.Type == Platform.Views.Common.MenuItemType.TableComponentVariable);
                    ComponentsViewModel.ContextMenuItems.RemoveAll(m => m.Type == Platform.Views.Common.MenuItemType.TextComponentVariable);
                    ComponentsViewModel.ContextMenuItems.RemoveAll(m => m.Type == Platform.Views.Common.MenuItemType.AssistantVariable);
                }

                return _componentsViewModel;
            }
        }

        /// <summary>
        /// Gets or sets the component.
        /// </summary>
        public Component Component { get; set; } = null;

        /// <summary>
        /// Determine whether the required values are valid.
        /// </summary>
        public bool RequiredValuesAreValid => true;

        /// <summary>
        /// Gets a value indicating whether the given editor(s) can have a end user declared locals collection.
        /// </summary>
        public bool CanHaveLocals => Component != null;

        public string WindowSizeKey => "PopOutExpressionEditorView";

        /// <summary>
        /// Refreshes properties that depend on the context, so bindings pick up values after the
        /// context is assigned.
        /// </summary>
        public void RaiseAllPropertyChanged()
        {
            RaisePropertyChanged(nameof(ScriptEditContext));
            RaisePropertyChanged(nameof(ComponentsViewModel));
            RaisePropertyChanged(nameof(ExpressionText));
            RaisePropertyChanged(nameof(ScriptItemListViewModel));
        }

        /// <summary>
        /// Opens one modal component editor per descriptor; a failure on one is logged and the rest
        /// still open.
        /// </summary>
        private void OpenComponent(IEnumerable<IComponentDescriptor> obj)
        {
            // The modal editor takes the open requests made inside it, so this one stands aside while it shows.
            EventAggregator.GetEvent<OpenComponentsEvent>().Unsubscribe(OpenComponent);
            foreach (IComponentDescriptor componentDescriptor in obj)
            {
                try
                {
                    // Create ModalComponentEditorRequestContext and show modal popup
                    ModalComponentEditorRequestContext context = new ModalComponentEditorRequestContext(
                        s_resourceAccessor.GetLocalizedString("PopoutExpressionEditorTitle"), // Set the title of the popup
                        componentDescriptor.GetComponent(true), // Get the component from the descriptor
                        ScriptEditContext.ComponentRepositoryContext, // Reference to the component repository context
                        EventAggregator,
                        null,
                        null
                    );

                    _dialogService.ShowNotification("ModalComponentEditorView", context, r =>
                    {
                        // We can get `r.Result` as `yes`, `no` or `cancel`
                    });
                }
                catch (Exception ex)
                {
                    // Log any exception
                    Logger.Log.Exception(ex);
                }
            }
            EventAggregator.GetEvent<OpenComponentsEvent>().Subscribe(OpenComponent);
        }

        /// <summary>
        /// Method to open component handling only button click event.
        /// </summary>
        /// <param name="parameter">String componentName</param>
        private void OpenComponent(string parameter)
        {
            // Search component by name.
            var component = !string.IsNullOrEmpty(parameter)
                ? ScriptEditContext.ComponentRepositoryContext.FindComponent(parameter)
                : null;

            // If found, open the component
            if (component != null)
            {
                var descriptor = ScriptEditContext.ComponentRepositoryContext.GetDescriptor(component);
                // Opening is published as an event with a single descriptor rather than shown
                // directly here.
                EventAggregator.GetEvent<OpenComponentsEvent>().Publish(new List<IComponentDescriptor> { descriptor });
            }
        }

        /// <summary>
        /// While the dialog is open, a component opened from its components pane or its script
        /// (OpenComponentsEvent) opens in a modal component editor.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            EventAggregator?.GetEvent<OpenComponentsEvent>().Subscribe(OpenComponent);
        }

        public override void OnDialogClosed()
        {
            EventAggregator?.GetEvent<OpenComponentsEvent>().Unsubscribe(OpenComponent);
            WindowClosed();
        }

        public void WindowClosed()
        {
            // Dispose componentViewModel and set the _componentsViewModel to null
            _componentsViewModel?.Dispose();
            _componentsViewModel = null;
        }
    }
}
