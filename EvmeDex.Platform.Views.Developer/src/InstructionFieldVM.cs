using System;
using System.Threading.Tasks;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Edits an instruction field by reparsing its statement text, then updates the existing field
	/// in place or swaps in a new one.
	/// </summary>
	internal class InstructionFieldVM : AdvancedFieldEditorLeafVM
	{
		IFieldEditorTemplateModel _model;
		IFieldReader _fieldReader;

		public InstructionFieldVM(IFieldProperty<string> statement, IFieldEditorTemplateModel model, IFieldReader fieldReader,
			IAdvancedCommonFieldPropsVM commonFieldProps, Common.Interfaces.IUserNotification userNotification, Prism.Events.IEventAggregator eventAggregator)
			: base(commonFieldProps, userNotification, eventAggregator)
		{
			Statement = statement;
			_model = model;
			_fieldReader = fieldReader;
		}

		public IFieldProperty<string> Statement { get; private set; }

		public override void PersistField(Field field)
		{
			/// <summary>
			/// Persist any changes.
			/// Note that the field passed in is resolved against the current
			/// locale, so any changed values will override all locales for the
			/// language of the text of the field. 
			/// </summary>
			try
			{
				// Groups the update or replace into one undo step; the finally block always closes
				// the group, even if parsing or replacing throws.
				_model.BeginUndoGroup(FieldEditorLocResources.UpdateEvmeDexFieldUndoGroup);
				Field newField = GetUpdatedField(field);

				//Test whether the original field was updated in place:
				if (newField == field)
				{
					_model.UpdateFieldText(field);
				}
				else
				{
					_model.ReplaceField(field, newField);
				}
			}
			catch (FormatException e)
			{
				// Text no field reader takes is reported, and the field is left as it was.
				_userNotification.RaiseNotificationRequest(FieldEditorLocResources.ErrorTitle, e.Message);
			}
			finally
			{
				_model.EndUndoGroup();
			}
		}

		private Field GetUpdatedField(Field field)
		{
			// Parses the edited statement into a fresh field with a new id; comment and
			// empty-paragraph settings are then taken from the common props.
			if (!_fieldReader.TryParseField(Statement.ResolvedChoice, _model.NewFieldId(), out Field newField) && newField == null)
			{
				throw new FormatException("The field statement could not be parsed.");
			}
			// Note that properties are not copied - they may not apply, and they may be too specialized to copy well.
			newField.Comment = CommonFieldProps.Comment.ResolvedChoice;
			newField.PreserveEmptyParagraph = CommonFieldProps.PreserveEmptyPara.ResolvedChoice;

			// Same type: copy the parsed values onto the existing field so its identity is kept.
			// Different type: the new field has to replace it.
			if (field.FieldType == newField.FieldType)
			{
				_fieldReader.CopyField(newField, field);
				return field;
			}

			return newField;
		}

		public override void Update()
		{
			// No need to override RemoveFieldFromTemplate(). We can lean on the base implementation, which calls DeleteField().
		}

		/// <summary>
		/// Insertion is disabled for this view model, so ExecuteInsert is not expected to be
		/// reached.
		/// </summary>
		protected override bool CanExecuteInsert() { return false; }
		protected override Task ExecuteInsert() { throw new NotImplementedException(); }

		public static TopFieldType ParentFieldType { get; } = TopFieldType.OtherInstruction;
	}
}
