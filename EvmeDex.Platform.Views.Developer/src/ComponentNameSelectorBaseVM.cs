/*
 * A name picker view model for components: it wraps a string field property that holds a
 * suggestion and a user choice, keeps a sorted local copy of component descriptors in step with
 * the repository, checks the current name against that copy, and exposes create and edit commands.
 * Choice changes raise ComponentName notifications and mark validation as pending. The throttler,
 * built with the field validation delay, raises ResolvedChoiceChanged, which runs Validate;
 * repository collection events refresh the list and then run Validate too. Validate fills the
 * existence flag, error, pending actions and types, then raises OnComponentSelectionValidated.
 * Commands made by SetupCommand are keys in CommandActionDictionary, and their functions run
 * inside a repository undo group.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace EvmeDex.Platform.Views.Developer
{
  public abstract class ComponentNameSelectorBaseVM : ManagedEventsBaseViewModel
  {
    protected ComponentNameSelectorBaseVM(IFieldProperty<string> componentName,
                                          IVariableFieldRepositoryHelper repositoryHelper,
                                          ISelectionMonitor selectionMonitor,
                                          IEventAggregator eventAggregator,
                                          IUserNotification exceptionNotification,
                                          ISchedulerProvider schedulerProvider)
      : base(eventAggregator)
    {
      // Each missing dependency throws before any handler is attached, with the parameter name as
      // the exception's argument name.
      if (componentName == null)
        throw new ArgumentNullException( "componentName" );
      else if (selectionMonitor == null)
        throw new ArgumentNullException( "selectionMonitor" );
      else if (eventAggregator == null)
        throw new ArgumentNullException( "eventAggregator" );
      else if (repositoryHelper == null)
        throw new ArgumentNullException( "repositoryHelper" );
      else if (exceptionNotification == null)
        throw new ArgumentNullException( "exceptionNotification" );
      else if (schedulerProvider == null)
        throw new ArgumentNullException( "schedulerProvider" );

      // Subscription to repository collection changes happens first; UnSubscribeFromEvents undoes
      // it with the same handler and the same _refCount.
      SubscribeToEvents();

      _componentName = componentName;
      _repositoryHelper = repositoryHelper;

      // Suggestion and choice presence changes both go to RaiseHasChoiceChanged, so one HasChoice
      // notification covers both.
      _componentName.AddSuggestionChangedHandler(RaiseNameChangedFromSuggestion);
      _componentName.AddHasSuggestionChangedHandler(RaiseHasChoiceChanged);

      _componentName.AddChoiceChangedHandler(RaiseNameChangedFromChoice);
      _componentName.AddHasChoiceChangedHandler(RaiseHasChoiceChanged);

      // The throttler watches the same name property and is the path from a changed name to
      // Validate through ResolvedChoiceChanged.
      _fieldPropertyThrottler = new FieldPropertyThrottler(_componentName, FieldEditorConstants.FIELD_VALIDATION_THROTTLE_DELAY, _componentName.FieldGovernor, schedulerProvider);

      _exceptionNotification = exceptionNotification;
      _selectionMonitor = selectionMonitor;

      _fieldPropertyThrottler.ResolvedChoiceChanged += _fieldPropertyThrottler_ResolvedChoiceChanged;
      _selectionMonitor.IsSelectionInFieldChanged += _selectionMonitor_IsSelectionInFieldChanged;

      // The dictionary must exist before SetupCommand runs, because SetupCommand adds the new
      // command to it as a key.
      CommandActionDictionary =new Dictionary<ICommand, Func<Task>>();
      // CreateOrGetComponentAsync returns Task<Component>, which fits Func<Task>, so the create
      // command awaits it inside an undo group with exception notification.
      CreateComponentCommand = SetupCommand(CreateOrGetComponentAsync);
      // The edit command is not registered in CommandActionDictionary, so it has no undo group and
      // does its own exception handling in EditComponent.
      EditComponentCommand = new DelegateCommand(EditComponent);
      // Components starts empty rather than null, so the first UpdateComponents call takes the
      // merge path.
      Components = new ObservableCollection<IComponentDescriptor>();
    }

    public override void SubscribeToEvents()
    {
      _eventAggregator.SubscribeToEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(OnRepositoryComponentCollectionChanged, ref _refCount);
    }

    public override void UnSubscribeFromEvents()
    {
      _eventAggregator.UnSubscribeFromEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(OnRepositoryComponentCollectionChanged, ref _refCount);
    }

    protected IFieldProperty<string> _componentName { get; set; }
    protected IVariableFieldRepositoryHelper _repositoryHelper { get; }
    protected IUserNotification _exceptionNotification { get; set; }
    protected ISelectionMonitor _selectionMonitor { get; set; }


    /// <summary>
    /// Maps each command instance to the function it runs, so both command execution and
    /// PerformComponentActionsAsync find the work by command key.
    /// </summary>
    protected Dictionary<ICommand, Func<Task>> CommandActionDictionary;
    /// <summary>
    /// True only while UpdateComponents merges the list; the ComponentName setter ignores every
    /// assignment during that time.
    /// </summary>
    protected bool _isUpdatingComponents = false;
    protected FieldPropertyThrottler _fieldPropertyThrottler;

    public SetFocusToComponentNameSelectorRequest SetFocusToComponentNameSelectorRequest { get; } = new SetFocusToComponentNameSelectorRequest();

    /// <summary>
    /// Leaving the field clears any shown error; returning to it does not bring the error back
    /// until the next Validate.
    /// </summary>
    private void _selectionMonitor_IsSelectionInFieldChanged(object sender, EventArgs e)
    {
      if (!_selectionMonitor.IsSelectionInField)
        ComponentError = string.Empty;
    }

    /// <summary>
    /// Passes null so listeners of OnComponentSelectionValidated can tell a name-driven validation
    /// from a collection-driven one.
    /// </summary>
    private void _fieldPropertyThrottler_ResolvedChoiceChanged(object sender, EventArgs e)
    {
      Validate(null);
    }

    /// <summary>
    /// Runs the create function directly, so unlike executing CreateComponentCommand it does not
    /// raise the focus request afterwards.
    /// </summary>
    public async Task CreateComponent()
    {
      // Execute the actual command logic
      await ExecuteCommandWithUndoGroupExceptionNotifyAsync(CreateComponentCommand);
    }

    bool _disposed = false;
    /// <summary>
    /// The _disposed guard makes repeat calls do nothing; managed cleanup detaches exactly the
    /// handlers the constructor attached and disposes the throttler.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          _componentName.RemoveSuggestionChangedHandler(RaiseNameChangedFromSuggestion);
          _componentName.RemoveHasSuggestionChangedHandler(RaiseHasChoiceChanged);
          _componentName.RemoveChoiceChangedHandler(RaiseNameChangedFromChoice);
          _componentName.RemoveHasChoiceChangedHandler(RaiseHasChoiceChanged);

          _fieldPropertyThrottler.ResolvedChoiceChanged -= _fieldPropertyThrottler_ResolvedChoiceChanged;
          _fieldPropertyThrottler.Dispose();

          _selectionMonitor.IsSelectionInFieldChanged -= _selectionMonitor_IsSelectionInFieldChanged;
        }
        this.Components = null;
        _disposed = true;
        base.Dispose(disposing);
      }
    }

    public abstract Task<Component> CreateOrGetComponentAsync();

    /// <summary>
    /// True when ComponentActions holds at least one item; before the first Validate it is the
    /// empty initial list, so this is false.
    /// </summary>
    public virtual bool HasPendingActions
    {
      get { return ComponentActions.Any(); }
    }

    private IEnumerable<ComponentActionItem> _componentActions = new List<ComponentActionItem>();
    public IEnumerable<ComponentActionItem> ComponentActions
    {
      get { return _componentActions; }
      protected set
      {
        // Compares references, so a new list instance raises the notification even when its items
        // are the same.
        if (_componentActions != value)
        {
          _componentActions = value;
          RaisePropertyChanged(nameof(ComponentActions));
        }
      }
    }

    /// <summary>
    /// Runs only with no error and at least one action; the actions are awaited one at a time
    /// inside a single undo group, and exceptions are not caught here but reach the caller. An
    /// action whose ButtonCommand is not in CommandActionDictionary throws KeyNotFoundException.
    /// </summary>
    public virtual async Task PerformComponentActionsAsync()
    {
      if (HasNoErrors && HasPendingActions)
      {
        using (_repositoryHelper.GetUndoGroup())
        {
          foreach (ComponentActionItem actionItem in ComponentActions)
          {
            await CommandActionDictionary[actionItem.ButtonCommand]();
          }
        }
      }
    }

    public bool IsExistingField
    {
      get
      {
        return _selectionMonitor.IsSelectionInField;
      }
    }

    public ICommand EditComponentCommand { get; private set; }

    public DelegateCommand CreateComponentCommand { get; protected set; }

    public IEnumerable<VariableDictionaryEntry> VariableDictionary
    {
      get { return _repositoryHelper.ComponentRepoContext.Repository.VariableDictionary; }
    }

    public virtual bool IsSelectionMutable
    {
      get { return true; }
    }

    public virtual bool IsComponentNameEditable
    {
      get { return true; }
    }

    /// <summary>
    /// Needs a non-empty name; a writable repository then also needs no error, while a read-only
    /// one needs the name to match a listed component. For example, a read-only repository and an
    /// unknown name give false even with no error.
    /// </summary>
    public virtual bool IsComponentEditable
    {
      get
      {
        return !string.IsNullOrEmpty( ComponentName ) &&
                 (_repositoryHelper.IsRepositoryWritable() ? HasNoErrors : DoesComponentExist);
      }
    }

    /// <summary>
    /// Empty or null error text counts as no error, which is why the checks below return
    /// string.Empty when they find nothing.
    /// </summary>
    public virtual bool HasNoErrors
    {
      get { return string.IsNullOrEmpty(ComponentError); }
    }

    private bool _hasValidName = false;
    public bool HasValidName
    {
      get { return _hasValidName; }
      set
      {
        // Also notifies IsComponentEditable, which depends on the validation result.
        if (value != _hasValidName)
        {
          _hasValidName = value;
          RaisePropertyChanged(nameof(HasValidName));
          RaisePropertyChanged(nameof(IsComponentEditable));
        }
      }
    }

    private string _componentError = string.Empty;
    public string ComponentError
    {
      get { return _componentError; }
      protected set
      {
        // Also notifies HasNoErrors, since that getter reads this value.
        if (_componentError != value)
        {
          _componentError = value;
          RaisePropertyChanged(nameof(ComponentError));
          RaisePropertyChanged(nameof(HasNoErrors));
        }
      }
    }

    public string ComponentName
    {
      get { return _componentName.ResolvedChoice; }
      set
      {
        // Writes are dropped while UpdateComponents edits the list.
        if (_isUpdatingComponents)
        {
          return;
        }
        // Notes are cleared on every write that is not dropped, even a null one, which otherwise
        // changes nothing.
        ComponentNotes = string.Empty;
        if (value != null)
        {
          // Runs of whitespace collapse to one space, e.g. "net  total\tdue" becomes "net total
          // due"; an empty string passes through unchanged.
          string newChoice = string.IsNullOrEmpty( value )? value : Regex.Replace( value, @"\s+", " " );
          // Writes and notifies only when the collapsed text differs from the current resolved
          // choice.
          if (_componentName.ResolvedChoice != newChoice)
          {
            _componentName.ResolvedChoice = newChoice;
            RaisePropertyChanged( nameof( ComponentName ) );
          }
        }
      }
    }
    public string ComponentNotes { get; set; }

    /// <summary>
    /// The starting values match what Validate sets when no component matches the name.
    /// </summary>
    private CompType _selectedComponentType = CompType.lastType;
    public CompType SelectedComponentType
    {
      get { return _selectedComponentType; }
      protected set
      {
        if (value != _selectedComponentType)
        {
          _selectedComponentType = value;
          RaisePropertyChanged(nameof(SelectedComponentType));
        }
      }
    }

    private ValType _selectedValType = ValType.Undefined;
    public ValType SelectedValueType
    {
      get { return _selectedValType; }
      protected set
      {
        if (value != _selectedValType)
        {
          _selectedValType = value;
          RaisePropertyChanged(nameof(SelectedValueType));
        }
      }
    }

    public void SetSuggestedName(string suggestedName)
    {
      // Sets only the suggestion; RaiseNameChangedFromSuggestion refreshes ComponentName only if
      // no choice has been made.
      _componentName.SetSuggestion(suggestedName);
    }

    public bool HasChoice
    {
      get { return _componentName.HasChoice; }
    }

    public bool HasSuggestion
    {
      get { return _componentName.HasSuggestion; }
    }

    private bool _isValidationPending = false;
    /// <summary>
    /// Set true by RaiseNameChangedFromChoice and false at the end of Validate, so it spans the
    /// throttle delay between a choice change and its validation.
    /// </summary>
    public bool IsValidationPending
    {
      get { return _isValidationPending; }
      private set
      {
        if (value != _isValidationPending)
        {
          _isValidationPending = value;
          IsValidationPendingChanged?.Invoke(this, new EventArgs());
        }
      }
    }

    public event EventHandler IsValidationPendingChanged;
    public event ComponentSelectionValidationEvent OnComponentSelectionValidated;

    /// <summary>
    /// Full name checks run only for an existing field or a resolved choice; otherwise errors and
    /// actions are cleared.
    /// </summary>
    protected virtual bool ValidateComponentName
    {
      get
      {
        return IsExistingField || _componentName.HasResolvedChoice;
      }
    }

    /// <summary>
    /// Always returns true. DoesComponentExist is set first so GetComponentError and
    /// GetComponentActions see the current value, and HasValidName is set after ComponentError
    /// because it reads HasNoErrors.
    /// </summary>
    public virtual bool Validate(ComponentCollectionChangedEventArgs args = null)
    {
      IComponentDescriptor descriptor = GetCurrentComponentDescriptor();

      DoesComponentExist = descriptor != null;

      if (ValidateComponentName)
      {
        ComponentError = GetComponentError();
        HasValidName = HasNoErrors && !String.IsNullOrEmpty(ComponentName);
          
        // A read-only repository gets no actions, so PerformComponentActionsAsync has nothing to
        // run.
        if (_repositoryHelper.IsRepositoryWritable())
          ComponentActions = GetComponentActions();
        else
          ComponentActions = new List<ComponentActionItem>();
      }
      else
      {
        ComponentError = string.Empty;
        ComponentActions = new List<ComponentActionItem>();
        // HasValidName can still be true here, since the cleared error leaves only the non-empty
        // name check.
        HasValidName = HasNoErrors && !String.IsNullOrEmpty(ComponentName);
      }

      // The descriptor is non-null exactly when DoesComponentExist is true, so its types can be
      // copied.
      if (DoesComponentExist)
      {
        SelectedComponentType = descriptor.Type;
        SelectedValueType = descriptor.ValueType;
      }
      else
      {
        SelectedComponentType = CompType.lastType;
        SelectedValueType = ValType.Undefined;
      }

      ComponentSelectionValidationEventArgs didValidateEventArgs = new ComponentSelectionValidationEventArgs();

      didValidateEventArgs.IsValidComponentName = HasValidName;
      // Set only when the name is valid and nothing is left to create, i.e. the name picks a
      // component as it stands.
      didValidateEventArgs.IsExistingComponentNameSelected = HasValidName && (ComponentActions == null || !ComponentActions.Any());
      didValidateEventArgs.ComponentCollectionChangedEventArgs = args;

      OnComponentSelectionValidated?.Invoke(this, didValidateEventArgs);
      // Cleared only after listeners have run.
      IsValidationPending = false;

      return true;
    }

    private bool IsExistingComponentSelected()
    {
      if (!HasValidName)
        return false;

      return ComponentActions == null || !ComponentActions.Any();
    }

    public bool DoesComponentExist
    {
      get { return _doesComponentExist; }
      // Raises the notification on every assignment, changed or not, so each Validate pass
      // refreshes bindings to this flag.
      protected set
      {
        if (value != _doesComponentExist)
        {
          _doesComponentExist = value;
        }
        RaisePropertyChanged( "DoesComponentExist" );
      }
    }

    private bool _doesComponentExist;

    /// <summary>
    /// Runs as async void from EditComponentCommand, so any exception not caught here would not
    /// reach a caller; other exceptions go to the user notification.
    /// </summary>
    public async void EditComponent()
    {
      // Called before the await, so the continuation runs after whatever synchronization setup
      // this call makes.
      WordAddInUtil.InitializeSynchronizationContext();

      try
      {
        await EditComponentAsync();
      }
      catch (System.Threading.ThreadAbortException)
      {
        // Do nothing, aborting an editor can cause these exceptions from a sleeping thread which is not a problem
      }
      catch (Exception ex)
      {
        _exceptionNotification.RaiseNotificationRequestOfException(ex);
      }
    }

    /// <summary>
    /// This method is not bound to a command. However, it must be public so the
    /// unit tests can get at it.
    /// </summary>
    public async Task EditComponentAsync()
    {
      // Unlike the create command, this call is not inside an undo group.
      Component c = await CreateOrGetComponentAsync();

      // If only a suggestion exists, it is turned into the choice so the name shown matches the
      // component opened.
      if (!HasChoice)
        _componentName.MakeSuggestionChoice();

      // A null component publishes nothing.
      if (c != null)
      {
        // Send an edit component event
        _eventAggregator.PublishEvent<EditComponentModallyEvent, Component>( c );
      }
    }

    public string EditComponent_ToolTip
    {
      get
      {
        return s_resourceAccessor.GetLocalizedString( "EditComponent_ToolTip" );
      }
    }

    /// <summary>
    /// Executes a command with an undo group and handles exceptions by publishing a notification request
    /// </summary>
    /// <param name="command">The command to execute</param>
    protected async Task ExecuteCommandWithUndoGroupExceptionNotifyAsync(ICommand command)
    {
      try
      {
        // The undo group is disposed before the catch runs; a command missing from the dictionary
        // is also reported rather than thrown.
        using (_repositoryHelper.GetUndoGroup())
        {
          await CommandActionDictionary[command]();
        }
      }
      catch (Exception ex)
      {
        _exceptionNotification.RaiseNotificationRequestOfException(ex);
      }
    }

    /// <summary>
    /// Wrapper for creating DelegateCommands which would execute the associated Func async, 
    /// use the associated undo group against our RepositoryHelper, and handle exceptions 
    /// that get thrown via publishing a notification request.
    /// </summary>
    /// <param name="executionHandler">The function to run async to create the Component.</param>
    /// <returns>The corresponding DelegateCommand</returns>
    protected DelegateCommand SetupCommand(Func<Task> executionHandler)
    {
      // Declared before assignment so the lambda can capture its own command instance and use it
      // as the dictionary key.
      DelegateCommand command = null;

      // Command uses ExecuteCommandWithUndoGroupExceptionNotifyAsync to properly handle undo group
      // and async calling the appropriate action Func.
      command = new DelegateCommand(async () =>
      {
        // Exceptions are caught inside, so the focus request below is raised even when the action
        // fails.
        await ExecuteCommandWithUndoGroupExceptionNotifyAsync(command);

        // Move focus to the root textbox after command execution so subsequent shortcut keystrokes can be used
        SetFocusToComponentNameSelectorRequest.Raise();
      });

      // Add the corresponding command action func to the dictionary so that the command can perform the correct action
      CommandActionDictionary.Add(command, executionHandler);

      return command;
    }

    protected string CreateMessageText
    {
      get
      {
        // The localized format gets WhatWillBeCreated as its first argument and the current name
        // as its second.
        return String.Format( s_resourceAccessor.GetLocalizedString( "CreateNowMessage" ), WhatWillBeCreated, ComponentName );
      }
    }

    /// <summary>
    /// Returns empty text when the name does not conflict; otherwise a message naming the found
    /// type and the allowed types. At least one type must be passed, since componentTypes[0] is
    /// read whenever there is a conflict.
    /// </summary>
    protected string IsComponentNameWrongTypeError( string componentName, params CompType[] componentTypes )
    {
      var doesNameConflict = _repositoryHelper.DoesNameConflictWithOtherComponentType(componentName, componentTypes);

      if (doesNameConflict.Item1)
      {
        // Display names come from CompTypeDataMap, falling back to the enum name when a type is
        // not mapped.
        string foundCompTypeString = ComponentDisplayInfo.CompTypeDataMap.TryGetValue(doesNameConflict.Item2, out OptionData optionData) ?
          optionData.ItemName : doesNameConflict.Item2.ToString();

        StringBuilder stringBuilder = new StringBuilder(ComponentDisplayInfo.CompTypeDataMap.TryGetValue(componentTypes[0], out optionData) ?
          optionData.ItemName : componentTypes[0].ToString());

        // Joins all but the last type with commas and the last with "or": for A, B, C the loop
        // appends ", B" and stops at 2, then " or C" follows; for one type index stays 1 and
        // nothing is added.
        int index;
        for (index = 1; index < componentTypes.Length - 1; index++)
        {
          stringBuilder.Append(", ");
          stringBuilder.Append(ComponentDisplayInfo.CompTypeDataMap.TryGetValue(componentTypes[index], out optionData) ?
            optionData.ItemName : componentTypes[index].ToString());
        }

        if (index < componentTypes.Length)
        {
          stringBuilder.Append(" or ");
          stringBuilder.Append(ComponentDisplayInfo.CompTypeDataMap.TryGetValue(componentTypes[index], out optionData) ?
            optionData.ItemName : componentTypes[index].ToString());
        }

        return string.Format(s_resourceAccessor.GetLocalizedString("WrongComponentType"), foundCompTypeString, stringBuilder.ToString());
      }
      return string.Empty;
    }

    protected string CheckExistingFieldWhenReadOnly( string varName)
    {
      // A writable repository always passes; a read-only one fails when no listed component has
      // exactly this name.
      if (!_repositoryHelper.IsRepositoryWritable() &&
          !this.Components.Where( c => c.Name == varName ).Any())
      {
        return string.Format( s_resourceAccessor.GetLocalizedString( "ReadOnlyMissingComponent" ), varName );
      }
      return string.Empty;
    }

    protected string CheckNameMatchesComponentType( string varName, params CompType[] varTypes)
    {
      return IsComponentNameWrongTypeError( varName, varTypes) ?? string.Empty;
    }

    /// <summary>
    /// Pairs NameChecker's validity result with its reason text.
    /// </summary>
    protected static Tuple<bool, string> IsNameValidError( string componentName)
    {
      string reason;
      bool isValid = NameChecker.IsValidName( componentName, out reason );
      return new Tuple<bool, string>( isValid, reason ); 
    }

    public abstract void UpdateComponents();

    /// <summary>
    /// Add and Reset reload the list; any other action leaves it as is but still leads to Validate.
    /// </summary>
    protected virtual bool ShouldUpdateComponents( ComponentCollectionChangedAction action, Component item )
    {
      switch (action)
      {
        case ComponentCollectionChangedAction.Add:
        case ComponentCollectionChangedAction.Reset: return true;
        default: return false;
      }
    }

    protected virtual void OnRepositoryComponentCollectionChanged( ComponentCollectionChangedEventArgs args)
    {
      // The list is refreshed before Validate so the existence check and errors use the new
      // contents.
      if (ShouldUpdateComponents( args.Action, args.Item ))
      {
        UpdateComponents();
      }
      Validate( args );
      // These getters are virtual in subclasses and may depend on the list, so they are
      // re-announced after each change.
      RaisePropertyChanged( "IsComponentNameEditable" );
      RaisePropertyChanged( "IsSelectionMutable" );
    }

    private void RaiseHasChoiceChanged( object sender, System.EventArgs args )
    {
      RaisePropertyChanged( "HasChoice" ); // RIPPLE: HasChoice RIPPLE: MakeSuggestionChoice RIPPLE: UnmakeSuggestionChoice
    }

    private void RaiseNameChangedFromSuggestion( object sender, System.EventArgs args )
    {
      // With a choice in place the shown name does not come from the suggestion, so no
      // notification is needed.
      if (!_componentName.HasChoice)
        RaisePropertyChanged( "ComponentName" ); // RIPPLE: SetSuggestedName
    }

    private void RaiseNameChangedFromChoice( object sender, System.EventArgs args )
    {
      RaisePropertyChanged( "ComponentName" ); // RIPPLE: AcceptSuggestedName RIPPLE: RejectSuggestedName
      RaisePropertyChanged( "IsComponentEditable" );
      // Marks the name as not yet checked until the throttled Validate clears it.
      IsValidationPending = true;
    }

    protected bool VerifyDoesComponentExist()
    {
      return GetCurrentComponentDescriptor() != null;
    }

    protected virtual IComponentDescriptor GetCurrentComponentDescriptor()
    {
      // Case-sensitive exact match on the current name; the first match wins.
      return Components.Where( c => c.Name == ComponentName ).FirstOrDefault();
    }

    public ObservableCollection<IComponentDescriptor> Components
    {
      get { return _components; }
      protected set
      {
        if (_components != value)
        {
          _components = value;
          RaisePropertyChanged( "Components" );
        }
      }
    }
    private ObservableCollection<IComponentDescriptor> _components;

    /// <summary>
    /// Merges incoming descriptors into the existing collection in place, keeping unchanged
    /// instances so bound views do not rebuild. Both sequences must be ordered by
    /// ComparerOfIComponentDescriptor. Example: current [a, c, d], incoming [a, b, d]: a matches, b
    /// is inserted before c, c is removed when d compares greater, d matches, giving [a, b, d].
    /// </summary>
    protected void UpdateComponents(IEnumerable<IComponentDescriptor> components)
    {
      if (Components == null)
      {
        Components = new ObservableCollection<IComponentDescriptor>(components);
      }
      else
      {
        _isUpdatingComponents = true;
        ComparerOfIComponentDescriptor comparer = new ComparerOfIComponentDescriptor();

        int index = 0;
        foreach (IComponentDescriptor descriptor in components)
        {
          bool isInserted = false;
          while (!isInserted)
          {
            if (index < Components.Count)
            {
              IComponentDescriptor clientDescriptor = Components[index];
              int compare = comparer.Compare(descriptor, clientDescriptor);
              if (compare == 0)
              {
                // An item that compares equal is replaced only if its type, value type or override
                // flag changed.
                if (
                  descriptor.Type != clientDescriptor.Type ||
                  descriptor.ValueType != clientDescriptor.ValueType ||
                  descriptor.IsOverride != clientDescriptor.IsOverride
                )
                {
                  Components[index] = descriptor;
                }
                ++index;
                isInserted = true;
              }
              else if (compare < 0)
              {
                Components.Insert( index, descriptor );
                ++index;
                isInserted = true;
              }
              else
              {
                // The existing item sorts before the incoming one and so is not in the new set;
                // index stays put and the loop compares the next item.
                Components.RemoveAt( index );
              }
            }
            else
            {
              Components.Add( descriptor );
              ++index;
              isInserted = true;
            }
          }
        }
        // Whatever remains past the last merged item has no match and is removed from the end.
        while (index < Components.Count)
        {
          Components.RemoveAt( Components.Count - 1 );
        }
        _isUpdatingComponents = false;
      }
    }

    private void AddSorted(IComponentDescriptor descriptor)
    {
      for (int i = 0; i < Components.Count; ++i)
      {
        if (String.Compare( descriptor.Name, Components[i].Name ) < 0)
        {
          Components.Insert( i, descriptor );
          return;
        }
      }
      Components.Add( descriptor );
    }

    #region Localization Resource Getters
    /// <summary>
    /// Static, so every instance of every subclass reads from the same localized resource set.
    /// </summary>
    protected static ResourceAccessor s_resourceAccessor = new ResourceAccessor( "FieldEditorLocResources" );

    /// <summary>
    /// Called by Validate; empty text means the name is accepted.
    /// </summary>
    protected abstract string GetComponentError();
    protected abstract List<ComponentActionItem> GetComponentActions();
    protected abstract string WhatWillBeCreated { get; }
    #endregion Localization Resource Getters
  }
}
