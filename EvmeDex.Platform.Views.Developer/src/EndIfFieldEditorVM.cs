using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Editor for "end if" fields: inserts a new one at the selection, or modifies the one the
	/// selection sits in.
	/// </summary>
	public class EndIfFieldEditorVM : AdvancedFieldEditorLeafVM
	{
		private IFieldEditorTemplateModel _model;
		private IFieldSpecification _fieldSpec;
		private IFieldSuggester _fieldSuggester;
		private IFieldProperty<TopFieldType> _topFieldType;

		public ISelectionMonitor SelectionMonitor { get; }
		public string TestText { get; } = "This is a test.";
		public bool IsInsertVisible => !SelectionMonitor.IsSelectionInField;
		public bool IsModifyVisible
		{
			get
			{
				// Need to make sure the "selected field" is the field the selection is actually
				// sitting in.  There are times when the selection will be positioned at the
				// first character of a field and the model thinks that field is the selected field.
				EndIfField endIfField = SelectionMonitor.SelectedField as EndIfField;
				// Modify is hidden when the matching "if" already has an "else".
				return (endIfField != null && SelectionMonitor.IsSelectionInField && !_fieldSuggester.EndIfHasElse(endIfField));
			}
		}
		public DelegateCommand ModifyCommand { get; }
		public EndIfFieldEditorVM(IFieldEditorTemplateModel model, IUserNotification userNotification, IAdvancedCommonFieldPropsVM commonFieldProps, IFieldSpecification fieldSpec, ISelectionMonitor selectionMonitor, IFieldSuggester fieldSuggester, IFieldProperty<TopFieldType> topFieldType, IEventAggregator eventAggregator)
			: base(commonFieldProps, userNotification, eventAggregator)
		{
			_model = model;
			_fieldSpec = fieldSpec;
			SelectionMonitor = selectionMonitor;
			_fieldSuggester = fieldSuggester;
			_topFieldType = topFieldType;
			ModifyCommand = new DelegateCommand(Modify);
			SelectionMonitor.IsSelectionInFieldChanged += (s, e) =>
			{
				RaisePropertyChanged(nameof(IsInsertVisible));
				RaisePropertyChanged(nameof(IsModifyVisible));
			};
		}

		/// <summary>
		/// Saves the selected field, moves the selection in front of it and clears the field spec
		/// so the editor re-reads the field at the new position. The selection moves between
		/// BeginProgSelChange and EndProgSelChange.
		/// </summary>
		private void Modify()
		{
			// First stow away the existing field.
			EvmeDex.Platform.Parser.Fields.Field fieldInModel = SelectionMonitor.SelectedField;
			PersistField(fieldInModel);
			_model.BeginProgSelChange();

			// Put the selection before the field so it doesn't overwrite the field.
			_model.MoveSelectionBeforeField(fieldInModel);
			SelectionMonitor.OnNavigation();

			// Now clear out the field spec so that it will review the field at the insertion position.
			_fieldSpec.ClearAllFieldProperties();

			_model.EndProgSelChange();

			// Set the top field type to EndIf to move back to the view.
			_topFieldType.Choice = TopFieldType.ModifyConditionalRegion;
		}

		public override void Update()
		{
			ModifyCommand.RaiseCanExecuteChanged();
			RaisePropertyChanged(nameof(IsModifyVisible));
		}

		/// <summary>
		/// Both groups are closed in finally blocks, so a failed insert still ends the selection
		/// change and then the undo group, in reverse order of opening.
		/// </summary>
		protected override Task ExecuteInsert()
		{
			EndIfField endIfField = new EndIfField(_model.NewFieldId());

			_model.BeginUndoGroup(FieldEditorLocResources.InsertEvmeDexFieldUndoGroup);
			try
			{
				_model.BeginProgSelChange();
				try
				{
					_model.InsertFieldAtSelection(endIfField);
					_model.SetFocusToDoc();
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
			return Task.CompletedTask;
		}
		protected override bool CanExecuteInsert()
		{
			return true;
		}

		/// <summary>
		/// The decision tree is saved and the field text refreshed inside one undo group, so undo
		/// reverts both together. If either call throws, the group is still closed.
		/// </summary>
		public override void PersistField(Field field)
		{
			_model.BeginUndoGroup(FieldEditorLocResources.InsertEvmeDexFieldUndoGroup);
			try
			{
				_fieldSpec.SaveDecisionTreeToField(field);
				_model.UpdateFieldText(field);
			}
			finally
			{
				_model.EndUndoGroup();
			}
		}
		public static TopFieldType ParentFieldType { get; } = TopFieldType.ModifyConditionalRegion;
	}
}
