using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Parser.Fields;
using LocResources = EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources.FieldEditorResources;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;

namespace EvmeDex.Platform.Views.Developer
{
  /// <summary>
  /// Editor for merge fields that can insert a field or replace selected text, one match at a time,
  /// by skipping, or all at once.
  /// </summary>
  public abstract class MergeFieldLeafEditorVM : AdvancedFieldEditorLeafVM
  {
    private ISelectionMonitor _selectionMonitor;
    private IFieldCreator _fieldCreator;
    private IFindReplaceModel _findReplaceModel;

    private bool _isReplaceMultipleToggledOn = false;
    private bool _isNewFieldAllowed;
    private bool _inReplaceMode = false;
    private bool _hideReplace;

    public MergeFieldLeafEditorVM(
      ISelectionMonitor selectionMonitor,
      IFindReplaceModel findReplaceModel,
      IFieldCreator fieldCreator,
      IUserNotification notification,
      IAdvancedCommonFieldPropsVM commonFieldProps,
      IEventAggregator eventAggregator)
      : base(commonFieldProps, notification, eventAggregator)
    {
      _selectionMonitor = selectionMonitor;
      _selectionMonitor.IsSelectionInFieldChanged += _selectionMonitor_IsSelectionInFieldChanged;
      _selectionMonitor.IsSelectionEmptyChanged += _selectionMonitor_IsSelectionEmptyChanged;

      _findReplaceModel = findReplaceModel;
      _fieldCreator = fieldCreator;

      ReplaceCommand = new DelegateCommand( async () => await ReplaceAsync() );

      ReplaceAllCommand = new DelegateCommand( async () => await ReplaceAllAsync() );

      SkipCommand = new DelegateCommand( () => Skip(), () => CanSkip() );

      FinishCommand = new DelegateCommand( () => Finish(), () => CanFinish() );
    }

    /// <summary>
    /// Every visibility flag depends on the selection state, so all of them are raised again.
    /// </summary>
    private void _selectionMonitor_IsSelectionEmptyChanged( object sender, EventArgs e )
    {
      RaisePropertyChanged( nameof( IsReplaceVisible ) );
      RaisePropertyChanged( nameof( IsFinishVisible ) );
      RaisePropertyChanged( nameof( IsReplaceOptionVisible ) );
      RaisePropertyChanged( nameof( IsAddFieldVisible ) );
    }

    private void _selectionMonitor_IsSelectionInFieldChanged( object sender, EventArgs e )
    {
      RaisePropertyChanged( nameof( IsReplaceVisible ) );
      RaisePropertyChanged( nameof( IsFinishVisible ) );
      RaisePropertyChanged( nameof( IsAddFieldVisible ) );
      RaisePropertyChanged( nameof( IsReplaceOptionVisible ) );
    }

    public bool IsReplaceMultipleToggledOn
    {
      get { return _isReplaceMultipleToggledOn; }
      set
      {
        if (value != _isReplaceMultipleToggledOn)
        {
          _isReplaceMultipleToggledOn = value;
          RaisePropertyChanged( nameof( IsReplaceMultipleToggledOn ) );

          // Now update the visibility
          RaisePropertyChanged( nameof( IsReplaceVisible ) );
          RaisePropertyChanged( nameof( IsFinishVisible ) );
          RaisePropertyChanged( nameof( IsAddFieldVisible ) );
        }
      }
    }

