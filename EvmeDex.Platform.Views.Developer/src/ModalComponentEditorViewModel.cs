/*
 * Runs a modal dialog that shows a stack of component editors, with the top editor bound as
 * ComponentVM. Opening the dialog pushes an editor for the context's component. Event-aggregator
 * events then push more editors (open, edit modally), remove editors for deleted components, start
 * a test run, or pass add and duplicate requests to the management service. BackCommand pops one
 * editor and EditComponentCommand publishes every opened component to the component studio before
 * proceeding. Subscriptions and the test-browser registration are made in OnDialogOpened and
 * undone in WindowClosed, which also saves the sidebar layout and disposes the editors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Triggers;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Views.Developer
{
  public class ModalComponentEditorViewModel : DialogViewModelBase<ModalComponentEditorRequestContext>, IInteractionWindowViewModel
  {
    private readonly IDialogService _dialogService;
    private readonly IMergeTextService _mergeTextService;
    private readonly IAdvancedMergeFieldService _advancedMergeFieldService;
    private readonly IComponentManagementService _componentManagementService;

    private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");
    /// <summary>
    /// Maps component types to window icon URIs; compVarType and expressionType share one icon, and
    /// unlisted types such as multChoiceFormatType fall back to the generic icon in WindowIcon.
    /// </summary>
    private static readonly IReadOnlyDictionary<EvmeDex.Platform.Components.CompType, string> WindowIcons =
            ImmutableDictionary.CreateRange(new Dictionary<EvmeDex.Platform.Components.CompType, string>
            {
              { CompType.compVarType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/ComputationVar.ico" },
              { CompType.dateVarType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/DateVar.ico" },
              { CompType.variableListType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/Dialog.ico" },
              { CompType.staticTextType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/DialogElement.ico" },
              { CompType.multChoiceVarType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/MultChoiceVar.ico" },
              { CompType.numberVarType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/NumberVar.ico" },
              { CompType.textVarType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/TextVar.ico" },
              { CompType.trueFalseVarType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/TrueFalseVar.ico" },
              { CompType.singleSelectVarType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/SingleSelectVar.ico" },
              { CompType.multiSelectVarType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/MultiSelectVar.ico" },
              { CompType.recordVarType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/RecordVar.ico" },
              { CompType.tableVarType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/TableVar.ico" },
              { CompType.fixedTableType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/FixedTable.ico" },
              { CompType.expressionType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/ComputationVar.ico" },
              { CompType.imageVarType, "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/ImageVar.ico" },
        });

    /// <summary>
    /// The same editor instance can sit at more than one depth: OpenComponentEditor reuses an
    /// existing editor for a component, so opening A, B and then A again gives A, B, A with one
    /// shared A instance.
    /// </summary>
    private Stack<BaseComponentViewModel> ComponentViewModels { get; } = new Stack<BaseComponentViewModel>();

    public ModalComponentEditorViewModel(IDialogService dialogService, IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService, IComponentManagementService componentManagementService)
    {
      EditComponentCommand = new DelegateCommand(EditComponent, CanEditComponent);
      BackCommand = new DelegateCommand(GoBack, CanGoBack);
      MessageBoxRequest = new MessageBoxRequest();
      _dialogService = dialogService;
      _mergeTextService = mergeTextService;
      _advancedMergeFieldService = advancedMergeFieldService;
      _componentManagementService = componentManagementService;
    }
    /// <summary>
    /// Null when no editor is open, which makes WindowIcon null as well.
    /// </summary>
    public BaseComponentViewModel ComponentVM => ComponentViewModels.Count > 0 ? ComponentViewModels.Peek() : null;
    public DelegateCommand EditComponentCommand { get; }
    public DelegateCommand BackCommand { get; }
    public MessageBoxRequest MessageBoxRequest { get; }
    public string WindowSizeKey => "ModalComponentEditorView";

    /// <summary>
    /// WindowTitle and WindowIcon both derive from ComponentVM, so all three are raised together
    /// after each stack change.
    /// </summary>
    public void RaiseAllPropertyChanged()
    {
      RaisePropertyChanged(nameof(ComponentVM));
      RaisePropertyChanged(nameof(WindowTitle));
      RaisePropertyChanged(nameof(WindowIcon));
    }
    
    public void WindowClosed()
    {
      // The layout is saved from the top editor only, and must be read before the stack is cleared
      // below.
      if (ComponentViewModels.Count > 0)
      {
        BaseComponentViewModel vm = ComponentViewModels.Peek();
        // Any state other than Collapsed, including Hidden, is stored as visible;
        // RestoreSidebarVisibilityAndWidth reads this value back.
        Util.WriteHDRegBool("Window", "Modal Sidebar Visible", vm.SidebarVisibility != Visibility.Collapsed);
        GridSizingUtilities.SaveColumnStarWidths("Modal Sidebar Width", vm.ContentWidth, vm.SidebarWidth);

      }
      foreach (var vm in ComponentViewModels)
        vm.Dispose();
      ComponentViewModels.Clear();
      // These unsubscribes mirror the subscriptions in OnDialogOpened, so the closed dialog stops
      // reacting to events.
      EventAggregator.GetEvent<ComponentCollectionChangedEvent>().Unsubscribe(ComponentRepositoryContext_ComponentCollectionChanged);
      EventAggregator.GetEvent<OpenComponentsEvent>().Unsubscribe(OpenComponents);
      EventAggregator.GetEvent<OpenComponentsWithTaskEvent>().Unsubscribe(OpenComponents);
      EventAggregator.GetEvent<EditComponentModallyEvent>().Unsubscribe(EditComponentModally);
      EventAggregator.GetEvent<AddComponentEvent>().Unsubscribe(AddComponent);
      EventAggregator.GetEvent<TestComponentEvent>().Unsubscribe(TestComponent);
      EventAggregator.GetEvent<DuplicateComponentsEvent>().Unsubscribe(DuplicateComponents);
      // Undoes the Add in OnDialogOpened; the null check covers a context that has no test browser
      // service.
      TestBrowserService?.Remove(ComponentRepositoryContext.FilePath);
      ComponentTracker = null;
    }
    public string WindowIcon
    {
      get
      {
        Component comp = ComponentVM?.Component;
        // Null without a component, the mapped icon for known types, otherwise the generic icon.
        return comp != null ? (WindowIcons.TryGetValue(comp.CompType, out string value) ?
                 value : "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/Generic.ico") : null;
      }
    }

    public string WindowTitle
    {
      get
      {
        Component comp = ComponentVM?.Component;
        var varTypeName = ComponentDisplayInfo.CompTypeDataMap[comp.CompType].ItemName;
        // Keeps only the first space-separated word of the item name; the five simple variable
        // types then append a space and the localized word for variable.
        var varTypeString = varTypeName.Split(' ').First();
        // Several types use a fixed localized name instead, and the default case uses the full
        // item name unchanged.
        switch (comp.CompType)
        {
          case CompType.textVarType:
          case CompType.numberVarType:
          case CompType.dateVarType:
          case CompType.trueFalseVarType:
          case CompType.imageVarType:
            varTypeString = varTypeString + " " + FieldEditorLocResources.Variable;
            break;
          case CompType.multChoiceVarType:
            varTypeString = ComponentManagerViewResources.MultipleChoiceVariable;
            break;
          case CompType.singleSelectVarType:
            varTypeString = ComponentManagerViewResources.SingleSelectVariable;
            break;
          case CompType.multiSelectVarType:
            varTypeString = ComponentManagerViewResources.MultiSelectVariable;
            break;
          case CompType.tableVarType:
            varTypeString = ComponentManagerViewResources.TableVariable;
            break;
          case CompType.multChoiceFormatType:
            varTypeString = ComponentManagerViewResources.MergeText;
            break;
          case CompType.staticTextType:
            varTypeString = ComponentManagerViewResources.DialogElement;
            break;
          default:
            varTypeString = varTypeName;
            break;
        }

        // The chosen type name is inserted into the localized title template.
        return string.Format(FieldEditorLocResources.ModalComponentEditorTitle, varTypeString);
      }
    }

    public override async void OnDialogOpened(IDialogParameters parameters)
    {
      base.OnDialogOpened(parameters);

      // Without a context nothing is opened or subscribed.
      if (Context == null)
        return;

      // The first editor is awaited before any subscription is made, so events published while it
      // loads are not handled by this dialog.
      await OpenComponentEditor(Context.Component);
      EventAggregator.GetEvent<ComponentCollectionChangedEvent>().Subscribe(ComponentRepositoryContext_ComponentCollectionChanged);
      EventAggregator.GetEvent<OpenComponentsEvent>().Subscribe(OpenComponents);
      EventAggregator.GetEvent<OpenComponentsWithTaskEvent>().Subscribe(OpenComponents);
      EventAggregator.GetEvent<EditComponentModallyEvent>().Subscribe(EditComponentModally);
      EventAggregator.GetEvent<AddComponentEvent>().Subscribe(AddComponent);
      EventAggregator.GetEvent<TestComponentEvent>().Subscribe(TestComponent);
      EventAggregator.GetEvent<DuplicateComponentsEvent>().Subscribe(DuplicateComponents);
      // The tracker is required by TestComponent; it stays null when the context has no
      // translation service.
      ComponentTracker = ComponentTranslationService?.GetComponentTracker(ComponentRepositoryContext);
      TestBrowserService?.Add(ComponentRepositoryContext.FilePath);
    }
    public override void OnDialogClosed()
    {
      WindowClosed();
      // Cleanup runs first, then the dialog is cancelled.
      Cancel();
    }

    /// <summary>
    /// Every service below comes from the request context, and each is null when there is no
    /// context.
    /// </summary>
    private IComponentRepositoryContext ComponentRepositoryContext => Context?.ComponentRepositoryContext;
    private IEventAggregator EventAggregator => Context?.EventAggregator;
    private IComponentTranslationService ComponentTranslationService => Context?.ComponentTranslationService;
    private ITestBrowserService TestBrowserService => Context?.TestBrowserService;
    private ComponentTracker ComponentTracker { get; set; }

    private async Task OpenComponentEditor(Component component)
    {
      // An editor already in the stack for the same component is reused; otherwise a new modal,
      // non-new editor is built with its own SchedulerProvider.
      BaseComponentViewModel vm = ComponentViewModels.FirstOrDefault(existing => existing.Component == component) ?? await BaseComponentViewModel.FactoryMethod(
        component, _dialogService, _mergeTextService, _advancedMergeFieldService, _componentManagementService,
        EventAggregator, ComponentRepositoryContext, this.ComponentTranslationService, this.TestBrowserService,
        new SchedulerProvider(), isNewComponent: false, isModal: true);

      // The editor is pushed only when its component is not already on top, so reopening the shown
      // component does nothing, while a component lower in the stack is pushed again.
      if (ComponentVM == null || ComponentVM.Component != vm.Component)
      {
        var oldVM = ComponentVM;
        ComponentViewModels.Push(vm);
        BackCommand.RaiseCanExecuteChanged();
        EditComponentCommand.RaiseCanExecuteChanged();
        RaiseAllPropertyChanged();
        // A pushed editor takes the sidebar layout of the editor it covers; the first editor takes
        // the layout saved by WindowClosed.
        if (oldVM != null)
        {
          vm.SetSidebarWidth(oldVM);
          vm.SetSidebarVisibility(oldVM.SidebarVisibility);
        }
        else
        {
          RestoreSidebarVisibilityAndWidth(vm);
        }
      }
    }

    private void RestoreSidebarVisibilityAndWidth(BaseComponentViewModel viewModel)
    {
      // When nothing was saved, true is passed as the default, so the sidebar starts visible.
      bool isSidebarVisible = Util.GetHDRegBool("Window", "Modal Sidebar Visible", true);
      viewModel.SetSidebarVisibility(isSidebarVisible ? Visibility.Visible : Visibility.Collapsed);
      // Widths are restored only when the sidebar is visible and a stored width pair exists.
      if (isSidebarVisible && GridSizingUtilities.GetColumnStarWidths("Modal Sidebar Width", out GridLength modalSidebarWidth, out GridLength modalContentWidth))
        viewModel.SetSidebarWidth(modalContentWidth, modalSidebarWidth);
    }

    private void ComponentRepositoryContext_ComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
    {
      // Only removals matter; other collection changes are ignored.
      if (e.Action == ComponentCollectionChangedAction.Remove)
      {
        if (e.Item == ComponentVM?.Component)
        {
          // When the removed component is shown, the dialog steps back if it can; with a single
          // editor it disposes it and cancels the dialog.
          if (CanGoBack())
            GoBack();
          else
          {
            DisposeVMsForDeletedComponents(e.Item);
            Cancel();
          }
        }

        // Removes every remaining editor of the deleted component anywhere in the stack. With A,
        // B, A, removing A first goes back to B; GoBack keeps A alive because the bottom entry
        // still holds it, and this call then drops and disposes that entry.
        DisposeVMsForDeletedComponents(e.Item);
      }
    }

    private void DisposeVMsForDeletedComponents(Component comp)
    {
      // Splits the stack into entries to keep and entries to dispose, then pushes the kept ones
      // back in their original order.
      if (ComponentViewModels.Any(vm => vm.Component == comp))
      {
        var toKeep = new Stack<BaseComponentViewModel>();
        var toDispose = new List<BaseComponentViewModel>();
        GetToDisposeAndKeep(toKeep, toDispose, comp);

        // toKeep was filled in pop order (top first), so popping it again restores the original
        // bottom-to-top order.
        while (toKeep.Any())
          ComponentViewModels.Push(toKeep.Pop());
        BackCommand.RaiseCanExecuteChanged();
        EditComponentCommand.RaiseCanExecuteChanged();

        // Editors are disposed only after the stack has been rebuilt and the command states
        // refreshed.
        foreach (var vm in toDispose)
          vm.Dispose();
      }
    }

    /// <summary>
    /// Pops entries recursively until no entry holds the component, so entries below the deepest
    /// match are never touched; the recursion depth equals the number of entries popped.
    /// </summary>
    public void GetToDisposeAndKeep(Stack<BaseComponentViewModel> toKeep, List<BaseComponentViewModel> toDispose, Component comp)
    {
      if (ComponentViewModels.Any(vm => vm.Component == comp))
      {
        BaseComponentViewModel bcvm = ComponentViewModels.Pop();
        if (bcvm.Component == comp)
          toDispose.Add(bcvm);
        else
          toKeep.Push(bcvm);

        GetToDisposeAndKeep(toKeep, toDispose, comp);
      }
    }

    private bool CanEditComponent()
    {
      // Edit is available whenever any editor is open.
      return ComponentViewModels.Count > 0;
    }

    private void EditComponent()
    {
      var activateComponentStudioEvent = EventAggregator.GetEvent<ActivateComponentStudioEvent>();
      // A stack enumerates top first, so Reverse yields opening order, and Distinct publishes each
      // component's name once even if it appears at several depths.
      foreach (var name in ComponentViewModels.Reverse().Select(vm => vm.Component).Distinct())
        activateComponentStudioEvent.Publish(name.Name);
      Proceed();
    }

    private bool CanGoBack()
    {
      // At least two entries are needed, so the first editor can never be popped by Back.
      return ComponentViewModels.Count > 1;
    }

    private void GoBack()
    {
      // The top editor's layout is captured before the pop so the revealed editor can take it
      // over.
      Visibility visibility = ComponentVM.SidebarVisibility;
      GridLength sidebarWidth = ComponentVM.SidebarWidth;
      GridLength contentWidth = ComponentVM.ContentWidth;
      var viewModel = ComponentViewModels.Pop();
      RaiseAllPropertyChanged();
      BackCommand.RaiseCanExecuteChanged();
      EditComponentCommand.RaiseCanExecuteChanged();

      ComponentVM.SetSidebarVisibility(visibility);
      ComponentVM.SetSidebarWidth(sidebarWidth, contentWidth);
      // The popped editor is disposed only if no remaining entry holds its component, because the
      // same instance may still sit lower in the stack.
      if (ComponentViewModels.All(vm => vm.Component != viewModel.Component))
        viewModel.Dispose();
    }

    private async void OpenComponents(IEnumerable<IComponentDescriptor> componentDescriptors)
    {
      if (componentDescriptors == null)
        return;

      // Descriptors are opened one after another; a failure is logged and the remaining
      // descriptors are still opened.
      foreach (var desc in componentDescriptors)
      {
        try
        {
          await OpenComponentEditor(desc.GetComponent(true));
        }
        catch (Exception ex)
        {
          Logger.Log.Exception(ex);
        }
      }
    }
    private void OpenComponents(OpenComponentsWithTaskEventArgs args)
    {
      if (args == null || args.ComponentDescriptors == null || args.ComponentDescriptors.Count() == 0)
        return;
      try
      {
        // A single descriptor gets its own task; several are started together and joined with
        // Task.WhenAll. The publisher can await CompletionTask.
        if (args.ComponentDescriptors.Count() == 1)
          args.CompletionTask = OpenDescriptorEditor(args.ComponentDescriptors.First());
        else
          args.CompletionTask = Task.WhenAll(args.ComponentDescriptors.Select(descriptor => OpenDescriptorEditor(descriptor)));
      }
      catch (Exception ex)
      {
        // Only exceptions raised while building the task are caught here; faults inside the async
        // editors surface through CompletionTask.
        Logger.Log.Exception(ex);
      }
    }

    private async Task OpenDescriptorEditor(IComponentDescriptor descriptor)
    {
      await OpenComponentEditor(descriptor.GetComponent(true));
    }

    private async void EditComponentModally(Component component)
    {
      // A null component is ignored, and any failure while opening is logged.
      if (component == null)
        return;
      try
      {
        await OpenComponentEditor(component);
      }
      catch (Exception ex)
      {
        Logger.Log.Exception(ex);
      }
    }

    private async void AddComponent(AddComponentEventArg eventArg)
    {
      // Adding is delegated to the management service together with this dialog's context
      // services.
      await _componentManagementService.RaiseCreateNewComponentRequest(eventArg, 
        ComponentRepositoryContext, ComponentTranslationService, 
        TestBrowserService, _dialogService, _mergeTextService, 
        _advancedMergeFieldService, EventAggregator);
    }

    private void DuplicateComponents(IEnumerable<IComponentDescriptor> components)
    {
      // Duplication is delegated to the management service for the given descriptors.
      _componentManagementService.RaiseDuplicateComponentsRequest(_dialogService, components, ComponentRepositoryContext, null);
    }

    /// <summary>
    /// The guards log and return inside an async void handler, so nothing is returned to the
    /// event publisher.
    /// </summary>
    private async void TestComponent(Component component)
    {
      if (component == null) {
        Logger.Log.Exception(new ArgumentNullException(nameof(component)));
        return;
      }
      // Only variables and variable lists can be tested; any other type is logged and skipped.
      if (!Component.Match(component, CompMask.M_ALL_VARIABLES | CompMask.M_VARIABLE_LIST))  {
        Logger.Log.Exception(new ArgumentOutOfRangeException(nameof(component), string.Format("A component of type '{0}' cannot be tested.", component.CompType)));
        return;
      }
      // Editors opened read-only refuse testing.
      if (ComponentVM.Context.IsReadOnly) {
        Logger.Log.Exception(new InvalidOperationException("A read-only component cannot be tested."));
        return;
      }
      // Testing needs the translation service, the tracker and the test browser service; if any is
      // missing the call does nothing.
      if (ComponentTranslationService != null && ComponentTracker != null && TestBrowserService != null) {
        try  {
          // Saves the files related to the named component through the tracker, and returns
          // metadata that decides whether the test can run.
          TranslationMetadata translationMetadata = await ComponentTranslationService.SaveComponentRelatedFilesAsync(ComponentTracker, component.Name);

          if (translationMetadata != null) {
            // When translation reports errors, an error box is shown and the test browser is not
            // opened.
            if (translationMetadata.HasErrors) {
              MessageBoxRequest.Raise(new MessageBoxRequestContext(
                s_resourceAccessor.GetLocalizedString("ComponentErrors"), s_resourceAccessor.GetLocalizedString("EvmeDex") + " " + s_resourceAccessor.GetLocalizedString("Author"))
              { Button = MessageBoxButton.OK, Image = MessageBoxImage.Error });
              return;
            }
            if (TestBrowserService != null)
            {
              // The test browser is shown for the repository file, with the metadata's title and
              // this single metadata entry.
              await TestBrowserService.ShowTestBrowserAsync(ComponentRepositoryContext.FilePath, translationMetadata.Title, new[] { translationMetadata });
            }
          }
        }
        catch (IpcProcessTerminatedException){
        }
        catch (ComponentFileSaveException bwfsEx) {
          // A save failure is logged, and the message shows the file path, the error text and the
          // result of WriteRecoveryComponentFile, which is called while the message is being
          // built.
          Logger.Log.Exception(bwfsEx);
          MessageBoxRequest.Raise(new MessageBoxRequestContext(
            string.Format(s_resourceAccessor.GetLocalizedString("SaveComponentsErrorWithRecovery"),
              ComponentRepositoryContext.FilePath, bwfsEx.Message, ComponentRepositoryContext.WriteRecoveryComponentFile()),
            s_resourceAccessor.GetLocalizedString("EvmeDex") + " " + s_resourceAccessor.GetLocalizedString("Author"))
          { Button = MessageBoxButton.OK, Image = MessageBoxImage.Error }
          );
        }
        catch (Exception ex) {
          // Any other failure is logged and shown to the user with its message.
          Logger.Log.Exception(ex);
          MessageBoxRequest.Raise(new MessageBoxRequestContext(
            string.Format(s_resourceAccessor.GetLocalizedString("TestInterviewError"), ex.Message),
            s_resourceAccessor.GetLocalizedString("EvmeDex") + " " + s_resourceAccessor.GetLocalizedString("Author"))
          { Button = MessageBoxButton.OK, Image = MessageBoxImage.Error }
          );
        }
      }
    }
  }
}
