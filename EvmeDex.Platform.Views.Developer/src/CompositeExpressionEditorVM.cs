/*
 * A view model for editing one condition, which is either a comparison on a variable or a
 * free-text script expression. The resolved choice of the injected condition-type property decides
 * which editor is visible, and error state is read from that editor. Error events from the
 * comparison editor and from the script edit context are raised again as this object's
 * OnHasErrorUpdated. Each instance fills its own option collection with new items built from a
 * static template list, which the static constructor builds once per AppDomain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Converters;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer
{
	public class CompositeExpressionEditorVM : BindableBase, ICompositeExpressionEditorVM
	{
		readonly private IDialogService _dialogService;
        #region Variables
        /// <summary>
        /// Per-instance options bound by the view, filled once by InitializeConditionTypeOptions
        /// from the shared template list.
        /// </summary>
        ObservableCollection<ExpressionTypeOptionListBoxItem> _conditionTypeOptions = new ObservableCollection<ExpressionTypeOptionListBoxItem>();
		PopOutExpressionEditorRequester _expressionEditorRequester;
        IScriptEditContext _scriptEditContext;
        /// <summary>
        /// Shared template of eight condition types; it is read only to build each instance's
        /// options and is never exposed directly.
        /// </summary>
        static readonly IEnumerable<ExpressionTypeOptionListBoxItem> s_conditionTypeOptions;
		#endregion

        #region Static Callbacks
        static CompositeExpressionEditorVM()
		{
			// The third constructor argument is a group label: the first six options fall under
			// interview answers and the last two under computed values.
			s_conditionTypeOptions = new ObservableCollection<ExpressionTypeOptionListBoxItem>
			{
				new ExpressionTypeOptionListBoxItem( ExpressionValueFieldType.trueFalseVarType,
						false, FieldEditorLocResources.Interview_answers)
				{ItemName = FieldEditorLocResources.OPT_COND_TrueFalse},
				new ExpressionTypeOptionListBoxItem( ExpressionValueFieldType.singleSelectVarType,
						false, FieldEditorLocResources.Interview_answers)
				{ ItemName = FieldEditorLocResources.OPT_COND_SingleSelect_variable},
				new ExpressionTypeOptionListBoxItem( ExpressionValueFieldType.multiSelectVarType,
						false, FieldEditorLocResources.Interview_answers)
				{ ItemName = FieldEditorLocResources.OPT_COND_MultiSelect_variable},
				new ExpressionTypeOptionListBoxItem( ExpressionValueFieldType.numberVarType,
						false, FieldEditorLocResources.Interview_answers)
				{ ItemName = FieldEditorLocResources.OPT_COND_Number_variable},
				new ExpressionTypeOptionListBoxItem( ExpressionValueFieldType.dateVarType,
						false, FieldEditorLocResources.Interview_answers)
				{ ItemName = FieldEditorLocResources.OPT_COND_Date_variable},
				new ExpressionTypeOptionListBoxItem( ExpressionValueFieldType.textVarType,
						false, FieldEditorLocResources.Interview_answers)
				{ ItemName = FieldEditorLocResources.OPT_COND_Text_variable},
				new ExpressionTypeOptionListBoxItem( ExpressionValueFieldType.compVarType,
						false, FieldEditorLocResources.Computed_value)
				{ ItemName = FieldEditorLocResources.OPT_COND_Computation},
                new ExpressionTypeOptionListBoxItem( ExpressionValueFieldType.expressionType,
                        false, FieldEditorLocResources.Computed_value)
                {ItemName = FieldEditorLocResources.OPT_COND_Expression}
            };

			// The ItemName values set in the initializers above are overwritten here by
			// ComponentDisplayInfo data. Any option whose type maps to CompType.lastType makes
			// the static constructor throw, and the whole type is then unusable for the life of
			// the AppDomain.
			foreach( ExpressionTypeOptionListBoxItem items in s_conditionTypeOptions)
            {
                CompType compType = ExpressionValueFieldTypeConverter.ToCompType(items.Option);
                if (compType == CompType.lastType)
                {
                    throw new Exception( "Unsupported type.");
                }
                else
                {
                    OptionData ocData = ComponentDisplayInfo.CompTypeDataMap[compType];
                    items.ItemName = ocData.ItemName;
                    items.ImagePath = ocData.ImagePath;
                }
            }
        }
        #endregion

        #region Properties Region Apply
        public ObservableCollection<ExpressionTypeOptionListBoxItem> ConditionTypeOptions => _conditionTypeOptions;

		#endregion

		#region Helper Methods
		/// <summary>
		/// Appends one newly constructed item per template item, in the template's order, so
		/// instances do not share item objects.
		/// </summary>
		void InitializeConditionTypeOptions()
		{
			foreach( ExpressionTypeOptionListBoxItem items in s_conditionTypeOptions)
            {
                _conditionTypeOptions.Add( new ExpressionTypeOptionListBoxItem( items));

            }
		}
        #endregion

        #region ICompostieExpressionEditorVM implementation
        #region ICanWatchForErrors implementation

        public IFieldProperty<ExpressionValueFieldType> IfConditionType { get; }
        public IComparisonEditorVM ComparisonEditorVM { get; }
        public IFieldProperty<string> Expression { get; }
        public IIfExpressionWarningVM IfExpressionWarningVM { get; }

        /// <summary>
        /// Both flags can be false at once, and the expression editor appears only for
        /// expressionType.
        /// </summary>
        public bool IsComparisonEditorVisible => IfFieldSpecification.IsVariableType(IfConditionType.ResolvedChoice);

        public bool IsExpressionEditorVisible => IfConditionType.ResolvedChoice == ExpressionValueFieldType.expressionType;

        public bool HasNoErrors
        {
            get
            {
                // When the comparison editor is hidden, including when neither editor is visible,
                // the result is the negated error flag of the script edit context.
                return this.IsComparisonEditorVisible ? this.ComparisonEditorVM.HasNoErrors : !this.ScriptEditContext.HasError;
            }
        }
        #endregion

        #region ICompositeExpressionEditorVM implementation

        public event EventHandler OnHasErrorUpdated;

        /// <summary>
        /// Subscribers attach straight to the comparison editor's event, so the sender they receive
        /// is whatever that editor passes, not this view model.
        /// </summary>
        public event EventHandler IsValidationPendingChanged
        {
            add
            {
                this.ComparisonEditorVM.IsValidationPendingChanged += value;
            }

            remove
            {
                this.ComparisonEditorVM.IsValidationPendingChanged -= value;
            }
        }

        public DelegateCommand ExpressionEditorPopupCommand { get; private set; }

        /// <summary>
        /// Opens the pop-out dialog on the current resolved expression with a fresh EventAggregator
        /// of its own; the text is written back only if the request was confirmed.
        /// ExpressionEditorPopupCommand takes a separate path through _expressionEditorRequester.
        /// </summary>
        public void EditExpressionPopup()
        {

            var request = new PopOutExpressionEditorConfirmation(this.ScriptEditContext, this.Expression.ResolvedChoice,
                new EventAggregator(), FieldEditorResources.Resources.GetLocalizedString("Expression"));

            _dialogService.ShowNotification("PopOutExpressionEditorView", request, response => {
                if (request.Confirmed)
                {
                    // Surrounding whitespace is trimmed, so " a > b " is stored as "a > b"; if
                    // ExpressionText is null, Choice becomes null.
                    Expression.Choice = request.ExpressionText?.Trim();
                }
            });
        }

        public IScriptEditContext ScriptEditContext => _scriptEditContext;
        public bool IsValidationPending { get => this.ComparisonEditorVM.IsValidationPending; }
        #endregion

        /// <summary>
        /// Every argument used for a subscription at the end (condition type, comparison editor,
        /// script edit context) must be non-null, or the constructor throws a
        /// NullReferenceException.
        /// </summary>
        public CompositeExpressionEditorVM(IFieldProperty<ExpressionValueFieldType> ifConditionType,
             IComparisonEditorVM comparisonEditorVM, IFieldProperty<string> expression,
             IIfExpressionWarningVM ifExpressionWarningVM, IEditorComponentContext context, IEventAggregator eventAggregator, IDialogService dialogService, IScriptEditContext scriptEditContext)
        {
            this.IfConditionType = ifConditionType;
            this.ComparisonEditorVM = comparisonEditorVM;
            this.Expression = expression;
            this.IfExpressionWarningVM = ifExpressionWarningVM;
            this.InitializeConditionTypeOptions();
            this._scriptEditContext = scriptEditContext;
            this._dialogService = dialogService;

            // One requester for text values, reused by every run of ExpressionEditorPopupCommand.
            this._expressionEditorRequester = new PopOutExpressionEditorRequester(EvmeDex.Platform.Answers.ValType.Text,
                context, eventAggregator);

            this.ExpressionEditorPopupCommand = new DelegateCommand(() =>
            {
                // GetExpression and SetExpression are passed as delegates, so the requester reads
                // and writes Expression through this object.
                this._expressionEditorRequester
                .EditExpressionPopup(new GetExpression(this.GetExpression), new SetExpression(this.SetExpression),
                eventAggregator, dialogService);
            });



            // The two visibility properties are computed, so they are announced again whenever the
            // resolved condition type changes; without this, the view would keep showing the old
            // editor.
            this.IfConditionType.AddResolvedChoiceChangedHandler(new EvmeDex.Platform.Views.Developer.Common.EventArgs.FieldPropertyChangedHandler((sender, e) => {
                this.RaisePropertyChanged(nameof(this.IsComparisonEditorVisible));
                this.RaisePropertyChanged(nameof(this.IsExpressionEditorVisible));
            }));
            // Source error events are forwarded to OnHasErrorUpdated only when it has subscribers.
            this.ComparisonEditorVM.OnHasErrorUpdated += new Common.Interfaces.ComponentSelectionValidationEvent((sender, e) => this.OnHasErrorUpdated?.Invoke(this, e));
            // The sender becomes this view model, and the original event args are passed on
            // unchanged.
            this.ScriptEditContext.ErrorChanged += (sender, e) => OnHasErrorUpdated?.Invoke(this, e);
        }


        /// <summary>
        /// Only variable-type conditions have components to create, so for any other type this
        /// returns without awaiting anything.
        /// </summary>
        public async Task CreateMissingComponents()
        {
            if (!IfFieldSpecification.IsVariableType(this.IfConditionType.ResolvedChoice))
            {
                return;
            }

            await this.ComparisonEditorVM.CreateMissingComponents();
        }
        /// <summary>
        /// Reads the resolved value, while SetExpression writes Choice.
        /// </summary>
        public string GetExpression()
        {
            return Expression.ResolvedChoice;
        }
        public void SetExpression(string expression)
        {
            Expression.Choice = expression;
        }

        /// <summary>
        /// Only the comparison editor is validated here; script expression errors reach HasNoErrors
        /// through ScriptEditContext.
        /// </summary>
        public void Validate()
        {
            this.ComparisonEditorVM.Validate();
        }
        #endregion
    }
}
