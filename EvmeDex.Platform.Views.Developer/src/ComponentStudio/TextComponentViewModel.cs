/*
 * Backs the editor for a text variable component: it exposes the variable's line mode, line count,
 * maximum length, validation mask, Enter-key behaviour and answer-suggestion settings as bindable
 * properties, writing edits straight into the TextVariable. Three mutually exclusive flags (single
 * line, single line with a source, multi-line) are kept in step with the component's FieldHeight
 * and AnswerSuggestionStyle. Guard flags stop the echo from component_PropertyChanged from
 * recomputing the mode while the view model is itself writing those values. Component collection
 * events refresh the display column list, the default display column and the display column error
 * message from the referenced option source. UpdateComponentAsync assigns _textVariable, so
 * InitializeAsync and most members depend on it having run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Developer.Properties;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
  public class TextComponentViewModel : VariableComponentViewModel {
    /// <summary>
    /// Typed view of Component; assigned only in UpdateComponentAsync and dereferenced without a
    /// null check by most setters.
    /// </summary>
    private TextVariable _textVariable;

    /// <summary>
    /// Set only around writes to AnswerSuggestionStyle made by the line-mode setters, so the echoed
    /// change event does not recompute the line mode.
    /// </summary>
    private bool _isUpdatingAnswerSuggestionStyle;
    /// <summary>
    /// Set only around writes to FieldHeight made by the line-mode setters; while it is set,
    /// component_PropertyChanged just refreshes Lines.
    /// </summary>
    private bool _isUpdatingLineHeight;

    public TextComponentViewModel(Component component,
                                  IDialogService dialogService,
                                  IMergeTextService mergeTextService,
                                  IAdvancedMergeFieldService advancedMergeFieldService,
                                  IComponentManagementService componentManagementService,
                                  IEventAggregator eventAggregator,
                                  IComponentRepositoryContext context,
                                  IComponentTranslationService componentTranslationService,
                                  ITestBrowserService testBrowserService,
                                  ISchedulerProvider schedulerProvider,
                                  ITextVariableOptionSourceVM optionSource,
                                  bool isNewComponent,
                                  bool isModal)
        : base (component,
                dialogService,
                mergeTextService,
                advancedMergeFieldService,
                componentManagementService,
                eventAggregator,
                context,
                componentTranslationService,
                testBrowserService,
                schedulerProvider,
                isModal) {
      // Throws ArgumentOutOfRangeException for any other component type, before any command is
      // created.
      if(!(component is TextVariable))
        throw new ArgumentOutOfRangeException("component");

      // The commands are created before UpdateTextPatterns runs, because the TextPatterns setter
      // raises CanExecuteChanged on both of them.
      this.AddToMyInputMasksCommand = new DelegateCommand(this.AddToMyInputMasks, this.CanAddToMyInputMasks);
      this.RemoveFromMyInputMasksCommand = new DelegateCommand(this.RemoveFromMyInputMasks, this.CanRemoveFromMyInputMasks);

      this.UpdateTextPatterns();
      OptionSource = optionSource;
    }

    /// <summary>
    /// Reads _textVariable, so it is only valid after UpdateComponentAsync has run.
    /// </summary>
    public ValType VariableAnswerType {
      get { return _textVariable.ValType; }
    }

    public ITextVariableOptionSourceVM OptionSource { get; }

    /// <summary>
    /// Candidate display columns for the answer suggestion source, rebuilt by UpdateColumns and
    /// UpdateColumnsWithAdditionalItem.
    /// </summary>
    public ObservableCollection<String> DisplayColumns { get; } = new ObservableCollection<String>();

    #region ComboBoxes

    /// <summary>
    /// Filled once per instance from the AnswerSuggestionStyle values, with duplicate labels
    /// removed.
    /// </summary>
    public ObservableCollection<String> AnswerSuggestionStylesList { get; }
      = GenerateAnswerSuggestionStyleEnumList();

    #endregion

    #region Properties

    #region --- Line Properties ---

    //// ----------------------------------------------------- LINES PROPERTIES  --------

    // --- IsSingleLine ---
    private bool _isSingleLine;

    /// <summary>
    /// One of three mutually exclusive line-mode flags; setting it true clears the other two,
    /// forces FieldHeight to 1 and AnswerSuggestionStyle to None inside one undo group.
    /// </summary>
    public bool IsSingleLine {
      get { return _isSingleLine; }
      set {
        if (value != _isSingleLine) {
          // Setting false changes nothing on its own; a different mode is picked by setting its
          // own flag to true.
          if (value) {
                        // false out the other 2
                        _isSingleLine = value;
                        _isSingleLineWithSource = false;
                        _isMultiLine = false;

            using(_textVariable.UndoGroup()) {
              // If lines isn't one set to one
              if(_textVariable.FieldHeight != 1) {
                _isUpdatingLineHeight = true;
                _textVariable.FieldHeight = 1;
                _isUpdatingLineHeight = false;
              }

              if(_textVariable.AnswerSuggestionStyle != AnswerSuggestionStyle.None) {
                _isUpdatingAnswerSuggestionStyle = true;
                _textVariable.AnswerSuggestionStyle = AnswerSuggestionStyle.None;
                _isUpdatingAnswerSuggestionStyle = false;
              }
            }
          }
        }

        // Runs even when the value is unchanged or false, so the bound views re-read all three
        // flags and the style label.
        this.UpdateTextVariableLines();
      }
    }

    // --- IsSingleLineWithSource ---
    private bool _isSingleLineWithSource;

    /// <summary>
    /// Forces FieldHeight to 1 and, when no suggestion style is set, switches it to Combobox; a
    /// style that is already set is kept as it is.
    /// </summary>
    public bool IsSingleLineWithSource {
      get {
        return _isSingleLineWithSource;
      }

      set {
        if(value != _isSingleLineWithSource) {
          if (value) {
            // false out the other 2
            _isSingleLineWithSource = value;
            _isSingleLine = false;
            _isMultiLine = false;

            using(_textVariable.UndoGroup()) {
              // if lines isn't one set to one
              if(_textVariable.FieldHeight != 1) {
                _isUpdatingLineHeight = true;
                _textVariable.FieldHeight = 1;
                _isUpdatingLineHeight = false;
              }

              // For example, a variable with style RadioButtons keeps RadioButtons, while one with
              // None becomes Combobox.
              if(_textVariable.AnswerSuggestionStyle == AnswerSuggestionStyle.None) {
                _isUpdatingAnswerSuggestionStyle = true;
                _textVariable.AnswerSuggestionStyle = AnswerSuggestionStyle.Combobox;
                _isUpdatingAnswerSuggestionStyle = false;
              }
            }
          }
        }
        this.UpdateTextVariableLines();
      }
    }

    // --- IsMultiLine ---
    private bool _isMultiLine;

    /// <summary>
    /// Picks a line count of at least 2, then clears the suggestion style and writes the count to
    /// FieldHeight, all in one undo group.
    /// </summary>
    public bool IsMultiLine {
      get {
        return _isMultiLine;
      }
      set {
        if(value != _isMultiLine) {
          if(value) {
            // false out the other 2
            _isMultiLine = value;
            _isSingleLine = false;
            _isSingleLineWithSource = false;

            // Example: _lines 0 and FieldHeight 1 gives 2; _lines 1 and FieldHeight 5 gives 5;
            // _lines 4 is kept as it is.
            if (_lines <= 1) {
              if (_textVariable.FieldHeight <= 1) {
                // default to 2
                _lines = 2;
              } else {
                _lines = _textVariable.FieldHeight;
              }
            }

            using (_textVariable.UndoGroup()) {
              if (_textVariable.AnswerSuggestionStyle != AnswerSuggestionStyle.None) {
                _isUpdatingAnswerSuggestionStyle = true;
                _textVariable.AnswerSuggestionStyle = AnswerSuggestionStyle.None;
                _isUpdatingAnswerSuggestionStyle = false;
              }

              // FieldHeight is written only when it differs, so the change event is raised only
              // when the value changes.
              if (_textVariable.FieldHeight != _lines) {
                _isUpdatingLineHeight = true;
                _textVariable.FieldHeight = _lines;
                _isUpdatingLineHeight = false;
              }
            }
          }
        }
        this.UpdateTextVariableLines();
      }
    }

    // --- Lines ---
    public int _lines;

    /// <summary>
    /// Writes FieldHeight directly and without the guard flag, so the component's change event goes
    /// through the normal mode derivation in component_PropertyChanged.
    /// </summary>
    public int Lines {
      get { return _lines; }
      set {
        _lines = value;
        _textVariable.FieldHeight = value;
      }
    }

    #endregion // Line Properties ---

    /// <summary>
    /// Raises its own notification only when the value actually changes.
    /// </summary>
    public int MaxLength {
      get { return _textVariable.MaxLength; }
      set {
        if(_textVariable.MaxLength != value) {
          _textVariable.MaxLength = value;
          RaisePropertyChanged(nameof(MaxLength));
        }
      }
    }

    // --- Validation ---

    public String Validation {
      // Only changes are written; the Validation notification itself comes from
      // component_PropertyChanged when the component reports the change.
      get { return _textVariable.Validation; }
      set {
        if(this.Validation != value) {
          _textVariable.Validation = value;
          // When the validation changes, we need to re-evaluate whether the "Remove from my input masks" 
          // button should be enabled.
          AddToMyInputMasksCommand?.RaiseCanExecuteChanged();
          RemoveFromMyInputMasksCommand?.RaiseCanExecuteChanged();
        }
      }
    }

    /// <summary>
    /// Compared by reference, so assigning a new sequence with the same items still notifies and
    /// refreshes both commands.
    /// </summary>
    public IEnumerable<String> TextPatterns {
      get { return _textPatterns; }
      private set {
        if(!Object.ReferenceEquals(_textPatterns, value)) {
          _textPatterns = value;
          RaisePropertyChanged(nameof(TextPatterns));
          // When the list of text patterns changes, we need to re-evaluate whether the "Remove from my input masks" 
          // button should be enabled.
          AddToMyInputMasksCommand?.RaiseCanExecuteChanged();
          RemoveFromMyInputMasksCommand?.RaiseCanExecuteChanged();
        }
      }
    }

    private IEnumerable<String> _textPatterns;

    /// <summary>
    /// Localized watermark looked up on every read.
    /// </summary>
    public override String DefaultFormatWatermark {
      get { return s_resourceAccessor.GetLocalizedString("DefaultFormat_Watermark_TX"); }
    }

    //// ------------------ A N S W E R   S U G G E S T I O N   --------


    private String _lastDisplayColumn = "";
    /// <summary>
    /// Snapshots of the variable's source column and source name, taken in InitializeAsync and
    /// after each collection event, so OnVariableChanged can tell which reference changed.
    /// </summary>
    private String _lastAnswerSource = "";

    private String _defaultDisplayColumn = "";
    /// <summary>
    /// Name of the key column, or else the first column, of the current option source; empty when
    /// there is no source.
    /// </summary>
    public String DefaultDisplayColumn {
      get {
        return _defaultDisplayColumn;
      }
      private set {
        if(_defaultDisplayColumn != value) {
          _defaultDisplayColumn = value;
          this.RaisePropertyChanged(nameof(DefaultDisplayColumn));
        }
      }
    }

    private String _displayColumn = "";
    public String DisplayColumn {
      get {
        return _displayColumn;
      }
      set {
        // Exceptions from the update are logged rather than thrown back into the binding.
        SetDisplayColumnInternal(value);
      }
    }

    private void SetDisplayColumnInternal(String value) {
      try {
        SetDisplayColumn(value);
      } catch (Exception ex) {
        Logger.Log.Exception(ex);
      }
    }

    /// <summary>
    /// Public entry point that takes the same path as a view edit: write to the component, rebuild
    /// the list, validate and notify.
    /// </summary>
    public void SetDisplayColumn(String displayColumn) {
      SetDisplayColumnFromView(displayColumn);
    }

    private String _displayColumnErrorMessage = "";
    /// <summary>
    /// Empty when the display column is valid or unset; otherwise one of the DisplayColCol error
    /// strings picked by UpdateDisplayColumnValidationErrors.
    /// </summary>
    public string DisplayColumnErrorMessage {
      get {
        return _displayColumnErrorMessage;
      }
      set {
        if(_displayColumnErrorMessage != value) {
          _displayColumnErrorMessage = value;
          this.RaisePropertyChanged(nameof(DisplayColumnErrorMessage));
        }
      }
    }

    /// <summary>
    /// Help text derived from EnterKeyInsertParagraph; changes to that flag raise this name
    /// instead.
    /// </summary>
    public String MultiParagrahText {
      get {
        return EnterKeyInsertParagraph ? ComponentManagerViewResources.MultiParagraphHelpText : ComponentManagerViewResources.MultiLineHelpText;
      }
    }

    public Boolean EnterKeyInsertParagraph {
      get {
        return _textVariable.EnterKeyInsertParagraph;
      }
      set {
        // Written unconditionally, so each set raises the MultiParagrahText notification.
        _textVariable.EnterKeyInsertParagraph = value;
        RaisePropertyChanged(nameof(MultiParagrahText));
      }
    }

    /// <summary>
    /// Maps the enum to a localized label for the combo box and back; None and Combobox share a
    /// label, so reading None and writing it back stores Combobox.
    /// </summary>
    public String AnswerSuggestionSelectedStyle {
      get {
        return AnswerSuggestionEnumToString(_textVariable.AnswerSuggestionStyle);
      }
      set {
        // The style write is grouped so it is undone as one step.
        using(_textVariable.UndoGroup()) {
          _textVariable.AnswerSuggestionStyle = AnswerSuggestionStringToEnum(value);
          RaisePropertyChanged(nameof(AnswerSuggestionSelectedStyle));
          RaisePropertyChanged(nameof(AnswerSuggestionStyleHelpText));
        }
      }
    }

    /// <summary>
    /// Follows AnswerSuggestionStyle and is re-raised whenever the style changes.
    /// </summary>
    public String AnswerSuggestionStyleHelpText {
      get {
        return GetAnswerSuggestionStyleHelpTest(_textVariable.AnswerSuggestionStyle);
      }
    }


    #endregion

    #region Commands

    /// <summary>
    /// Enabled by FormatInfo according to the current patterns and Validation; on success the
    /// pattern list is reloaded, which re-evaluates both commands.
    /// </summary>
    public DelegateCommand AddToMyInputMasksCommand { get; }

    private bool CanAddToMyInputMasks() {
      return FormatInfo.CanAddToMyInputMasks(_textPatterns, this.Validation);
    }

    private void AddToMyInputMasks() {
      if(FormatInfo.AddToMyInputMasks(_textPatterns, this.Validation))
        UpdateTextPatterns();
    }

    /// <summary>
    /// Mirror of the add command; a successful removal reloads the patterns through
    /// UpdateTextPatterns.
    /// </summary>
    public DelegateCommand RemoveFromMyInputMasksCommand { get; }

    private bool CanRemoveFromMyInputMasks() {
      return FormatInfo.CanRemoveFromMyInputMasks(_textPatterns, this.Validation);
    }

    private void RemoveFromMyInputMasks() {
      if(FormatInfo.RemoveFromMyInputMasks(_textPatterns, this.Validation))
        UpdateTextPatterns();
    }

    #endregion

    /// <summary>
    /// Subscribed in InitializeAsync; exceptions are logged so a failure in this editor does not
    /// escape the collection event.
    /// </summary>
    private void Context_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e) {
      try {
        HandleComponentCollectionChanged(sender, e);
      } catch (Exception ex) {
        Logger.Log.Exception(ex);
      }
    }

    /// <summary>
    /// Internal entry point to the same collection handling, with no exception logging around it.
    /// </summary>
    internal void HandleComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e) {
      this.OnComponentCollectionChanged(sender, e);
    }

    /// <summary>
    /// Publically callable Initialize method.
    /// </summary>
    public override async Task InitializeAsync(Component component) {
      // Set up the basic component properties of the view model
      await base.InitializeAsync(component);

      // The option source is looked up once here and shared by the column list and the default
      // column below.
      var ot = GetOptionSourceFixedTable();

      _lastDisplayColumn = _textVariable == null ? "" : _textVariable.AnswerSuggestionSourceColumn;
      _lastAnswerSource = _textVariable == null ? "" : _textVariable.AnswerSuggestionSourceName;
      // The display column is loaded from the component before the list is built, so the current
      // value is in the list.
      SetDisplayColumnFromComponent();
      this.UpdateColumns(ot);
      // Subscribed only after the display state is set, so collection events see initialized
      // fields.
      Context.ComponentCollectionChanged += Context_ComponentCollectionChanged;
      UpdateDefaultDisplayColumn(ot);
      UpdateValidationErrors();

      UpdateEnterKeyInsertParagraph();
    }

    /// <summary>
    /// Assigns _textVariable and derives the line mode with precedence: any suggestion style wins,
    /// then a height above 1, else single line.
    /// </summary>
    public override async Task UpdateComponentAsync() {
      if (!(Component is TextVariable))
        throw new ArgumentOutOfRangeException();

      _textVariable = (TextVariable)Component;

      if (_textVariable.AnswerSuggestionStyle != AnswerSuggestionStyle.None) {
        // Example: FieldHeight 3 with style Combobox selects single line with source, and that
        // setter writes FieldHeight back to 1.
        this.IsSingleLineWithSource = true;
      } else if (_textVariable.FieldHeight > 1) {
        this.IsMultiLine = true;
      } else {
        this.IsSingleLine = true;
      }

      // Read after the mode setters, which may have rewritten FieldHeight.
      this.Lines = _textVariable.FieldHeight;

      if (OptionSource != null) {
        // The option source view model is pointed at the same variable before the base update
        // runs.
        OptionSource.Variable = this._textVariable;
      }

      await base.UpdateComponentAsync();
    }

    public override void Refresh() {
      base.Refresh();
      // Input masks are reloaded from FormatUtil on every refresh.
      this.UpdateTextPatterns();
    }

    public override FocusedProperty SetFocusedProperty(String propertyName, Object focusData, ExpanderTag tag) {
      switch(propertyName) {
        // These component properties are all edited on the Display tab.
        case "FieldHeight":
        case "MaxLength":
        case "Validation":
        case "AnswerSuggestionSourceColumn":
        case "AnswerSuggestionSourceName":
        case "AnswerSuggestionStyle":
          tag = ExpanderTag.DisplayTab;
          break;

        case "EnterKeyInsertParagraph":
          tag = ExpanderTag.DisplayTab;
          // Sigh. Since this isn't an AskElement property, it has the "Component." prefix.
          propertyName = "Component.EnterKeyInsertParagraph";
          break;
      }

      return base.SetFocusedProperty(propertyName, focusData, tag);
    }

    /// <summary>
    /// Keeps the view model in step with changes made to the component, then always passes the
    /// event on to the base handler.
    /// </summary>
    protected override void component_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
      switch(e.PropertyName) {
        case "FieldHeight": { // if component has >1 height, update Lines prop
            // In multi-line mode a new height only updates Lines; the break skips the mode
            // derivation.
            if (IsMultiLine && _textVariable.FieldHeight > 1 && Lines != _textVariable.FieldHeight) {
              this.Lines = _textVariable.FieldHeight;
              break;
            }

            // A change not made by the line-mode setters re-derives the mode: height above 1 means
            // multi-line, else the style decides between single line and single line with source.
            if (!_isUpdatingLineHeight) {
              if (_textVariable.FieldHeight > 1) {
                this.IsMultiLine = true;
              } else if (_textVariable.AnswerSuggestionStyle == AnswerSuggestionStyle.None) {
                this.IsSingleLine = true;
              } else {
                this.IsSingleLineWithSource = true;
              }
            } else {
              // During a line-mode setter's own write only the Lines binding is refreshed.
              RaisePropertyChanged(nameof(Lines));
            }
          }
          break;

        case "MaxLength": { // update MaxLength
            RaisePropertyChanged(nameof(MaxLength));
          }
          break;

        case "Validation": { // update Validation
            RaisePropertyChanged(nameof(Validation));
          }
          break;

        case "EnterKeyInsertParagraph": {
            RaisePropertyChanged(nameof(MultiParagrahText));
          }
          break;

        case "AnswerSuggestionSourceName": {
            try {
              // A new source name can make the display column valid or invalid; failures are
              // logged rather than thrown.
              this.UpdateValidationErrors();
            } catch (Exception ex) {
              Logger.Log.Exception(ex);
            }
          }
          break;

        case "AnswerSuggestionSourceColumn": {
            try {
              // Reloads DisplayColumn and the column list from the component; failures are logged.
              this.SetDisplayColumnFromComponent();
            } catch (Exception ex) {
              Logger.Log.Exception(ex);
            }
          }
          break;

        case "AnswerSuggestionStyle": {
            // Answer suggesstion changed Lines or source
            // update UI
            if(!_isUpdatingAnswerSuggestionStyle) {
              if(_textVariable.AnswerSuggestionStyle == AnswerSuggestionStyle.None) {
                if(_textVariable.FieldHeight == 1)
                  this.IsSingleLine = true;
                else
                  this.IsMultiLine = true;
              } else {
                this.IsSingleLineWithSource = true;
              }
            } else {
              this.RaisePropertyChanged(AnswerSuggestionSelectedStyle);
            }
            // Raised in both branches, since the help text follows the style whatever caused the
            // change.
            this.RaisePropertyChanged(nameof(AnswerSuggestionStyleHelpText));
          }
          break;
      }

      base.component_PropertyChanged(sender, e);
    }

    /// <summary>
    /// Maps a component property name to the view model property that shows it; only FieldHeight is
    /// renamed, to Lines.
    /// </summary>
    protected override String GetVMPropertyFromComponentProperty(String propertyName) {
      String propName;

      switch(propertyName) {
        // These properties are exposed on this view model with names that don't match
        // the name of the corresponding property on the AskElement.
        case "FieldHeight":
          propName = "Lines";
          break;

        case "MaxLength":
          propName = "MaxLength";
          break;

        case "Validation":
          propName = "Validation";
          break;

        default:
          propName = base.GetVMPropertyFromComponentProperty(propertyName);
          break;
      }

      return propName;
    }

    protected override Boolean GetIsRegDialogWidthFull() {
      // Both an explicit full width and the default width count as full.
      return (Variable.FieldWidth == FieldWidth.Full || Variable.FieldWidth == FieldWidth.Default);
    }

    protected override CompMask GetVariableFormatCompMask() {
      return CompMask.M_TEXT_FORMAT;
    }

    #region Validation - Possible failure messages

    
    /// <summary>
    /// Looks up the option source and checks the display column against it; does nothing when there
    /// is no Variable.
    /// </summary>
    private void UpdateValidationErrors() {
      if(Variable != null) {
        Component ansSrc = this.GetOptionSourceComponent();
        UpdateDisplayColumnValidationErrors(ansSrc);
      }
    }

    /// <summary>
    /// Works on an effective column: the stored AnswerSuggestionSourceColumn, or when that is
    /// blank, the source's first key column.
    /// </summary>
    private void UpdateDisplayColumnValidationErrors(Component ansSrc) {
      IOptionSourceComponent ot = ansSrc as IOptionSourceComponent;
      String displayColumn = _textVariable.AnswerSuggestionSourceColumn;

      if(String.IsNullOrWhiteSpace(displayColumn)) {
        // A negative FirstKeyIndex, or no option source, leaves the effective column empty.
        displayColumn = ot == null || ot.FirstKeyIndex < 0 ? String.Empty : ot.GetLocalName(ot.FirstKeyIndex);
      }

      if(String.IsNullOrEmpty(displayColumn)) {
        // No display column. No problem.
        DisplayColumnErrorMessage = String.Empty;
        return;
      } else {
        // make sure ot is not empty
        if(ot == null) {
          if(String.IsNullOrEmpty(_textVariable.AnswerSuggestionSourceName))
            DisplayColumnErrorMessage = ComponentManagerViewResources.DisplayColError_NoOptionSource;
          else
            DisplayColumnErrorMessage = ComponentManagerViewResources.DisplayColError_ColumnDoesNotExist;

          return;
        } else {
          // Existence is checked before type, so a missing column never reports the text-type
          // error.
          if(!AnswerSourceContainsColumn(ot, displayColumn)) {
            DisplayColumnErrorMessage = ComponentManagerViewResources.DisplayColError_ColumnDoesNotExist;
            return;
          } else if(!AnswerSourceIsOfTypeText(ot, displayColumn)) {
            DisplayColumnErrorMessage = ComponentManagerViewResources.DisplayColError_ColumnOfTypeText;
            return;
          } else {
            DisplayColumnErrorMessage = "";
          }
        }
      }
    }

    /// <summary>
    /// Dialogs are matched by item name and records by field name; both comparisons are exact and
    /// case-sensitive.
    /// </summary>
    private Boolean AnswerSourceContainsColumn(IOptionSourceComponent ot, String displayColumn) {
      if (ot == null)
        return false;

      Dialog dialog = ot as Dialog;
      if (dialog != null)
        return dialog.Items.Any(i => i.Name == displayColumn);

      IRecordComponent rc = ot as IRecordComponent;
      return rc.Fields.Any(f => f.Name == displayColumn);
    }

    /// <summary>
    /// Only dialog items of type TextVariable and record fields of type Text count; a missing item
    /// returns false.
    /// </summary>
    private Boolean AnswerSourceIsOfTypeText(IOptionSourceComponent ot, String displayColumn) {
      if(ot == null)
        return false;

      Dialog dialog = ot as Dialog;

      if(dialog != null) {
        // The item is looked up through GetDialogItems with the repository context, the same
        // source GetFixedTableColumns uses to build the list.
        IDialogItem di = dialog.GetDialogItems(this.Context).FirstOrDefault(i => i.Name == displayColumn);

        if (di == null)
          return false;

        return di.Type == DialogItemType.TextVariable;
      }

      IRecordComponent rc = ot as IRecordComponent;

      if(rc != null) {
        RecordFieldDef field = rc.Fields.FirstOrDefault(i => i.Name == displayColumn);

        if(field == null)
          return false;

        return field.Type == ValType.Text;
      }

      return false;
    }



    #endregion

    #region Change functions

    /// <summary>
    /// Dispatches on the action, then re-snapshots the references and reloads the display column if
    /// the variable's column no longer matches DisplayColumn.
    /// </summary>
    private void OnComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e) {
      if(e.Action == ComponentCollectionChangedAction.Update) {
        OnComponentChanged(e.Item.Name);
      } else if(e.Action == ComponentCollectionChangedAction.Add) {
        OnComponentAdded(e.Item);
      } else if(e.Action == ComponentCollectionChangedAction.Remove) {
        OnComponentRemoved(e.Item.Name);
      }

      // The snapshots are taken after the handlers run, so OnVariableChanged compares against the
      // values from the previous event.
      _lastDisplayColumn = _textVariable == null ? "" : _textVariable.AnswerSuggestionSourceColumn;
      _lastAnswerSource = _textVariable == null ? "" : _textVariable.AnswerSuggestionSourceName;

      if(_lastDisplayColumn != this.DisplayColumn)
        OnDisplayColumnReferenceChanged();
    }

    private void OnComponentChanged(String changedCmpName) {
      // The option source match is tested first, so a change to the source refreshes columns even
      // when it shares the variable's name.
      if(_textVariable != null && changedCmpName == _textVariable.AnswerSuggestionSourceName) {
        this.OnOptionSourceComponentChanged();
      } else if(_textVariable != null && changedCmpName == _textVariable.Name) {
        OnVariableChanged();
      }
    }

    /// <summary>
    /// Rebuilds the column list, the error message and the default column from a fresh lookup of
    /// the source.
    /// </summary>
    private void OnOptionSourceComponentChanged() {
      var selOt = this.GetOptionSourceFixedTable();
      this.UpdateColumns(selOt);
      UpdateValidationErrors();
      UpdateDefaultDisplayColumn(selOt);
    }

    private void OnComponentAdded(Component addedCmp) {
      // Additions of this variable itself are ignored here.
      if(addedCmp.Name != _textVariable.Name) {
        this.OnAddedOtherComponent(addedCmp);
      }
    }

    private void OnAddedThisVariable() {
      var selOt = this.GetOptionSourceFixedTable();
      this.UpdateColumns(selOt);
      UpdateValidationErrors();
    }

    /// <summary>
    /// Only an added component that is the named option source refreshes columns and the default,
    /// but validation runs for any addition, since the added component may resolve the source name.
    /// </summary>
    private void OnAddedOtherComponent(Component addedCmp) {
      if(addedCmp.Name == _textVariable.AnswerSuggestionSourceName) {
        var selOt = this.GetOptionSourceFixedTable();
        this.UpdateColumns(selOt);
        UpdateDefaultDisplayColumn(selOt);
      }

      UpdateValidationErrors();
    }

    /// <summary>
    /// selOt is filled only when the removed component is the option source; otherwise null is
    /// passed on, which CalcDefaultDisplayColumn turns into an empty string.
    /// </summary>
    private void OnComponentRemoved(String removedCmpName) {
      var selOt = default(IOptionSourceComponent);

      if(_textVariable != null && removedCmpName == _textVariable.AnswerSuggestionSourceName) {
        selOt = this.GetOptionSourceFixedTable();
        this.UpdateColumns(selOt);
      }

      UpdateDefaultDisplayColumn(selOt);
      UpdateValidationErrors();
    }

    /// <summary>
    /// Each reference is compared with its snapshot, so only the part that changed is reloaded.
    /// </summary>
    private void OnVariableChanged() {
      if(_textVariable.AnswerSuggestionSourceName != _lastAnswerSource)
        this.OnOptionSourceReferenceChanged();


      if(_textVariable.AnswerSuggestionSourceColumn != _lastDisplayColumn)
        this.OnDisplayColumnReferenceChanged();
    }

    private void OnOptionSourceReferenceChanged() {
      // Clearing the reference to the option source
      if (_textVariable.AnswerSuggestionSourceName == null) {
        return;
      }

      var selOt = this.GetOptionSourceFixedTable();
      this.UpdateColumns(selOt);
      this.UpdateDefaultDisplayColumn(selOt);
      UpdateValidationErrors();
    }

    /// <summary>
    /// With no selection and no source columns the list is emptied; otherwise it is synchronized
    /// with the selected column passed along.
    /// </summary>
    private void UpdateColumns(IOptionSourceComponent ot) {
      var selCol = this.GetSelectedDisplayColumn();
      var cols = this.BuildColumnListToDisplay(ot);

      if (selCol == "" && cols.Count == 0) {
        DisplayColumns.Clear();
        return;
      }

      ListSynchronizer.Copy(cols, DisplayColumns, selCol);
    }

    private void OnDisplayColumnReferenceChanged() {
      this.SetDisplayColumnFromComponent();
      var selOt = this.GetOptionSourceFixedTable();
      this.UpdateColumns(selOt);
      this.UpdateValidationErrors();
    }

    /// <summary>
    /// Builds text-typed source columns, puts a selected column that is not among them first, and
    /// prefixes a blank entry whenever the list is non-empty.
    /// </summary>
    private IList<String> BuildColumnListToDisplay(IOptionSourceComponent ot) {

      var cols = new List<String>();
      this.GetFixedTableColumns(ot, cols);

      var sel = this.GetSelectedDisplayColumn();

      // Example: source columns Name and City with selection Code gives "", Code, Name, City;
      // selection Name gives "", Name, City.
      if(!String.IsNullOrEmpty(sel) && !cols.Contains(sel))
        cols.Insert(0, sel);

      if(cols.Count > 0)
        cols.Insert(0, "");

      return cols;
    }

    private String GetSelectedDisplayColumn() {
      if(_textVariable == null)
        return "";

      return _textVariable.AnswerSuggestionSourceColumn;
    }

    /// <summary>
    /// Appends names only; a dialog is tried before a record, and a source that is neither adds
    /// nothing.
    /// </summary>
    private void GetFixedTableColumns(IOptionSourceComponent ot,
                                      IList<String> columns) {
      if(ot != null) {
        Dialog dialog = ot as Dialog;

        if(dialog != null) {
          IEnumerable<IDialogItem> dis = dialog.GetDialogItems(Context);

          foreach(IDialogItem di in dis) {
            if(di.Type == DialogItemType.TextVariable)
              columns.Add(di.Name);
          }
        } else {
          IRecordComponent rc = ot as IRecordComponent;

          if(rc != null) {
            foreach(RecordFieldDef fd in rc.Fields) {
              if(fd.Type == ValType.Text)
                columns.Add(fd.Name);
            }
          }
        }
      }
    }

    private Boolean AreComponentStringsEquivalent(String s1, String s2) {
      return CmpUtil.AreComponentStringsEquivalent(s1, s2);
    }

    /// <summary>
    /// Only a real change writes the component, rebuilds the list, validates against the same
    /// source lookup and notifies.
    /// </summary>
    private void SetDisplayColumnFromView(String value) {
      if(_displayColumn != value) {
        _displayColumn = value;
        _textVariable.AnswerSuggestionSourceColumn = value;
        var cmp = this.GetOptionSourceFixedTable();
        this.UpdateColumns(cmp);
        // if there was a change check for validation errors
        UpdateDisplayColumnValidationErrors(cmp as Component);
        this.RaisePropertyChanged(nameof(DisplayColumn));
      }
    }

    /// <summary>
    /// A null column is treated as empty; nothing happens when DisplayColumn already matches.
    /// </summary>
    private void SetDisplayColumnFromComponent() {
      String s = _textVariable?.AnswerSuggestionSourceColumn;
      if (s == null) {
        s = "";
      }

      if (_displayColumn != s) {
        var cmp = this.GetOptionSourceFixedTable();
        // The list is extended with the new value before DisplayColumn changes, so it already
        // holds that value when the change is announced; UpdateColumns then settles the list.
        UpdateColumnsWithAdditionalItem(cmp, s);
        _displayColumn = s;
        this.RaisePropertyChanged(nameof(DisplayColumn));
        UpdateColumns(cmp);
      }
    }

    private IOptionSourceComponent GetOptionSourceFixedTable() {
      return this.GetOptionSourceComponent() as IOptionSourceComponent;
    }

    /// <summary>
    /// Returns null for a missing variable, an empty source name, no query result or no exact name
    /// match.
    /// </summary>
    private Component GetOptionSourceComponent() {
      if(_textVariable != null &&
         !String.IsNullOrEmpty(_textVariable.AnswerSuggestionSourceName)) {
        IQueryResult<IComponentDescriptor> result = Context.QueryComponents(_textVariable.AnswerSuggestionSourceName);

        if(result != null) {
          // The query result is filtered again by exact name, so only a component with exactly
          // that name is used.
          IComponentDescriptor d = result.Items.Where(i => i.Name == _textVariable.AnswerSuggestionSourceName).FirstOrDefault();

          if(d != null)
            return d.GetComponent(true);
        }
      }

      return null;
    }

    /// <summary>
    /// Same list as BuildColumnListToDisplay, with additionalItem appended at the end when it is
    /// missing.
    /// </summary>
    private void UpdateColumnsWithAdditionalItem(IOptionSourceComponent ot,
                                                 String additionalItem) {
      var cols = BuildColumnListToDisplay(ot);
      if(!cols.Contains(additionalItem))
        cols.Add(additionalItem);

      ListSynchronizer.Copy(cols, DisplayColumns, DisplayColumn);
    }

    #endregion

    #region Format-related functions

    private void UpdateTextPatterns() {
      this.TextPatterns = this.GetTextPatterns();
    }

    private IEnumerable<String> GetTextPatterns() {
      // Patterns come from the user's saved input masks, so the add and remove commands change
      // what this returns.
      return FormatUtil.GetUserInputMasks();
    }

    #endregion

    #region Default display response

    private void UpdateDefaultDisplayColumn(IOptionSourceComponent optionSource) {
      this.DefaultDisplayColumn = CalcDefaultDisplayColumn(optionSource);
    }

    /// <summary>
    /// Prefers the first key item, then the first item, then an empty string; example: key field
    /// City among Name and City gives City, and with no key field Name.
    /// </summary>
    private String CalcDefaultDisplayColumn(IOptionSourceComponent optionSource) {
      if(optionSource != null) {
        Dialog dialog = optionSource as Dialog;

        if(dialog != null) {
          DialogItemInfo di = (from item in dialog.Items
                               where item.IsKey
                               select item).FirstOrDefault();

          if(di != null) {
            return di.Name;
          } else if(dialog.Items.Count > 0) {
            return dialog.Items[0].Name;
          }
        } else {
          IRecordComponent record = optionSource as IRecordComponent;

          if(record != null) {
            RecordFieldDef field = (from item in record.Fields
                                    where item.IsKey
                                    select item).FirstOrDefault();

            if(field != null) {
              return field.Name;
            } else if(record.Fields.Count > 0) {
              return record.Fields[0].Name;
            }
          }
        }
      }

      return string.Empty;
    }

    #endregion

    #region enter key defaults

    private void UpdateEnterKeyInsertParagraph() {
      // Writes the component's own value back through the setter just to raise the
      // MultiParagrahText notification.
      this.EnterKeyInsertParagraph = _textVariable.EnterKeyInsertParagraph;
    }

    #endregion

    #region Answer Suggestion

    private static ObservableCollection<String> GenerateAnswerSuggestionStyleEnumList() {
      var all = new List<String>();

      foreach(AnswerSuggestionStyle item in Enum.GetValues(typeof(AnswerSuggestionStyle))) {
        all.Add(AnswerSuggestionEnumToString(item));
      }

      // None and Combobox share a label, so Distinct leaves one entry per label.
      return new ObservableCollection<String>(all.Distinct());
    }

    private static String AnswerSuggestionEnumToString(AnswerSuggestionStyle item) {
      switch (item) {
        case AnswerSuggestionStyle.Combobox: {
            return ComponentManagerViewResources.TextVariable_AnswerSuggestionDropDown;
          }
        case AnswerSuggestionStyle.RadioButtons: {
            return ComponentManagerViewResources.TextVariable_AnswerSuggestionSingle;
          }
        case AnswerSuggestionStyle.RadioButtonGrid: {
            return ComponentManagerViewResources.TextVariable_AnswerSuggestionMulti;
          }
        case AnswerSuggestionStyle.None:
        default: {
            return ComponentManagerViewResources.TextVariable_AnswerSuggestionDropDown;
          }
      }
    }

    /// <summary>
    /// Matches the localized labels exactly; any other string, including null, maps to None.
    /// </summary>
    private AnswerSuggestionStyle AnswerSuggestionStringToEnum(String item) {
      if (ComponentManagerViewResources.TextVariable_AnswerSuggestionDropDown == item) {
        return AnswerSuggestionStyle.Combobox;
      }

      if (ComponentManagerViewResources.TextVariable_AnswerSuggestionSingle == item) {
        return AnswerSuggestionStyle.RadioButtons;
      }

      if (ComponentManagerViewResources.TextVariable_AnswerSuggestionMulti == item) {
        return AnswerSuggestionStyle.RadioButtonGrid;
      }

      return AnswerSuggestionStyle.None;
    }

    /// <summary>
    /// The help text for None is the drop-down text, matching the shared label.
    /// </summary>
    private String GetAnswerSuggestionStyleHelpTest(AnswerSuggestionStyle item) {
      String returnString = String.Empty;
      switch (item) {
        case AnswerSuggestionStyle.Combobox: {
            return ComponentManagerViewResources.TextVariable_AnswerSuggestionStyleDropDown;
          }
        case AnswerSuggestionStyle.RadioButtons: {
            return ComponentManagerViewResources.TextVariable_AnswerSuggestionStyleSingle;
          }
        case AnswerSuggestionStyle.RadioButtonGrid: {
            return ComponentManagerViewResources.TextVariable_AnswerSuggestionStyleMulti;
          }
        case AnswerSuggestionStyle.None:
        default: {
            return ComponentManagerViewResources.TextVariable_AnswerSuggestionStyleDropDown;
          }
      }
    }

    /// <summary>
    /// Refreshes every binding that depends on the line mode, since one setter changes several
    /// flags and the style.
    /// </summary>
    private void UpdateTextVariableLines() {
      this.RaisePropertyChanged(nameof(IsSingleLine));
      this.RaisePropertyChanged(nameof(IsMultiLine));
      this.RaisePropertyChanged(nameof(IsSingleLineWithSource));
      this.RaisePropertyChanged(nameof(AnswerSuggestionSelectedStyle));
    }

    #endregion

    /// <summary>
    /// The option source view model is disposed only on an explicit dispose that has not already
    /// run; the base dispose always follows.
    /// </summary>
    protected override void Dispose(Boolean disposing) {
      if(disposing && !_disposed) {
        OptionSource?.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
