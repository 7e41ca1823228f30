/*
 * Editor view model for inserting and saving an end-repeat field. The Create factory builds the
 * common advanced properties from the repeat field spec and passes the same FieldEditorViewModel
 * as both the selection monitor and the user-notification sink. ExecuteInsert asks the field
 * creator for a new field, stores the decision tree in it and inserts it, all within one undo
 * group, with the insertion bracketed as a programmatic selection change. PersistField saves the
 * decision tree into an existing field and updates its text within an undo group, and it reports
 * failures to the user instead of throwing. IsInsertVisible follows the selection monitor and is
 * re-announced whenever the selection enters or leaves a field.
 */
using System;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Events;
using System.Diagnostics.CodeAnalysis;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;


namespace EvmeDex.Platform.Views.Developer
{
   public class EndRepeatFieldVM : AdvancedFieldEditorLeafVM
   {

      protected static ResourceAccessor s_resourceAccessor;


      /// <summary>
      /// Runs once per type: it loads the localized resource set and fixes ParentFieldType to
      /// EndRepeat for every instance.
      /// </summary>
      static EndRepeatFieldVM()
      {
         s_resourceAccessor = new ResourceAccessor("FieldEditorLocResources");
         ParentFieldType = TopFieldType.EndRepeat;
      }

      private readonly IFieldEditorTemplateModel _model;
      private IFieldCreator _fieldCreator;
      private IInstructionInserter _inserter;

      public static EndRepeatFieldVM Create(IFieldEditorTemplateModel model, IRepeatFieldSpecification fieldSpec, FieldEditorViewModel 
         fieldEditorViewModel, IInstructionInserter inserter, IEventAggregator eventAggregator) 
      {
         return new EndRepeatFieldVM(
                                    model,
                                    new AdvancedCommonFieldPropsVM(fieldSpec.FieldSpec.Comment, fieldSpec.FieldSpec.PreserveEmptyParagraph),
                                    fieldSpec.FieldSpec,
                                    inserter,
                                    fieldEditorViewModel,
                                    fieldEditorViewModel,
                                    eventAggregator);
      }

      public EndRepeatFieldVM(IFieldEditorTemplateModel model, IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM,
         IFieldCreator fieldCreator, IInstructionInserter instructionInserter, ISelectionMonitor selectionMonitor,
         IUserNotification exceptionNotification, IEventAggregator eventAggregator) : base(advancedCommonFieldPropsVM, exceptionNotification, eventAggregator)
      {
         if (model == null) {
            throw new ArgumentNullException("model");
         }
         if (fieldCreator == null) {
            throw new ArgumentNullException("fieldCreator");
         }
         if (selectionMonitor == null) {
            throw new ArgumentNullException("selectionMonitor");
         }
         if (instructionInserter == null) {
            throw new ArgumentNullException("instructionInserter");
         }
         _model = model;
         _fieldCreator = fieldCreator;
         _inserter = instructionInserter;
         SelectionMonitor = selectionMonitor;
         // Raising IsInsertVisible here keeps the bound visibility in step with the selection,
         // because the property itself only reads the monitor.
         selectionMonitor.IsSelectionInFieldChanged += (object s, EventArgs e) => {
            RaisePropertyChanged("IsInsertVisible");
         };
      }

      public override void Update()
      {
      }

      protected override Task ExecuteInsert() {
         // Records whether BeginUndoGroup succeeded, so the outer finally closes the group only if
         // it was opened. If BeginUndoGroup throws, EndUndoGroup is not called.
         bool insertGroupBegun = false;

         try {
            _model.BeginUndoGroup("Insert End RepeatField.");
            insertGroupBegun = true;
            var field = _fieldCreator.CreateField(_model.NewFieldId());
            _fieldCreator.SaveDecisionTreeToField(field);
            // The inner finally ends the programmatic selection change even when InsertField
            // throws, and it does so before the undo group is closed. Exceptions still propagate
            // to the caller.
            _model.BeginProgSelChange();
            try {
               _inserter.InsertField(field);

            } finally {
               _model.EndProgSelChange();
            }
         } finally {
            if (insertGroupBegun) {
               _model.EndUndoGroup();
            }
         }
         // The work is synchronous, so a completed task is returned.
         return Task.CompletedTask;
      }

      /// <summary>
      /// Insertion is always allowed; visibility is governed separately by IsInsertVisible.
      /// </summary>
      protected override bool CanExecuteInsert() => true;

      public override void PersistField(Field field)
      {
         bool insertGroupBegun = false;
         try
         {
            _model.BeginUndoGroup(FieldEditorLocResources.InsertEvmeDexFieldUndoGroup);
            insertGroupBegun = true;
            _fieldCreator.SaveDecisionTreeToField(field);
            _model.UpdateFieldText(field);
            // The flag is cleared before EndUndoGroup so that, if EndUndoGroup itself throws, the
            // finally block does not try to end the group a second time.
            insertGroupBegun = false;
            _model.EndUndoGroup();
         }
         catch (Exception e)
         {
            // Any failure, including one from SaveDecisionTreeToField or UpdateFieldText, is shown
            // to the user and swallowed; the finally block then closes the undo group that is
            // still open.
            _userNotification.RaiseNotificationRequestOfException(e);
         }
         finally
         {
            if (insertGroupBegun)
            {
               _model.EndUndoGroup();
            }
         }
      }

      public static TopFieldType ParentFieldType { get; }

      public ISelectionMonitor SelectionMonitor { get; }

      public bool IsInsertVisible {
         // True while the selection is outside a field, so insertion is offered only there.
         get => !SelectionMonitor.IsSelectionInField;
      }


   }
}
