/*
 * A view model that decides whether a punctuation marker field may be inserted, and inserts one on
 * command. The constructor checks its dependencies and subscribes to resolved-choice changes of
 * the field-type property. The change handler looks the resolved choice up in the static option
 * table and stores the result in IsInsertAllowed. Setting IsInsertAllowed raises property change
 * and makes the insert command re-query CanExecuteInsert. ExecuteInsert builds an empty field with
 * a fresh id, saves its decision tree, and inserts it inside an undo group with a programmatic
 * selection change nested within it. Two static tables back the UI: every marker option, and the
 * insertable subset.
 */
using System;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
  /// <summary>
  /// Leaf view model whose insert enablement is driven by the resolved punctuation marker type and
  /// the CanInsert flag of its option entry.
  /// </summary>
  public class PunctuationMarkerFieldVM : FieldEditorLeafVM
  {
    #region Member Fields

    /// <summary>
    /// Supplies new field ids and the undo-group and programmatic-selection brackets that
    /// ExecuteInsert opens and closes.
    /// </summary>
    private readonly IFieldEditorTemplateModel _model;
    /// <summary>
    /// Places the finished field into the template during ExecuteInsert.
    /// </summary>
    private readonly IInstructionInserter _instructionInserter;
    /// <summary>
    /// Builds the empty field and writes its decision tree before insertion.
    /// </summary>
    private readonly IFieldCreator _fieldCreator;

    /// <summary>
    /// Backing value for IsInsertAllowed; it starts false, so insertion stays disabled until the
    /// first resolved-choice change sets it.
    /// </summary>
    private bool _isInsertAllowed;

    #endregion

    #region Constructors

    /// <summary>
    /// All five of this class's own dependencies are checked before any is stored, so a failed
    /// construction leaves no subscription behind; userNotification and eventAggregator go to the
    /// base constructor unchecked here.
    /// </summary>
    public PunctuationMarkerFieldVM(ISelectionMonitor selectionMonitor,
      IFieldEditorTemplateModel model, IInstructionInserter instructionInserter, IFieldCreator fieldCreator,
      FieldEditor.DataBinding.IFieldProperty<FieldType> punctuationMarkerFieldType, IUserNotification userNotification, IEventAggregator eventAggregator) : base (userNotification, eventAggregator)
    {
      // Each check throws ArgumentNullException naming the offending parameter.
      if (selectionMonitor == null)
      {
        throw new ArgumentNullException("selectionMonitor");
      }

      if (model == null)
      {
        throw new ArgumentNullException("model");
      }

      if (instructionInserter == null)
      {
        throw new ArgumentNullException("instructionInserter");
      }

      if (fieldCreator == null)
      {
        throw new ArgumentNullException("fieldCreator");
      }

      if (punctuationMarkerFieldType == null)
      {
        throw new ArgumentNullException("punctuationMarkerFieldType");
      }

      // Assignments run only after every null check has passed.
      SelectionMonitor = selectionMonitor;
      _model = model;
      _instructionInserter = instructionInserter;
      _fieldCreator = fieldCreator;
      PunctuationMarkerFieldType = punctuationMarkerFieldType;

      // Registers the handler that recomputes IsInsertAllowed; it is not invoked here, so the
      // initial resolved choice has no effect until it next changes.
      PunctuationMarkerFieldType.AddResolvedChoiceChangedHandler(PunctuationMarkerFieldTypeChanged);
    }


    #endregion

    #region Properties

    /// <summary>
    /// Exposed for binding; the class itself never reads it after construction.
    /// </summary>
    public ISelectionMonitor SelectionMonitor { get; }

    /// <summary>
    /// Bound field-type property whose resolved choice alone controls IsInsertAllowed.
    /// </summary>
    public FieldEditor.DataBinding.IFieldProperty<FieldType> PunctuationMarkerFieldType { get; }

    #endregion

    #region IFieldEditorLeafViewModel

    /// <summary>
    /// Enablement flag bound by the view and returned by CanExecuteInsert.
    /// </summary>
    public bool IsInsertAllowed
    {
      get { return _isInsertAllowed; }
      set
      {
        // Equality guard so that repeated identical values raise neither PropertyChanged nor
        // CanExecuteChanged.
        if (value != _isInsertAllowed)
        {
          _isInsertAllowed = value;
          RaisePropertyChanged("IsInsertAllowed");

          // Without this call the command would keep its stale enabled state, because its
          // CanExecute result depends on this flag.
          InsertCommand.RaiseCanExecuteChanged();
        }
      }
    }

    /// <summary>
    /// Runs on each resolved-choice change and reduces the current choice to a single yes or no for
    /// insertion.
    /// </summary>
    private void PunctuationMarkerFieldTypeChanged(
      object sender, System.EventArgs args)
    {
      // The short-circuit means ResolvedChoice is read only when HasResolvedChoice is true. Comma
      // matches an entry with CanInsert true, giving true; Tab matches an entry with CanInsert
      // false, giving false; a type absent from the table matches nothing, giving false.
      IsInsertAllowed = PunctuationMarkerFieldType.HasResolvedChoice
        && AllPunctuationMarkerFieldTypeOptions.Any(
          i => i.Key == PunctuationMarkerFieldType.ResolvedChoice &&
               i.Value.CanInsert == true);
    }

    public override void Update()
    {
      
    }

    #endregion

    #region Abstract Member Implementations

    #region IInsertCommand

    /// <summary>
    /// Lets the insert command ask whether it can run; the answer is the stored flag and is not
    /// recomputed here.
    /// </summary>
    protected override bool CanExecuteInsert()
    {
      return IsInsertAllowed;
    }

    /// <summary>
    /// Runs synchronously and returns an already completed task, so callers awaiting it see any
    /// exception at once.
    /// </summary>
    protected override Task ExecuteInsert()
    {
      // The new id comes from the model, so the field is created before any undo group is open.
      var markerField = _fieldCreator.CreateEmptyField(_model.NewFieldId());

      // The decision tree is written into the field before insertion, so InsertField receives a
      // fully populated field.
      _fieldCreator.SaveDecisionTreeToField(markerField);


      // Groups the insertion into one undo step under this description.
      _model.BeginUndoGroup("Insert marker field.");
      try
      {
        // Marks the following selection movement as programmatic; it is opened inside the undo
        // group and closed before it.
        _model.BeginProgSelChange();
        try
        {
          // If this throws, both finally blocks still close their brackets, the exception
          // propagates, and the log call below is skipped.
          _instructionInserter.InsertField(markerField);

        }
        finally
        {
          // Closed in the inner finally so the programmatic selection bracket always ends before
          // the undo group.
          _model.EndProgSelChange();
        }

      }
      finally
      {
        // Closes the undo group last, matching the order in which the brackets were opened.
        _model.EndUndoGroup();
      }

      // Reached only after a successful insertion; the label is fixed and does not depend on the
      // chosen marker type.
      Logger.Log.FieldInserted("Punctuation Marker");

      // No asynchronous work happens, so a completed task satisfies the base signature.
      return Task.CompletedTask;
    }

    #endregion

    #region IPersistField

    public override void PersistField(Field field)
    {

    }

    #endregion

    #endregion

    /// <summary>
    /// Master table of 22 marker types with their display names, group names, relative image paths
    /// and insertability. Twelve entries, from Period through MergeParagraphReverse, have CanInsert
    /// true; the ten in the Other group have CanInsert false. Adding a duplicate key would make the
    /// Dictionary initializer throw during type initialization, and every later use of the class
    /// would fail. The mutable dictionary is converted once, so the shared static table cannot be
    /// altered afterwards.
    /// </summary>
    public static ImmutableDictionary<FieldType, PunctuationMarkerFieldTypeOptionListBoxItem>
      AllPunctuationMarkerFieldTypeOptions { get; } = new Dictionary<FieldType, PunctuationMarkerFieldTypeOptionListBoxItem>
      {
        {
          FieldType.Period, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.Period,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_Period,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_Period,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_ConditionalPunctuation,
            ImagePath = new Uri("Images/periodmarker.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.Comma, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.Comma,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_Comma,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_Comma,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_ConditionalPunctuation,
            ImagePath = new Uri("Images/commamarker.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.Semicolon, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.Semicolon,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_Semicolon,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_Semicolon,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_ConditionalPunctuation,
            ImagePath = new Uri("Images/semicolonmarker.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.Colon, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.Colon,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_Colon,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_Colon,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_ConditionalPunctuation,
            ImagePath = new Uri("Images/colonmarker.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.Exclamation, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.Exclamation,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_Exclamation,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_Exclamation,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_ConditionalPunctuation,
            ImagePath = new Uri("Images/exclamationmarker.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.QuestionMark, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.QuestionMark,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_QuestionMark,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_QuestionMark,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_ConditionalPunctuation,
            ImagePath = new Uri("Images/questionmarker.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.An, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.An,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_An,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_An,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_ConditionalText,
            ImagePath = new Uri("Images/aanmarker.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.LineBreak, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.LineBreak,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_LineBreak,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_LineBreak,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Breaks,
            ImagePath = new Uri("Images/linebreakmarker.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.NewParagraph, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.NewParagraph,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_NewParagraph,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_NewParagraph,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Breaks,
            ImagePath = new Uri("Images/paragraphbreakmarker.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.PageBreak, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.PageBreak,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_PageBreak,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_PageBreak,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Breaks,
            ImagePath = new Uri("Images/pagebreakmarker.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.MergeParagraph, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.MergeParagraph,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_MergeParagraph,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_MergeParagraph,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Breaks,
            ImagePath = new Uri("Images/mergeparagraph.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.MergeParagraphReverse, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.MergeParagraphReverse,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_MergeParagraphReverse,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_MergeParagraphReverse,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Breaks,
            ImagePath = new Uri("Images/mergeparagraphreverse.png", UriKind.Relative),
            CanInsert = true
          }
        },
        {
          FieldType.LeftApost, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.LeftApost,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_LeftApost,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_LeftApost,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Other,
            ImagePath = new Uri("Images/openingsinglequote.png", UriKind.Relative),
            CanInsert = false
          }
        },
        {
          FieldType.RightApost, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.RightApost,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_RightApost,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_RightApost,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Other,
            ImagePath = new Uri("Images/closingsinglequote.png", UriKind.Relative),
            CanInsert = false
          }

        },
        {
          FieldType.LeftQuote, new PunctuationMarkerFieldTypeOptionListBoxItem()
          {
            Option = FieldType.LeftQuote,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_LeftQuote,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_LeftQuote,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Other,
            ImagePath = new Uri("Images/openingdoublequote.png", UriKind.Relative),
            CanInsert = false
          }
        },
        {

          FieldType.RightQuote, new PunctuationMarkerFieldTypeOptionListBoxItem()
          {
            Option = FieldType.RightQuote,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_RightQuote,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_RightQuote,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Other,
            ImagePath = new Uri("Images/closingdoublequote.png", UriKind.Relative),
            CanInsert = false
          }
        },
        {
          FieldType.Pilcrow, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.Pilcrow,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_Pilcrow,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_Pilcrow,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Other,
            ImagePath = new Uri("Images/pilcrowmarker.png", UriKind.Relative),
            CanInsert = false
          }

        },
        { FieldType.SectionChar, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.SectionChar,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_SectionChar,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_SectionChar,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Other,
            ImagePath = new Uri("Images/sectionmarker.png", UriKind.Relative),
            CanInsert = false
          }
        },
        {
          FieldType.Tab, new PunctuationMarkerFieldTypeOptionListBoxItem()
          {
            Option = FieldType.Tab,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_Tab,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_Tab,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Other,
            ImagePath = new Uri("Images/tabmarker.png", UriKind.Relative),
            CanInsert = false
          }
        },
        {
          FieldType.NonBreakSpace, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.NonBreakSpace,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_NonBreakSpace,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_NonBreakSpace,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Other,
            ImagePath = new Uri("Images/nonbreakingspace.png", UriKind.Relative),
            CanInsert = false
          }
        },
        {
          FieldType.NonBreakHyphen, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.NonBreakHyphen,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_NonBreakHyphen,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_NonBreakHyphen,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Other,
            ImagePath = new Uri("Images/nonbreakinghyphen.png", UriKind.Relative),
            CanInsert = false
          }
        },
        {
          FieldType.OptionalHyphen, new PunctuationMarkerFieldTypeOptionListBoxItem
          {
            Option = FieldType.OptionalHyphen,
            ItemName = FieldEditorLocResources.PunctuationMarkerFieldTypeTitle_OptionalHyphen,
            ItemAltName = FieldEditorLocResources.PunctuationMarkerFieldTypeAltTitle_OptionalHyphen,
            GroupName = FieldEditorLocResources.PunctuationMarkerFieldTypeGroup_Other,
            ImagePath = new Uri("Images/optionalhyphen.png", UriKind.Relative),
            CanInsert = false
          }
        }
      }.ToImmutableDictionary();

    /// <summary>
    /// Static initializers run in declaration order, so this list must stay below the dictionary it
    /// filters. With the table above, it holds the 12 insertable entries, ordered by the immutable
    /// dictionary's enumeration rather than by the order written above.
    /// </summary>
    public static List<PunctuationMarkerFieldTypeOptionListBoxItem> PunctuationMarkerFieldTypeOptions { get; } = AllPunctuationMarkerFieldTypeOptions.Values.Where(i => i.CanInsert == true).ToList();
  }
}
