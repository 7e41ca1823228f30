/*
 * View model for the list separator marker, which inserts a new marker built from the current
 * decision tree and writes edits back to an existing one. PersistField updates a list punctuation
 * delimiter marker in place and replaces any other field with a newly built one. Insertion is
 * gated only by IsNewFieldAllowed. IsInsertVisible is true only while the selection is outside any
 * field, and it is re-announced whenever the selection monitor reports a change.
 */
using System;
using System.Threading.Tasks;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using Prism.Events;
using Logger = EvmeDex.Platform.Logging.Logger;

namespace EvmeDex.Platform.Views.Developer
{
    public class ListSeparatorMarkerFieldVM : FieldEditorLeafVM
    {
        #region fields

        private readonly IFieldEditorTemplateModel _model;
        private readonly IInstructionInserter _instructionInserter;
        private readonly IFieldCreator _fieldCreator;

        /// <summary>
        /// Starts true, and it is the only condition CanExecuteInsert checks.
        /// </summary>
        private bool _isNewFieldAllowed;

        #endregion

        #region constructors

        public ListSeparatorMarkerFieldVM(IFieldEditorTemplateModel model, IInstructionInserter instructionInserter,
            IFieldCreator fieldCreator, ISelectionMonitor selectionMonitor, IUserNotification exceptionNotification, IEventAggregator eventAggregator)
            : base(exceptionNotification, eventAggregator)
        {
            if (model == null) { throw new ArgumentNullException("model"); }
            if (instructionInserter == null) { throw new ArgumentNullException("instructionInserter"); }
            if (fieldCreator == null) { throw new ArgumentNullException("fieldCreator"); }
            if (selectionMonitor == null) { throw new ArgumentNullException("selectionMonitor"); }
            // Initialize fields.
            _model = model;
            _instructionInserter = instructionInserter;
            _fieldCreator = fieldCreator;
            SelectionMonitor = selectionMonitor;
            _isNewFieldAllowed = true;
            // IsInsertVisible has no stored value, so its change notice has to be raised from the
            // monitor's event.
            SelectionMonitor.IsSelectionInFieldChanged += (s, e) => { RaisePropertyChanged(nameof(IsInsertVisible)); };
        }

        #endregion

        #region properties

        public bool IsNewFieldAllowed
        {
            get { return _isNewFieldAllowed; }
            set
            {
                // Unlike the flags in other leaf view models, this setter notifies even when the
                // value is unchanged, and it also re-queries InsertCommand.
                _isNewFieldAllowed = value;
                RaisePropertyChanged(nameof(IsNewFieldAllowed));
                RaisePropertyChanged(nameof(CanExecuteInsert));
                InsertCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool IsInsertVisible
        {
            get { return !SelectionMonitor.IsSelectionInField; }
        }

        public static TopFieldType ParentFieldType
        {
            get { return TopFieldType.ListSeparatorMarker; }
        }

        public ISelectionMonitor SelectionMonitor { get; }

        #endregion

        #region methods

        public override void PersistField(Field field)
        {
            try
            {
                _model.BeginUndoGroup("Update EvmeDex List Separator block.");
                // Only a MarkerField already of type ListPunctuationDelimiter is updated in place.
                // Any other field is swapped, within the same undo group, for a new empty field
                // carrying the decision tree.
                if (field is MarkerField && field.FieldType == FieldType.ListPunctuationDelimiter)
                {
                    _fieldCreator.SaveDecisionTreeToField(field);
                    _model.UpdateFieldText(field);
                }
                else
                {
                    Field newField = _fieldCreator.CreateEmptyField(_model.NewFieldId());
                    _fieldCreator.SaveDecisionTreeToField(newField);
                    _model.ReplaceField(field, newField);
                }
            }
            catch (Exception ex)
            {
                // Failures are shown to the user rather than rethrown, and the finally block still
                // closes the undo group and logs the update.
                _userNotification.RaiseNotificationRequestOfException(ex);
            }
            finally
            {
                _model.EndUndoGroup();
                Logger.Log.FieldUpdated("List Separator Marker");
            }
        }

        /// <summary>
        /// Empty because the insert rule here depends on neither the selection nor any choice.
        /// </summary>
        public override void Update()
        {
        }

        protected override bool CanExecuteInsert()
        {
            return IsNewFieldAllowed;
        }

        protected override Task ExecuteInsert()
        {
            Field newField = _fieldCreator.CreateEmptyField(_model.NewFieldId());
            _fieldCreator.SaveDecisionTreeToField(newField);

            _model.BeginUndoGroup("Insert EvmeDex List Separator Marker block.");
            try
            {
                // The programmatic selection change is bracketed inside the undo group, and both
                // are closed in reverse order even if insertion throws.
                _model.BeginProgSelChange();
                try
                {
                    _instructionInserter.InsertMergeTemplateField(newField);
                }
                finally
                {
                    _model.EndProgSelChange();
                }
            }
            finally
            {
                _model.EndUndoGroup();
            }

            // Logged only after a successful insert; an exception skips this line and reaches
            // ExecuteInsertInternal.
            Logger.Log.FieldInserted("List Separator Marker");
            return Task.CompletedTask;
        }

        #endregion
    }
}
