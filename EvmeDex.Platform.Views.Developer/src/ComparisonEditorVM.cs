/*
 * Gathers a comparison's injected field properties and helpers for the view to bind, and routes
 * all validation through the variable selector. The selector's validated event refreshes
 * HasNoErrors and is raised again as OnHasErrorUpdated, while its pending-validation event is
 * passed straight through. Validate and CreateMissingComponents simply delegate to the selector.
 */
using System;
using System.Threading.Tasks;
using Prism.Mvvm;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Editor of an IF/ELSE IF comparison: the variable, the operator and the value it is
    /// compared with, and the parameters of a computation variable. Its errors and pending
    /// validation are those of the variable selector.
    /// </summary>
    public class ComparisonEditorVM : BindableBase, IComparisonEditorVM
    {
        /// <summary>
        /// No argument is null-checked, so a null variableSelector throws NullReferenceException
        /// when the constructor subscribes to it below.
        /// </summary>
        public ComparisonEditorVM(IAutoChoose autoChoose, IEditorComponentContext context, IFieldProperty<ExpressionValueFieldType> ifConditionType,
            IFieldProperty<ComparisonOperator> comparisonOperator, IFieldProperty<string> compareToValue, IVariableComponentNameSelector variableSelector,
            IComputationParametersVM<BranchExpressionField> computationParametersVM, IIfFieldSpecification ifFieldSpecification)
        {
            AutoChoose = autoChoose;
            Context = context;
            IfConditionType = ifConditionType;
            Operator = comparisonOperator;
            CompareToValue = compareToValue;
            VariableComponentNameSelector = variableSelector;
            ComputationParametersViewModel = computationParametersVM;
            IfFieldSpecification = ifFieldSpecification;
            VariableComponentNameSelector.OnComponentSelectionValidated += (s, e) =>
            {
                // HasNoErrors reads the selector on each get, so this notification is what makes
                // bindings read it again; the selector's event args are then forwarded unchanged,
                // with this view model as sender.
                RaisePropertyChanged(nameof(HasNoErrors));
                OnHasErrorUpdated?.Invoke(this, e);
            };
        }

        public IAutoChoose AutoChoose { get; }
        public IEditorComponentContext Context { get; }
        public IFieldProperty<ExpressionValueFieldType> IfConditionType { get; }
        public IFieldProperty<ComparisonOperator> Operator { get; }
        public IFieldProperty<string> CompareToValue { get; }
        public IVariableComponentNameSelector VariableComponentNameSelector { get; }
        public IIfFieldSpecification IfFieldSpecification { get; }
        public IComputationParametersVM<BranchExpressionField> ComputationParametersViewModel { get; }

        public bool HasNoErrors => VariableComponentNameSelector.HasNoErrors;

        public bool IsValidationPending => VariableComponentNameSelector.IsValidationPending;

        /// <summary>
        /// Handlers are attached to the selector itself, so the sender they receive is the
        /// selector, not this view model.
        /// </summary>
        public event EventHandler IsValidationPendingChanged
        {
            add { VariableComponentNameSelector.IsValidationPendingChanged += value; }
            remove { VariableComponentNameSelector.IsValidationPendingChanged -= value; }
        }

        /// <summary>
        /// Raised after each validation of the variable selector, once the HasNoErrors change has
        /// been announced.
        /// </summary>
        public event ComponentSelectionValidationEvent OnHasErrorUpdated;

        public async Task CreateMissingComponents()
        {
            // Without pending actions the task completes at once and nothing is created.
            if (VariableComponentNameSelector.HasPendingActions)
            {
                await VariableComponentNameSelector.PerformComponentActionsAsync();
            }
        }

        public void Validate()
        {
            VariableComponentNameSelector.Validate();
        }
    }
}