    public bool IsNewFieldAllowed
    {
      get { return _isNewFieldAllowed; }
      set
      {
        if (value != _isNewFieldAllowed)
        {
          _isNewFieldAllowed = value;
          RaisePropertyChanged( nameof( IsNewFieldAllowed ) );
          RaisePropertyChanged( nameof( IsReplaceToggleAllowed ) );
          InsertCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public bool InReplaceMode
    {
      get { return _inReplaceMode; }
      set
      {
        if (value != _inReplaceMode)
        {
          _inReplaceMode = value;
          RaisePropertyChanged( nameof( InReplaceMode ) );
          RaisePropertyChanged( nameof( IsReplaceToggleAllowed ) );
          RaisePropertyChanged( nameof( IsFinishVisible ) );
          SkipCommand.RaiseCanExecuteChanged();
          FinishCommand.RaiseCanExecuteChanged();

        }
      }
    }

    public bool HideReplace
    {
      get
      {
        return _hideReplace;
      }
      set
      {
        if (value != _hideReplace)
        {
          _hideReplace = value;
          RaisePropertyChanged(nameof(HideReplace));
          RaisePropertyChanged(nameof(IsReplaceVisible));
          RaisePropertyChanged(nameof(IsFinishVisible));
          RaisePropertyChanged(nameof(IsReplaceOptionVisible));
          RaisePropertyChanged(nameof(IsAddFieldVisible));
        }
      }
    }

    /// <summary>
    /// Replace cannot be toggled while a replace pass is already running.
    /// </summary>
    public bool IsReplaceToggleAllowed
    {
      get { return IsNewFieldAllowed && !InReplaceMode; }
    }

    public bool IsAddFieldVisible
    {
      get
      {
        // We don't show INSERT if there's a selection in a field
        if (_selectionMonitor.IsSelectionInField)
        {
          return false;
        }

        // While a multiple replace is toggled on and its options are shown, the Insert action
        // gives way to Replace.
        if (GetIsReplaceOptionsVisible() && IsReplaceMultipleToggledOn)
        {
          return false;
        }

        return true;
      }
    }

    public bool IsReplaceOptionVisible
    {
      get
      {
        return GetIsReplaceOptionsVisible();
      }
    }

    private bool GetIsReplaceOptionsVisible()
    {
      return !_selectionMonitor.IsSelectionEmpty && !_selectionMonitor.IsSelectionInField && !HideReplace;
    }

    public bool IsReplaceVisible
    {
      get
      {
        return !_selectionMonitor.IsSelectionEmpty
            && !_selectionMonitor.IsSelectionInField
            && !HideReplace
            && IsReplaceMultipleToggledOn;
      }
    }

    /// <summary>
    /// Finish only makes sense once a replace pass has begun, so it also needs InReplaceMode.
    /// </summary>
    public bool IsFinishVisible
    {
      get
      {
        return !_selectionMonitor.IsSelectionEmpty
            && !_selectionMonitor.IsSelectionInField
            && !HideReplace
            && IsReplaceMultipleToggledOn
            && InReplaceMode;
      }
    }

    //
    // FieldEditorVM overrides
    //
    public override bool GetInReplaceMode()
    {
      return InReplaceMode;
    }

    public override void OnNavigationOutsideField()
    {
      RaisePropertyChanged( nameof( IsReplaceVisible ) );
      RaisePropertyChanged( nameof( IsFinishVisible ) );
    }

    //
    // EditorLeafVM overrides
    //
    protected override bool CanExecuteInsert()
    {
      return IsNewFieldAllowed;
    }

    public DelegateCommand ReplaceCommand { get; }

    public virtual async Task ReplaceAsync()
    {
      // Allow the derived class to do any validation.
      // If this returns false, we don't proceed.
      if (!await PreprocessFieldInsertion())
      {
        return;
      }

      try
      {
        // Start an undo group
        // It's EXTREMELY important that we always call EndUndoGroup, hence the try-finally.
        _findReplaceModel.BeginUndoGroup( "Replace EvmeDex field." );

        // Normally there is no progammatic selection change going on at this point,
        // however, this function can be called programmatically for things like
        // automation and keyboard shortcuts. In those cases the Begin/EndProgSelChange
        // pair will never get called unless we do it here.
        // NOTE: if the derived class uses more than one selection change to insert text (like when it UPPERCASEs,
        // for example), then it should do this Begin/EndProgSelChange pair itself, since we don't know how
        // many times it may change the selection.
        bool progSelChanged = false; // track whether we did the Begin/EndProgSelChange pair
        // When already in replace mode the caller owns the programmatic selection change, so it is
        // neither begun nor ended here.
        if (!InReplaceMode)
        {
          _findReplaceModel.BeginProgSelChange();
          EnterReplaceMode();

          // We're now in charge of ending the progammatic selection change
          progSelChanged = true;
        }

        // Every replacement gets a fresh field id from the model.
        Field newField = _fieldCreator.CreateField(_findReplaceModel.NewFieldId());
        OnAfterSaveToField( newField );
        _findReplaceModel.ReplaceSelectionWithField( newField, progSelChanged );

        // Move to the next selection
        if (!_findReplaceModel.FindNextReplacementLocation())
        {
          _findReplaceModel.GoToReplaceModeStart();
          ExitReplaceMode();
          _findReplaceModel.EndProgSelChange();
          this._selectionMonitor.OnNavigation();
          return;
        }

        // A further match exists, so the new selection's properties are refreshed and replace mode
        // stays on.
        _selectionMonitor.UpdateSelectionProperties();
      }
      catch (UnsupportedFieldLocationException ufl)
      {
        _userNotification.RaiseNotificationRequest(
          FieldEditorLocResources.ErrorTitle,
          ufl.Message);

        // The selection change is closed here because this path returns before a finish step would
        // do so.
        ExitReplaceMode();
        _findReplaceModel.EndProgSelChange();
        this._selectionMonitor.OnNavigation();
        return;
      }
      catch (Exception e)
      {
        // Other failures leave replace mode as it was, so the user can still Skip or Finish.
        _userNotification.RaiseNotificationRequestOfException( e );
      }
      finally
      {
        _findReplaceModel.EndUndoGroup();
      }
    }

    public DelegateCommand ReplaceAllCommand { get; private set; }

    public async Task ReplaceAllAsync()
    {
      // Allow the derived class to do any validation.
      // If this returns false, we don't proceed.
      if (!await PreprocessFieldInsertion())
      {
        return;
      }

      try
      {
        // Start an undo group.
        // It's EXTREMELY important that we always call EndUndoGroup, hence the try-finally.
        _findReplaceModel.BeginUndoGroup( "Replace EvmeDex fields." );

        // Normally there is no progammatic selection change going on at this point,
        // however, this function can be called programmatically for things like
        // automation and keyboard shortcuts. In those cases the Begin/EndProgSelChange
        // pair will never get called unless we do it here.
        bool progSelChanged = false; // track whether we did the Begin/EndProgSelChange pair
        // Same ownership rule as ReplaceAsync: the selection change is only begun when not already
        // in replace mode.
        if (!InReplaceMode)
        {
          _findReplaceModel.BeginProgSelChange();
          EnterReplaceMode( false );

          // We're now in charge of ending the progammatic selection change
          progSelChanged = true;
        }

        // Single threaded, single step implementation
        _findReplaceModel.ScreenUpdating = false;
        // Do-while, so the current selection is always replaced once before the next match is
        // looked for.
        do
        {
          Field newField = _fieldCreator.CreateField( _findReplaceModel.NewFieldId() );
          OnAfterSaveToField( newField );

          _findReplaceModel.ReplaceSelectionWithField( newField, progSelChanged );

          // Only the first replacement is told this method began the selection change.
          progSelChanged = false;
        } while (_findReplaceModel.FindNextReplacementLocation());

        _findReplaceModel.GoToReplaceModeStart();
        ExitReplaceMode( false );

        // Reports the number of replaced fields once all of them are in.
        RaiseNotificationRequest( LocResources.Resources.GetLocalizedString( "FieldEditorMessageTitle" ), _findReplaceModel.GetReplacedFieldCountString() );

        this._selectionMonitor.OnNavigation();
      }

      catch (UnsupportedFieldLocationException ufl)
      {
        _userNotification.RaiseNotificationRequest(
          FieldEditorLocResources.ErrorTitle,
          ufl.Message);

        // EndProgSelChange is left to finally, which always runs it, unlike ReplaceAsync.
        ExitReplaceMode(false);
        this._selectionMonitor.OnNavigation();
        return;
      }

      catch (Exception e)
      {
        _userNotification.RaiseNotificationRequestOfException( e );
      }

      finally
      {
        _findReplaceModel.ScreenUpdating = true;
        // Always ended here, even when the change was begun by an earlier single replace.
        _findReplaceModel.EndProgSelChange();
        _findReplaceModel.EndUndoGroup();
      }
    }

    public DelegateCommand FinishCommand { get; private set; }

    public void Finish()
    {
      try
      {
        // Returns to the start of the pass before leaving replace mode, as the other exit paths
        // do.
        _findReplaceModel.GoToReplaceModeStart();
        ExitReplaceMode();
        this._selectionMonitor.OnNavigation();
      }
      catch (Exception e)
      {
        _userNotification.RaiseNotificationRequestOfException( e );
      }
      finally
      {
        // In finally so the selection change closes even if going back or leaving replace mode
        // throws.
        _findReplaceModel.EndProgSelChange();
      }
    }

    public bool CanFinish()
    {
      return InReplaceMode;
    }

    public DelegateCommand SkipCommand { get; private set; }

    public void Skip()
    {
      try
      {
        // Skip leaves the current match untouched; only when no match is left does it end the pass
        // like Finish.
        if (!_findReplaceModel.FindNextReplacementLocation())
        {
          _findReplaceModel.GoToReplaceModeStart();
          _findReplaceModel.EndProgSelChange();
          ExitReplaceMode();
          this._selectionMonitor.OnNavigation();
        }
      }
      catch (Exception e)
      {
        _userNotification.RaiseNotificationRequestOfException( e );
      }
    }

    public bool CanSkip()
    {
      return InReplaceMode;
    }

    /// <summary>
    /// Derived editors may validate or prompt here; false aborts the replace before any undo group
    /// is opened.
    /// </summary>
    protected virtual Task<bool> PreprocessFieldInsertion()
    {
      return Task.FromResult(true);
    }

    protected void RaiseNotificationRequest( string title, string content )
    {
      _userNotification.RaiseNotificationRequest( title, content );
    }

    protected void EnterReplaceMode( bool updateCanExecute = true )
    {
      _findReplaceModel.EnterReplaceModeImplementation();
      InReplaceMode = true;
    }

    public void ExitReplaceMode( bool updateCanExecute = true )
    {
      // Resets the model's replace state and turns the multiple toggle off, so the next pass
      // starts fresh.
      _findReplaceModel.Reset();
      InReplaceMode = false;
      IsReplaceMultipleToggledOn = false;
    }

    internal virtual async Task OnBeforeSaveToField( Field field )
    {
      await Task.CompletedTask;
    }

    internal virtual void OnAfterSaveToField( Field field )
    {
    }
  }
}
