/*
 * Drives the ASK field editor: it connects a component-name selector to the insert command,
 * inserts a new ASK field into the template and saves edits to an existing one. Create builds the
 * AskFieldComponentNameSelectorVM with its own SchedulerProvider and hands it to the constructor,
 * which subscribes to selection and validation events. Those handlers keep IsNewFieldAllowed,
 * IsInsertVisible and the insert command's enabled state current. Inserts and updates run inside
 * template-model undo groups, and an insert also wraps the edit in a programmatic selection
 * change.
 */
using System;
using System.Threading.Tasks;
using Prism.Events;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    	/// ViewModel of the ASK field editor.
    	/// </summary>
	public class AskFieldVM : AdvancedFieldEditorLeafVM
	{
		// The resource accessor for retrieving resource strings.
		protected static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("FieldEditorLocResources");

		public static TopFieldType ParentFieldType { get; } = TopFieldType.Ask;

		private IFieldEditorTemplateModel _model;

		private readonly IInstructionInserter _instructionInserter;

		#region Constructor/Factory
		
		/// <summary>
		/// Creates the View Model for the Ask field.
		/// </summary>
		public static AskFieldVM Create(IFieldProperty<string> componentName, IInstructionInserter instructionInserter,
			IFieldEditorTemplateModel templateModel, IAdvancedCommonFieldPropsVM advancedCommonFieldProps, IFieldCreator fieldCreator, 
            IVariableFieldRepositoryHelper variableRepositoryHelper, ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator,
			IUserNotification exceptionNotification)
		{
            // Each editor gets a new scheduler provider, used only by its name selector.
            var schedulerProvider = new SchedulerProvider();

            var askComponentNameSelector = new AskFieldComponentNameSelectorVM(componentName, variableRepositoryHelper, selectionMonitor,
                eventAggregator, exceptionNotification, schedulerProvider);

            return new AskFieldVM(askComponentNameSelector, instructionInserter, templateModel, advancedCommonFieldProps, fieldCreator, selectionMonitor,
				exceptionNotification, eventAggregator);
		}
        
		public AskFieldVM(IFieldComponentNameSelector componentNameSelector, 
			IInstructionInserter instructionInserter, IFieldEditorTemplateModel model, 
			IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM, IFieldCreator fieldCreator,
			ISelectionMonitor selectionMonitor, IUserNotification exceptionNotification, IEventAggregator eventAggregator) :
			base(advancedCommonFieldPropsVM, exceptionNotification, eventAggregator)
		{
			if (componentNameSelector == null)
			{
				throw new ArgumentNullException("componentNameSelector");
			}

			if (instructionInserter == null)
			{
				throw new ArgumentNullException(nameof(instructionInserter));
			}

			if(model == null)
			{
				throw new ArgumentNullException("model");
			}

			if(fieldCreator == null)
			{
				throw new ArgumentNullException("fieldCreator");
			}

			if (selectionMonitor == null)
			{
				throw new ArgumentNullException("selectionMonitor");
			}

			if (advancedCommonFieldPropsVM == null)
			{
				throw new ArgumentNullException("advancedCommonFieldPropsVM");
			}

			_instructionInserter = instructionInserter;
			_model = model;
			_fieldCreator = fieldCreator;
			AskComponentNameSelector = componentNameSelector;
			SelectionMonitor = selectionMonitor;

			// Insert visibility depends on whether the selection lies inside a field, so it is
			// announced again on every change.
			SelectionMonitor.IsSelectionInFieldChanged += (s, e) => { RaisePropertyChanged("IsInsertVisible"); };

			AskComponentNameSelector.OnComponentSelectionValidated += (s, e) => 
			{
				// Insert is allowed only after validation reports a valid name with no errors; the
				// setter below also refreshes the command.
				IsNewFieldAllowed = AskComponentNameSelector.HasValidName && AskComponentNameSelector.HasNoErrors;
			};

			AskComponentNameSelector.IsValidationPendingChanged += (s, e) =>
			{
				RaisePropertyChanged("CanExecuteInsert");

				// InsertCommand is checked for null before it is refreshed.
				if (InsertCommand!=null)
				{
					InsertCommand.RaiseCanExecuteChanged();
				}
			};
		}
		#endregion Constructor/Factory.

		#region Overrides

		public override void Update()
		{
		}
		#endregion Overrides.

		#region Private Members

		public ISelectionMonitor SelectionMonitor { get; }

		private IFieldCreator _fieldCreator;

		//This controls whether insert can be clicked. It should be true only when the variable/dialog name chosen
		//has no errors and the associated controls need to be enabled.
		private bool _isInsertEnabled;

		#endregion Private Members.

		#region IComponentlessFieldTypeVM implementation

		public IAutoChoose AutoChoose { get; }

		public IFieldComponentNameSelector AskComponentNameSelector { get; }

		public bool IsNewFieldAllowed
		{
			get { return _isInsertEnabled; }
			// Every set, even with an unchanged value, raises both notifications and asks the
			// command to re-query, since CanExecuteInsert depends on this value.
			set
			{
				_isInsertEnabled = value;
				RaisePropertyChanged("IsNewFieldAllowed");
				RaisePropertyChanged("CanExecuteInsert");

				if (InsertCommand != null)
					InsertCommand.RaiseCanExecuteChanged();
			}
		}

		protected override async Task ExecuteInsert()
		{
			// Checks again when it runs, so nothing is inserted while validation is pending or
			// errors remain.
			if (AskComponentNameSelector.IsValidationPending || !AskComponentNameSelector.HasNoErrors)
			{
				return;
			}

			// Everything below, including any component creation, belongs to one undo group; the
			// outer finally always closes it.
			_model.BeginUndoGroup("Insert ASK field.");
			try
			{
				//Any actions (e.g. create component)
				await AskComponentNameSelector.PerformComponentActionsAsync();

				// The field gets a fresh id from the model and is filled from the decision tree
				// before insertion.
				Field field = _fieldCreator.CreateEmptyField(_model.NewFieldId());
				_fieldCreator.SaveDecisionTreeToField(field);

				// Marks the insertion as a programmatic selection change; the inner finally ends
				// it even if insertion throws.
				_model.BeginProgSelChange();

				try
				{
					_instructionInserter.InsertField(field);
                    Logger.Log.FieldInserted("Ask");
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
		}

		protected override bool CanExecuteInsert()
		{
			// Also disabled while validation is pending, which is why IsValidationPendingChanged
			// refreshes the command.
			return IsNewFieldAllowed && !AskComponentNameSelector.IsValidationPending;
		}
		#endregion IComponentlessFieldTypeVM implementation.

		#region IFieldPropIntf implementation

		public bool IsInsertVisible 
		{
			// Insert is shown only when the selection is not inside a field.
			get { return !SelectionMonitor.IsSelectionInField; }
		}
	
		#endregion IFieldPropIntf.

		#region IFieldVM implementation.

		public override void PersistField(Field field)
		{
			try
			{
				// Opened inside the try, so any failure is reported and EndUndoGroup still runs.
				_model.BeginUndoGroup("Update ASK field.");

				// Writes the current decision tree into the existing field, then refreshes its
				// text in the template.
				_fieldCreator.SaveDecisionTreeToField(field);
				_model.UpdateFieldText(field);
                Logger.Log.FieldUpdated("Ask");
			}
			catch (Exception exc)
			{
				// Errors are shown to the user instead of being thrown.
				_userNotification.RaiseNotificationRequestOfException(exc);
			}
			finally
			{
				_model.EndUndoGroup();
			}
		}
		#endregion IFieldVM.
	}

}
