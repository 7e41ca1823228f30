/*
 * View model for editing an else-if branch, adding a composite expression editor and a
 * condition-completeness check to the else editor base. The constructor subscribes to the
 * expression editor, the condition-type property and the if-field specification. Those
 * subscriptions re-raise the insert command's can-execute state or the bound availability flags
 * whenever any of those inputs change. Inserting first validates the expression and awaits
 * creation of missing components, and only then runs the base insert.
 */
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using System.Threading.Tasks;
using System.Windows.Threading;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	public class ElseIfFieldEditorVM : ElseFieldEditorVMBase
	{
		private IFieldProperty<string> _expression;
		private IIfFieldSpecification _ifFieldSpec;
		private IFieldProperty<ExpressionValueFieldType> _ifConditionType;

		public ElseIfFieldEditorVM(IFieldEditorTemplateModel model, IFieldProperty<ExpressionValueFieldType> ifConditionType, IFieldProperty<IfFieldTypes> ifFieldType,
	IFieldProperty<string> expression, IFieldSpecification fieldSpec, ISelectionMonitor selectionMonitor,
			IInstructionInserter inserter, IFieldCreator fieldCreator, IAdvancedCommonFieldPropsVM commonProps, ICompositeExpressionEditorVM compositeExpressionEditorVM,
			IUserNotification userNotification, IIfFieldSpecification ifFieldSpec, IEventAggregator eventAggregator)
			: base(model, ifFieldType, fieldSpec, selectionMonitor, inserter, fieldCreator, commonProps, userNotification, eventAggregator)
		{
			_ifConditionType = ifConditionType;
			CompositeExpressionEditorVM = compositeExpressionEditorVM;
			_expression = expression;
			_ifFieldSpec = ifFieldSpec;

			// We need to set the UI Thread Dispatcher so the Invoke operations will target this thread.
			Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

			CompositeExpressionEditorVM.OnHasErrorUpdated += (s, e) =>
			{
				// Error-state changes re-evaluate the insert command through the dispatcher
				// captured in the constructor, so the notification runs on the constructing thread
				// whichever thread raised the event.
				dispatcher.Invoke(() =>
				{
					InsertCommand.RaiseCanExecuteChanged();
				});
			};

            CompositeExpressionEditorVM.IsValidationPendingChanged += (s, e) =>
            {
                InsertCommand.RaiseCanExecuteChanged();
            };

            _ifConditionType.AddResolvedChoiceChangedHandler((s, e) =>
			{
				RaisePropertyChanged(nameof(IsElseIfFieldVariableSelected));
			});

			_ifFieldSpec.HasCompleteConditionChanged += (s, e) => InsertCommand.RaiseCanExecuteChanged();

			_ifFieldSpec.AvailableIfFieldTypesChanged += (s, e) => RaisePropertyChanged(nameof(IsElseOptionAvailable));
		}

		public ICompositeExpressionEditorVM CompositeExpressionEditorVM { get; }

		// Else tag is not allowed for ElseIf fields so just return ElseIf for base class.
		protected override IfFieldTypes NativeIfFieldType => IfFieldTypes.ElseIf;

		public IfFieldTypes ParentFieldType { get; } = IfFieldTypes.ElseIf;

		/// <summary>
		/// Tests the Else bit of the available-types flags, and is refreshed through
		/// AvailableIfFieldTypesChanged.
		/// </summary>
		public bool IsElseOptionAvailable => _ifFieldSpec.AvailableIfFieldTypes.HasFlag(IfFieldTypes.Else);

		/// <summary>
		/// True for every resolved condition type except none, and re-raised whenever the resolved
		/// choice changes.
		/// </summary>
		public bool IsElseIfFieldVariableSelected => _ifConditionType.ResolvedChoice != ExpressionValueFieldType.none;

		protected override async Task ExecuteInsert()
		{
			// Validate runs before the awaited component creation, and the base insert starts only
			// after both have completed.
			CompositeExpressionEditorVM.Validate();
			await CompositeExpressionEditorVM.CreateMissingComponents();

			await base.ExecuteInsert();
		}

		protected override bool CanExecuteInsert()
		{
			// Both inputs raise change events wired in the constructor, so the command
			// re-evaluates whenever either changes.
			return _ifFieldSpec.HasCompleteCondition && CompositeExpressionEditorVM.HasNoErrors;
		}
	}
}
