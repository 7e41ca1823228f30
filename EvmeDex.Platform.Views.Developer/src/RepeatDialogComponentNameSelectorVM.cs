/*
 * Selects or creates a repeated dialog by name. The list of candidate components comes from a
 * repeated dialog cache, and any change to that cache rebuilds the list and revalidates the
 * current name. Once a selection is validated, the displayed dialog items are refreshed for the
 * chosen name. Name errors come from the base check first and then from a test for a same-named
 * dialog that is not repeated. A "create now" action is offered for a valid, editable name with no
 * matching component, and CreateOrGetComponentAsync creates or updates the dialog before looking
 * it up as a variable list.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
  public class RepeatDialogComponentNameSelectorVM : DialogComponentNameSelectorVM, IRepeatedDialogComponentNameSelector
  {
    private IRepeatedDialogCache _repeatedDialogCache;
    private IRepeatFieldRepositoryHelper _repeatFieldRepositoryHelper;

    public RepeatDialogComponentNameSelectorVM(IFieldProperty<string> componentName, IRepeatFieldRepositoryHelper repositoryHelper, IRepeatedDialogCache repeatedDialogCache,
    IRepeatDialogVariablesAndChildrenVM displayedDialogItems, ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator,
      IUserNotification exceptionNotification, ISchedulerProvider schedulerProvider) :
      base(componentName, repositoryHelper, selectionMonitor, eventAggregator, exceptionNotification, schedulerProvider)
    {
      // Both checks run before the cache is used, so a null argument fails here rather than at the
      // Initialize call or a later refresh.
      if (repeatedDialogCache == null) throw new ArgumentNullException(nameof(repeatedDialogCache));
      if (displayedDialogItems == null) throw new ArgumentNullException(nameof(displayedDialogItems));
      _repeatedDialogCache = repeatedDialogCache;
      // The handler is attached before Initialize, so a RepeatedDialogsChanged raised while the
      // cache initialises reaches UpdateComponents and Validate.
      _repeatedDialogCache.RepeatedDialogsChanged += new EventHandler(_repeatedDialogCache_RepeatedDialogsChanged);
      _repeatedDialogCache.Initialize();

      _repeatFieldRepositoryHelper = repositoryHelper;

      OnComponentSelectionValidated += RepeatDialogComponentNameSelectorVM_OnComponentSelectionValidated;

      DisplayedDialogItems = displayedDialogItems;
    }

    private void RepeatDialogComponentNameSelectorVM_OnComponentSelectionValidated(object e, ComponentSelectionValidationEventArgs args)
    {
      DisplayedDialogItems.RefreshDialogItems(ComponentName);
    }

    private void _repeatedDialogCache_RepeatedDialogsChanged(object sender, EventArgs e)
    {
      UpdateComponents();
      Validate();
    }

    /// <summary>
    /// An empty sequence is returned while no cache has been assigned; otherwise the cache's
    /// repeated dialogs are the only components offered.
    /// </summary>
    protected override IEnumerable<IComponentDescriptor> GetComponents()
    {
      if (_repeatedDialogCache == null)
      {
        return Enumerable.Empty<IComponentDescriptor>();
      }
      return _repeatedDialogCache.RepeatedDialogs;
    }

    /// <summary>
    /// An action is built only when all four conditions hold; for example, a non-empty name with no
    /// errors that already names an existing dialog yields an empty list.
    /// </summary>
    protected override List<ComponentActionItem> GetComponentActions()
    {
      List<ComponentActionItem> actions = new List<ComponentActionItem>();

      if (!String.IsNullOrEmpty(ComponentName) &&
          HasNoErrors &&
          !DoesComponentExist &&
          IsComponentEditable)
      {
        string createMessageText = CreateMessageText;
        string createButtonText = ComponentNameSelectorBaseVM.s_resourceAccessor.GetLocalizedString("CreateNow_Content");

        ComponentActionItem actionItem = new ComponentActionItem
        {
          InformationText = createMessageText,
          ButtonText = createButtonText,
          ButtonCommand = CreateComponentCommand
        };
        actions.Add(actionItem);
      }

      return actions;
    }

    /// <summary>
    /// A base error always takes precedence; the non-repeated dialog check runs only when the base
    /// reports none, and an empty string means the name is acceptable.
    /// </summary>
    protected override string GetDialogComponentError()
    {
      string error = base.GetDialogComponentError();

      if (!string.IsNullOrEmpty(error))
      {
        return error;
      }

      if (_repeatedDialogCache.isNonRepeatedDialog(ComponentName))
      {
        return ComponentNameSelectorBaseVM.s_resourceAccessor.GetLocalizedString("NonRepeatedDialogExists");
      }

      return string.Empty;
    }

    /// <summary>
    /// Repeated dialogs are looked up as variableListType components.
    /// </summary>
    private CompType _componentType => CompType.variableListType;

    public IRepeatDialogVariablesAndChildrenVM DisplayedDialogItems { get; }

    /// <summary>
    /// An unconfirmed suggestion is made the choice first so ComponentName holds the value to
    /// create. The dialog is created or updated with an empty variable collection, inside one undo
    /// group, only when there are no errors; the lookup runs in every case and returns null when no
    /// matching variable list exists. The work is synchronous and is wrapped in a completed task.
    /// </summary>
    public override Task<Component> CreateOrGetComponentAsync()
    {
      Component component = null;

      if (!HasChoice)
      {
        _componentName.MakeSuggestionChoice();
      }
      string componentName = ComponentName;

      if (HasNoErrors)
      {
        using (_repositoryHelper.GetUndoGroup())
        {
          _repeatFieldRepositoryHelper.CreateOrUpdateDialog(componentName, new ObservableCollection<RepeatedVariableItem>());
        }
      }

      IComponentDescriptor descriptor = _repositoryHelper.GetComponentDescriptorByNameAndType(componentName, _componentType);

      if (descriptor != null)
      {
        component = descriptor.GetComponent();
      }

      return Task.FromResult(component);
    }
  }
}
