/*
 * Backs the editor panel for a begin list marker block. It watches the resolved list marker format
 * and keeps the insert command and the add/remove "my formats" commands in step with it. It also
 * either writes an edited field back into the template or inserts a new pair of marker fields. The
 * constructor wires two resolved-choice handlers and a selection handler, then loads the format
 * list and subscribes to the editor refresh event, which re-reads that list. Persisting and
 * inserting each run inside one undo group that a finally block closes, so each edit is a single
 * undo step.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser.Fields;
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
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
  public class BeginListMarkerFieldVM : FieldEditorLeafVM
  {
    #region Private Fields
    private readonly IFieldEditorRepositoryHelper _repositoryHelper;
    private readonly IFieldEditorTemplateModel _model;
    private readonly IInstructionInserter _instructionInserter;
    private readonly IFieldCreator _fieldCreator;
    private bool _isNewFieldAllowed;
    #endregion Private Fields

    #region Constructors
    public BeginListMarkerFieldVM( IFieldProperty<string> listMarkerFormat,
                  IFieldEditorRepositoryHelper repositoryHelper,
                  IFieldEditorTemplateModel model,
                  IInstructionInserter instructionInserter,
                  IFieldCreator fieldCreator,
                  ISelectionMonitor selectionMonitor,
                  IEventAggregator eventAggregator,
                  IUserNotification exceptionNotification)
      : base(exceptionNotification, eventAggregator)
    {
      if( listMarkerFormat == null ) { throw new ArgumentNullException( "listMarkerFormat" ); }

      if( repositoryHelper == null ) { throw new ArgumentNullException( "repositoryHelper" ); }

      if( model == null ) { throw new ArgumentNullException( "model" ); }

      if( instructionInserter == null ) { throw new ArgumentNullException( "instructionInserter" ); }

      if( fieldCreator == null ) { throw new ArgumentNullException( "fieldCreator" ); }

      if( selectionMonitor == null ) { throw new ArgumentNullException( "selectionMonitor" ); }

      _repositoryHelper = repositoryHelper;
      _model = model;
      _instructionInserter = instructionInserter;
      _fieldCreator = fieldCreator;
      this.SelectionMonitor = selectionMonitor;
      this.BeginListMarkerFormat = listMarkerFormat;

      // Recomputes the insert permission on every resolved-choice change; going through the
      // property setter raises notifications for IsNewFieldAllowed and CanExecuteInsert and
      // re-evaluates InsertCommand.
      this.BeginListMarkerFormat.AddResolvedChoiceChangedHandler( ( s, e ) =>
      {
        this.IsNewFieldAllowed = this.BeginListMarkerFormat.HasResolvedChoice &&
                    !string.IsNullOrEmpty( this.BeginListMarkerFormat.ResolvedChoice );
      } );

      // Seeds the flag through the backing field, so no notifications fire during construction; a
      // blank resolved choice, such as the empty first format entry, leaves inserting disabled.
      _isNewFieldAllowed = this.BeginListMarkerFormat.HasResolvedChoice &&
                 !string.IsNullOrEmpty( this.BeginListMarkerFormat.ResolvedChoice );

      //update the isinsertvisible boolean whenever the user selects something in the editor
      SelectionMonitor.IsSelectionInFieldChanged += (s, e) =>
      {
        // IsInsertVisible has no setter, so the view only re-reads it when this notification is
        // raised.
        RaisePropertyChanged( "IsInsertVisible" );
      };

      AddToMyFormatsCommand = new DelegateCommand( AddToMyFormats, CanAddToMyFormats );
      RemoveFromMyFormatsCommand = new DelegateCommand( RemoveFromMyFormats, CanRemoveFromMyFormats );

      // A second handler on the same choice, registered after both commands exist, so their
      // enabled state follows the chosen format.
      BeginListMarkerFormat?.AddResolvedChoiceChangedHandler( ( e, s ) =>
      {
        AddToMyFormatsCommand.RaiseCanExecuteChanged();
        RemoveFromMyFormatsCommand.RaiseCanExecuteChanged();
      } );

      // Fills the format list before subscribing, so a refresh event always has a list to compare
      // against.
      UpdateListMarkerFormats();
      SubscribeToEvents();
    }
    #endregion Constructors

    #region IFieldProperty properties
    public IFieldProperty<string> BeginListMarkerFormat { get; }
    #endregion IFieldProperty properties

    #region Public Properties
    public bool IsNewFieldAllowed
    {
      get
      {
        return _isNewFieldAllowed;
      }
      set
      {
        _isNewFieldAllowed = value;
        RaisePropertyChanged( "IsNewFieldAllowed" );
        RaisePropertyChanged( "CanExecuteInsert" );

        // The null check lets this setter run even when no InsertCommand has been assigned yet.
        if( InsertCommand != null )
        {
          InsertCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public bool IsInsertVisible
    {
      get
      {
        // Insert is offered only while the editor selection lies outside a field.
        return !SelectionMonitor.IsSelectionInField;
      }
    }

    public static TopFieldType ParentFieldType
    {
      get { return TopFieldType.BeginListMarker; }
    }

    public ISelectionMonitor SelectionMonitor { get; }

    public IEnumerable<FormatInfo> ListMarkerFormats
    {
      get
      {
        return _listMarkerFormats;
      }
      private set
      {
        // Reference comparison: assigning the same list instance raises nothing, while a new
        // instance raises the list notification and re-evaluates both format commands.
        if( value != _listMarkerFormats )
        {
          _listMarkerFormats = value;
          RaisePropertyChanged( "ListMarkerFormats" );
          AddToMyFormatsCommand?.RaiseCanExecuteChanged();
          RemoveFromMyFormatsCommand?.RaiseCanExecuteChanged();
        }
      }
    }
    #endregion Public Properties
    #region Private Fields
    private IEnumerable<FormatInfo> _listMarkerFormats;
    #endregion Private Fields

    #region Helper Methods
    #region Private Members
    private IEnumerable<FormatInfo> GetListMarkerFormats()
    {
      FormatKind fmtKind = FormatInfo.GetFormatKind( CompMask.M_LIST_VAR );
      List<string> fmts = new List<string> { string.Empty }; // First item will always be blank
      fmts.AddRange( FormatInfo.GetUserFormats( fmtKind ) );
      LangInfo userLang = Lang.GetLangInfo( LanguageCode.noLanguage );
      // Each string becomes a FormatInfo with the no-language info; with user formats a and b the
      // result holds three entries: blank, a, b. ToList fixes the result so later enumerations
      // don't re-query the user formats.
      return fmts.Select( fmt => new FormatInfo( fmt, fmtKind, userLang ) ).ToList();
    }
    #endregion Private Members

    #region Internal Members
    void UpdateListMarkerFormats()
    {
      IEnumerable<FormatInfo> newListMarkerFormats = GetListMarkerFormats();
      // Replaces the list when none exists yet or when the ReadOnlyList comparison of the old and
      // new format strings reports them unequal; otherwise the current instance is kept and no
      // notification fires.
      if( _listMarkerFormats == null ||
        new ReadOnlyList<string>( _listMarkerFormats.Select( f => f.Format ) ) !=
        new ReadOnlyList<string>( newListMarkerFormats.Select( f => f.Format ) ) )
      {
        this.ListMarkerFormats = newListMarkerFormats;
      }
    }
    #endregion Internal Members
    #endregion Helper Methods

    #region Commands
    public DelegateCommand AddToMyFormatsCommand { get; }
    public DelegateCommand RemoveFromMyFormatsCommand { get; }

    private bool CanAddToMyFormats()
    {
      return FormatInfo.CanAddToMyFormats( this._listMarkerFormats, this.BeginListMarkerFormat.ResolvedChoice, FormatInfo.GetFormatKind( CompMask.M_LIST_VAR ) );
    }

    private void AddToMyFormats()
    {
      // The shared FormatInfo helper edits the user format store for the list format kind; only on
      // success is the list rebuilt, and a replaced list re-evaluates both commands through the
      // ListMarkerFormats setter.
      if( FormatInfo.AddToMyFormats( _listMarkerFormats, this.BeginListMarkerFormat.ResolvedChoice, FormatInfo.GetFormatKind( CompMask.M_LIST_VAR ) ) )
      {
        UpdateListMarkerFormats();
      }
    }

    private bool CanRemoveFromMyFormats()
    {
      return FormatInfo.CanRemoveFromMyFormats( _listMarkerFormats, this.BeginListMarkerFormat.ResolvedChoice, FormatInfo.GetFormatKind( CompMask.M_LIST_VAR ) );
    }

    private void RemoveFromMyFormats()
    {
      if( FormatInfo.RemoveFromMyFormats( _listMarkerFormats, this.BeginListMarkerFormat.ResolvedChoice, FormatInfo.GetFormatKind( CompMask.M_LIST_VAR ) ) )
      {
        UpdateListMarkerFormats();
      }
    }
    #endregion Commands

    #region Public Methods
    public void Refresh()
    {
      UpdateListMarkerFormats();
    }
    #endregion Public Methods

    #region Event Methods
    public override void PersistField( Field field )
    {
      try
      {
        // Opened inside the try so the finally below closes it even when saving fails, keeping
        // begin and end calls paired.
        this._model.BeginUndoGroup( @"Update EvmeDex BeginListPunctuationMarker block." );

        // An existing begin list marker field is updated in place from the decision tree; any
        // other field is replaced by a freshly created field with a new id.
        if( field is BeginListPunctMarkerField )
        {
          _fieldCreator.SaveDecisionTreeToField( field );
          this._model.UpdateFieldText( field );
        }
        else
        {
          var newField = _fieldCreator.CreateField( _model.NewFieldId() );
          _model.ReplaceField( field, newField );
        }
      }
      catch( Exception ex )
      {
        // Failures are shown to the user instead of propagating; the undo group is still closed
        // and the update is still logged.
        _userNotification.RaiseNotificationRequestOfException( ex );
      }
      finally
      {
        _model.EndUndoGroup();
        Logger.Log.FieldUpdated( "Begin List Marker" );
      }
    }

    public override void SubscribeToEvents()
    {
      // _refCount is passed by reference so the extension can track the subscription;
      // UnSubscribeFromEvents passes the same counter.
      EventAggregatorExtensions.SubscribeToEvent<FieldEditorRefreshEvent>( _eventAggregator, Refresh, ref _refCount );
    }

    public override void UnSubscribeFromEvents()
    {
      EventAggregatorExtensions.UnSubscribeFromEvent<FieldEditorRefreshEvent>( _eventAggregator, Refresh, ref _refCount );
    }

    public override void Update()
    {
      UpdateListMarkerFormats();
    }
    #endregion Event Methods

    #region Insert Command
    protected override bool CanExecuteInsert()
    {
      return IsNewFieldAllowed;
    }

    protected override Task ExecuteInsert()
    {
      // Unlike PersistField there is no catch here: an exception reaches the caller after the
      // finally closes the undo group.
      this._model.BeginUndoGroup( @"Insert EvmeDex List Punctuation Marker block." );

      try
      {
        var start = _fieldCreator.CreateField( _model.NewFieldId() );
        // The closing marker takes its id from a separate NewFieldId call and is inserted together
        // with the start field as a pair.
        Field end = new MarkerField( _model.NewFieldId(), FieldType.BeginListPunctuation );
        this._instructionInserter.InsertPairedMarkerFields( start, end );
      }
      finally
      {
        _model.EndUndoGroup();
        Logger.Log.FieldInserted( "Begin List Marker" );
      }

      // The work is synchronous; the completed task only satisfies the base signature.
      return Task.CompletedTask;
    }
    #endregion Insert Command
  }
}
