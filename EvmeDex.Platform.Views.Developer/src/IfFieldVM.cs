/*
 * Edits and inserts a conditional (IF) region. It combines an if-field specification, a comparison
 * editor and a composite expression editor into one condition, and decides whether the Insert
 * control is shown and enabled. Inserting first validates the expression and checks it can be
 * inserted, then creates any missing components, which only happens for variable-type conditions.
 * It then inserts an IF field paired with an end-if field inside one undo group. The event
 * subscriptions made in the constructor keep InsertCommand and IsInsertVisible current as the
 * spec, the expression editor, the two choice properties and the selection change.
 * UnSubscribeFromEvents detaches exactly those handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
    public class IfFieldVM : AdvancedFieldEditorLeafVM
    {
        /// <summary>
        /// The static ParentFieldType property exposes this value, so callers can read the region
        /// type without an instance.
        /// </summary>
        private static readonly TopFieldType s_parentFieldType = TopFieldType.ConditionalRegion;

        public IfFieldVM(
            ISelectionMonitor selectionMonitor,
            IUserNotification userNotification,
            IFieldCreator fieldCreator,
            IIfFieldSpecification ifFieldSpec,
            IFieldEditorTemplateModel model,
            IComparisonEditorVM comparisonEditorVM,
            ICompositeExpressionEditorVM expressionEditorVM,
            IAdvancedCommonFieldPropsVM commonFieldProps,
            IFieldProperty<ExpressionValueFieldType> ifConditionType,
            IFieldProperty<CompType> variableType,
            IInstructionInserter instructionInserter,
            IFieldSuggester fieldSuggester,
            IEventAggregator eventAggregator
        ) : base(commonFieldProps, userNotification, eventAggregator)
        {
            SelectionMonitor = selectionMonitor;

            _ifFieldSpec = ifFieldSpec;
            _model = model;
            _fieldCreator = fieldCreator;

            _comparisonEditorVM = comparisonEditorVM;
            ExpressionEditorVM = expressionEditorVM;

            IfConditionType = ifConditionType;

            _variableType = variableType;
            _instructionInserter = instructionInserter;
            _fieldSuggester = fieldSuggester;

            // Must stay last: the subscriptions dereference _ifFieldSpec, ExpressionEditorVM,
            // IfConditionType, _variableType and SelectionMonitor, so all of them have to be
            // assigned first.
            SubscribeToEvents();
        }

        #region public properties

        public static TopFieldType ParentFieldType => s_parentFieldType;

        public ISelectionMonitor SelectionMonitor { get; private set; }

        public ICompositeExpressionEditorVM ExpressionEditorVM { get; private set; }

        public IIfFieldSpecification IfFieldSpec
        {
            get => _ifFieldSpec;
            set
            {
                _ifFieldSpec = value;
                RaisePropertyChanged(nameof(IfFieldSpec));
            }
        }

        public bool IsInsertVisible
        {
            get
            {
                // Insert is hidden while the selection is inside a field or no condition type is
                // chosen. For a variable-type condition, the variable type must also be chosen.
                // Example: the selection is outside any field and a variable type is chosen as the
                // condition, but _variableType has no choice, so the result is false.
                bool isVisible = !SelectionMonitor.IsSelectionInField && IfConditionType.HasChoice;
                if (isVisible && IfFieldSpecification.IsVariableType(IfConditionType.ResolvedChoice))
                {
                    isVisible = _variableType.HasChoice;
                }
                return isVisible;
            }
        }

        public IFieldProperty<ExpressionValueFieldType> IfConditionType
        {
            get => _ifConditionType;
            set { _ifConditionType = value; }
        }

        #endregion

        #region public methods

        public override void Update()
        {
            // This view model gets its fields from child view models of this thing.
        }

        public override void OnLoadedPropertiesFromField(Field field)
        {
            // Rebuilds the spec's conditional-region decision tree from the field that was just
            // loaded, so the editor reflects that field's condition.
            _fieldSuggester.UpdateConditionalRegionDecisionTree(IfFieldSpec, field);
        }

        public bool IsIfFieldVariableSelected
        {
            // True for every resolved condition type except none. It is refreshed by the
            // condition-type handler below.
            get { return _ifConditionType.ResolvedChoice != ExpressionValueFieldType.none; }
        }
        #endregion


        #region protected methods

        protected override async Task ExecuteInsert()
        {
            ExpressionEditorVM.Validate();

            // When the spec reports the expression as not insertable, its message is shown to the
            // user and nothing is created or inserted.
            if (!FilterBadComponentName())
            {
                return;  // early if errors from tokens exist
            }

            // Awaited before insertion, so the field is inserted only after component creation
            // completes. An exception here propagates and the field is not inserted.
            await CreateMissingComponents();

            InsertIfField();
        }

        #endregion

        #region private methods

        private bool FilterBadComponentName()
        {
            // The out message is used only when the result is false.
            bool isExpressionInsertable = _ifFieldSpec.IsExpressionInsertable(out string msg);

            if (!isExpressionInsertable)
            {
                _userNotification.RaiseNotificationRequest(FieldEditorLocResources.FieldEditorMessageTitle, msg);
            }

            return isExpressionInsertable;

        }

        private void InsertIfField()
        {
            // The try/finally pairs each Begin with its End, so the undo group and the
            // programmatic selection change are closed even if creating or inserting throws. They
            // are closed in the reverse order of opening.
            try
            {
                _model.BeginProgSelChange();
                _model.BeginUndoGroup("Insert IF block.");

                var field = _fieldCreator.CreateField(_model.NewFieldId());
                // The end-if marker gets its own fresh id from the model, separate from the IF
                // field's id.
                var endIfField = new EndIfField(_model.NewFieldId()) { PreserveEmptyParagraph = false };

                // Both fields go in as a pair, so the region always has its IF and its end-if
                // together.
                _instructionInserter.InsertPairedFields(field, endIfField);

                _model.SetFocusToDoc();
            }
            finally
            {
                _model.EndUndoGroup();
                _model.EndProgSelChange();
            }
        }

        private async Task CreateMissingComponents()    // create components from expression text
        {
            // Only variable-type conditions use the comparison editor, so the other condition
            // types create nothing here.
            if (IfFieldSpecification.IsVariableType(IfConditionType.ResolvedChoice))
            {
                await _comparisonEditorVM.CreateMissingComponents();
            }

        }

        protected override bool CanExecuteInsert()
        {
            // Both parts must hold. The handlers below call RaiseCanExecuteChanged whenever either
            // part may have changed, so the command re-checks this.
            return _ifFieldSpec.HasCompleteCondition && ExpressionEditorVM.HasNoErrors;
        }

        public override void PersistField(Field field)
        {
            try
            {
                // A failure while saving the decision tree or updating the field text is reported
                // to the user instead of propagating. The undo group still ends in the finally
                // block.
                _model.BeginUndoGroup("Update conditional field(s).");
                _fieldCreator.SaveDecisionTreeToField(field);
                _model.UpdateFieldText(field);
            }
            catch (Exception ex)
            {
                _userNotification.RaiseNotificationRequestOfException(ex);
            }
            finally
            {
                _model.EndUndoGroup();
            }
        }

        public override void UnSubscribeFromEvents()
        {
            // Removes exactly the handlers added in SubscribeToEvents. Any handler left attached
            // keeps this view model reachable from its source and still reacting to it.
            _ifFieldSpec.HasCompleteConditionChanged -= _ifFieldSpec_HasCompleteConditionChanged;

            ExpressionEditorVM.OnHasErrorUpdated -= ExpressionEditorVM_OnHasErrorUpdated;
            ExpressionEditorVM.IsValidationPendingChanged -= ExpressionEditorVM_IsValidationPendingChanged;

            IfConditionType.RemoveResolvedChoiceChangedHandler(_ifConditionType_OnResolvedChoiceChanged);
            _variableType.RemoveResolvedChoiceChangedHandler(_variableType_OnResolvedChoiceChanged);

            SelectionMonitor.IsSelectionInFieldChanged -= SelectionMonitor_IsSelectionInFieldChanged;
        }

        public override void SubscribeToEvents()
        {
            _ifFieldSpec.HasCompleteConditionChanged += _ifFieldSpec_HasCompleteConditionChanged;

            ExpressionEditorVM.OnHasErrorUpdated += ExpressionEditorVM_OnHasErrorUpdated;
            ExpressionEditorVM.IsValidationPendingChanged += ExpressionEditorVM_IsValidationPendingChanged;

            IfConditionType.AddResolvedChoiceChangedHandler(_ifConditionType_OnResolvedChoiceChanged);
            _variableType.AddResolvedChoiceChangedHandler(_variableType_OnResolvedChoiceChanged);

            SelectionMonitor.IsSelectionInFieldChanged += SelectionMonitor_IsSelectionInFieldChanged;
        }

        #endregion

        #region event handlers

        private void ExpressionEditorVM_IsValidationPendingChanged(object sender, EventArgs e)
        {
            // Pending validation can change HasNoErrors, so the Insert command re-checks
            // CanExecuteInsert.
            InsertCommand.RaiseCanExecuteChanged();
        }

        private void _ifFieldSpec_HasCompleteConditionChanged(object sender, EventArgs e)
        {
            // A change in condition completeness affects CanExecuteInsert.
            InsertCommand.RaiseCanExecuteChanged();
        }

        private void ExpressionEditorVM_OnHasErrorUpdated(object sender, EventArgs e)
        {
            // The error update may be raised off the UI thread's normal flow, so the command
            // refresh is marshalled through the UI dispatcher captured when this view model was built.
            _uiDispatcher.Invoke(new Action(() => { InsertCommand.RaiseCanExecuteChanged(); }));
        }

        // when either IfConditionType or VariableType choice changes -> update Insert control enabled and visible properties
        private void _ifConditionType_OnResolvedChoiceChanged(object sender, EventArgs args)
        {
            // The condition type feeds both IsInsertVisible and IsIfFieldVariableSelected, so both
            // are raised.
            RaisePropertyChanged(nameof(IsInsertVisible));
            RaisePropertyChanged(nameof(IsIfFieldVariableSelected));
        }

        private void _variableType_OnResolvedChoiceChanged(object sender, EventArgs args)
        {
            // The variable type only affects IsInsertVisible, and only when the condition type is
            // a variable type.
            RaisePropertyChanged(nameof(IsInsertVisible));
        }

        private void SelectionMonitor_IsSelectionInFieldChanged(object sender, EventArgs e)
        {
            // IsInsertVisible is false while the selection is inside a field.
            RaisePropertyChanged(nameof(IsInsertVisible));
        }

        #endregion

        #region private fields
        private IFieldEditorTemplateModel _model;
        private IFieldCreator _fieldCreator;

        private IComparisonEditorVM _comparisonEditorVM;
        private IFieldProperty<ExpressionValueFieldType> _ifConditionType;
        private IFieldSuggester _fieldSuggester;
        private IInstructionInserter _instructionInserter;
        private IFieldProperty<CompType> _variableType;
        private IIfFieldSpecification _ifFieldSpec;
        // Built on the UI thread, as the else-if editor is (there may be no WPF Application, e.g. in the Word add-in).
        private readonly System.Windows.Threading.Dispatcher _uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        #endregion
    }
}
