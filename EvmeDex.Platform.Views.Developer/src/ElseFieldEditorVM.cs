/*
 * Editors for ELSE and ELSE IF fields. The base class inserts a new field inside an undo group and
 * a programmatic selection change. If a field is selected, the new field is paired with the first
 * one; if not, it is inserted directly. When persisting, the field is replaced if the chosen
 * branch type differs from the field's own type; if not, the decision tree is saved into the field
 * and its text is updated. The Insert control is visible only while the selection is outside a
 * field. ElseFieldEditorVM always allows insertion and reports Else as its native type.
 */
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	public class ElseFieldEditorVM : ElseFieldEditorVMBase
	{
		public ElseFieldEditorVM(IFieldEditorTemplateModel model,
			IFieldProperty<IfFieldTypes> ifFieldType, IFieldSpecification fieldSpec,
			ISelectionMonitor selectionMonitor, IInstructionInserter inserter, IFieldCreator fieldCreator,
			IAdvancedCommonFieldPropsVM commonProps, IUserNotification userNotification, IEventAggregator eventAggregator)
			: base(model, ifFieldType, fieldSpec, selectionMonitor, inserter, fieldCreator, commonProps, userNotification, eventAggregator)
		{
		}

		protected override bool CanExecuteInsert()
		{
			return true;
		}

		protected override IfFieldTypes NativeIfFieldType => IfFieldTypes.Else;
	}
	public abstract class ElseFieldEditorVMBase : AdvancedFieldEditorLeafVM
	{
		/// <summary>
		/// Kept current by the IsSelectionInFieldChanged handler, which raises a change
		/// notification for this property.
		/// </summary>
		public bool IsInsertVisible { get => !_selectionMonitor.IsSelectionInField; }

		public ElseFieldEditorVMBase(IFieldEditorTemplateModel model,
			IFieldProperty<IfFieldTypes> ifFieldType, IFieldSpecification fieldSpec,
			ISelectionMonitor selectionMonitor, IInstructionInserter inserter, IFieldCreator fieldCreator,
			IAdvancedCommonFieldPropsVM commonProps, IUserNotification userNotification, IEventAggregator eventAggregator)
			: base(commonProps, userNotification, eventAggregator)
		{
			_model = model;
			_ifFieldType = ifFieldType;
			_fieldSpec = fieldSpec;
			_selectionMonitor = selectionMonitor;
			_inserter = inserter;
			_fieldCreator = fieldCreator;

			// The selection monitor keeps a reference to this instance through the handler until
			// UnSubscribeFromEvents detaches it.
			SubscribeToEvents();
		}

		public override void SubscribeToEvents()
		{
			_selectionMonitor.IsSelectionInFieldChanged += _selectionMonitor_IsSelectionInFieldChanged;
			base.SubscribeToEvents();
		}
		public override void UnSubscribeFromEvents()
		{
			_selectionMonitor.IsSelectionInFieldChanged -= _selectionMonitor_IsSelectionInFieldChanged;
			base.UnSubscribeFromEvents();
		}

		private void _selectionMonitor_IsSelectionInFieldChanged(object sender, System.EventArgs e)
		{
			RaisePropertyChanged( nameof(IsInsertVisible));
		}
		public override void Update() { }
		protected override Task ExecuteInsert()
		{
			// EndUndoGroup is called only if BeginUndoGroup returned normally, so a failure to
			// open the group does not close one that was never opened.
			bool groupStarted = false;
			try
			{
				_model.BeginUndoGroup("Insert ELSE or ELSE IF field.");
				groupStarted = true;

				// The inner finally ends the programmatic selection change before the outer
				// finally closes the undo group, even when field creation or insertion throws.
				_model.BeginProgSelChange();
				try
				{
					Field newField = _fieldCreator.CreateField(_model.NewFieldId());
					// Only the first selected field is used; any other selected fields are
					// ignored.
					Field selField = _model.GetSelectedFields().FirstOrDefault();
					if (selField != null)
					{
						_inserter.ModifyPairedFields(selField, newField);
					}
					else
					{
						_inserter.InsertField(newField);
					}
				}
				finally
				{
					_model.EndProgSelChange();
				}
			}
			finally
			{
				if (groupStarted)
				{
					_model.EndUndoGroup();
				}
			}
			// All of the work is synchronous, so a completed task is returned.
			return Task.CompletedTask;
		}

		public override void PersistField(Field field)
		{
			// A None choice means there is no branch to persist, so the field is left untouched
			// and no undo group is opened.
			if (_ifFieldType.ResolvedChoice == IfFieldTypes.None)
			{
				return;
			}

			// Any other field type maps to None. For example, choosing ElseIf on an Else field
			// gives ElseIf != Else, so the field is replaced.
			IfFieldTypes field2ifType = (field.FieldType == FieldType.Else) ? IfFieldTypes.Else
				: (field.FieldType == FieldType.ElseIfExpression) ? IfFieldTypes.ElseIf : IfFieldTypes.None;

			// The finally closes the undo group even when an exception below escapes.
			_model.BeginUndoGroup(FieldEditorLocResources.InsertEvmeDexFieldUndoGroup);
			try
			{
				// The user has changed the option
				if (_ifFieldType.ResolvedChoice != field2ifType)
				{
					Field newField = _fieldCreator.CreateField( _model.NewFieldId());
					_selectionMonitor.ReplaceField( field, newField);
				}
				// The user has just changed the query/prompt or variable
				else
				{
					_fieldSpec.SaveDecisionTreeToField( field);
					_model.UpdateFieldText( field);
				}
			}
			finally
			{
				_model.EndUndoGroup();
			}
		}

		protected IFieldEditorTemplateModel _model;
		protected IFieldProperty<IfFieldTypes> _ifFieldType;
		protected IFieldSpecification _fieldSpec;
		protected ISelectionMonitor _selectionMonitor;
		protected IInstructionInserter _inserter;
		protected IFieldCreator _fieldCreator;

		abstract protected IfFieldTypes NativeIfFieldType { get; }
	}
}
