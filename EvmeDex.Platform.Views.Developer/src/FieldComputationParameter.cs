/*
 * One named, typed parameter of a field computation, whose value is an expression held in a
 * governed WritableFieldProperty. Edits arrive either through the Expression property or through a
 * pop-out expression editor that reads and writes via GetExpression and SetExpression. Expression
 * edits, error-state changes and removal each notify the owning parameters view model through
 * RaiseParametersValuesHaveChanged. ErrorMessage flags an undefined type or an empty expression,
 * but only while a field is selected.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer
{
    public class FieldComputationParameter<T> : BindableBase where T : Field
    {
        private static ResourceAccessor s_componentManagerResourceAccessor
            = new ResourceAccessor("ComponentManagerViewResources");

        private IComputationParametersVM<T> _computationParametersVM;

        public DelegateCommand ExpressionEditorPopupCommand { get; private set; }

        public DelegateCommand RemoveUnexpectedParameterCommand { get; private set; }

        public IScriptEditContext ScriptEditContext { get; set; }

        private PopOutExpressionEditorRequester _expressionEditorRequester;
        public string Name { get; private set; }

        private ValType _type = ValType.Undefined;
        /// <summary>
        /// Type raises no change notification, so ErrorMessage bindings do not refresh when it is
        /// reassigned.
        /// </summary>
        public ValType Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                }
            }
        }

        /// <summary>
        /// Both command lambdas read the requester and parent fields only when executed, and by
        /// then the constructor has assigned them. The parent is also handed to the expression
        /// property as its decision node through an as-cast, which yields null if the parent is not
        /// an IDecisionNode.
        /// </summary>
        public FieldComputationParameter(string name, ValType valType, string expression, IComputationParametersVM<T> computationVariableParameterWatcher, IFieldEditorRepositoryHelper repositoryHelper, IFieldPropertyGovernor governor, IEventAggregator eventAggregator, IDialogService dialogService)
        {
            Name = name;
            Type = valType;
            ScriptEditContext = repositoryHelper.CreateScriptEditContext(valType);
            ScriptEditContext.ErrorChanged += ScriptEditContext_ErrorChanged;
            ExpressionEditorPopupCommand = new DelegateCommand(() => _expressionEditorRequester.EditExpressionPopup(GetExpression, SetExpression, eventAggregator, dialogService));
            RemoveUnexpectedParameterCommand = new DelegateCommand(() =>
            {
                // Removes this instance from the parent's list, then tells the parent its values
                // changed.
                _computationParametersVM.Parameters.Remove(this);
                _computationParametersVM.RaiseParametersValuesHaveChanged();
            });
            _expressionEditorRequester = new PopOutExpressionEditorRequester(valType, repositoryHelper);
            _expression = new WritableFieldProperty<BranchExpressionField, string>(expression, governor, nameof(Expression), computationVariableParameterWatcher as IDecisionNode);
            _computationParametersVM = computationVariableParameterWatcher;
            _expression.AddChoiceChangedHandler(ExpressionChangedHandler);
        }

        private bool _hasError = false;
        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (value != _hasError)
                {
                    _hasError = value;
                    // Only the parent is told; HasError raises no PropertyChanged of its own.
                    _computationParametersVM.RaiseParametersValuesHaveChanged();
                }
            }
        }

        /// <summary>
        /// Mirrors the script context's error flag each time that context reports a change.
        /// </summary>
        private void ScriptEditContext_ErrorChanged(object sender, System.EventArgs e)
        {
            HasError = ScriptEditContext.HasError;
        }

        private WritableFieldProperty<BranchExpressionField, string> _expression;

        public string GetExpression()
        {
            return this.Expression;
        }

        public void SetExpression(string expression)
        {
            Expression = expression;
        }

        /// <summary>
        /// The getter returns ResolvedChoice, while the setter compares against and writes Choice.
        /// </summary>
        public string Expression
        {
            get { return _expression.ResolvedChoice; }
            set
            {
                if (_expression.Choice!= value)
                {
                    _expression.Choice = value;
                    RaisePropertyChanged(nameof(Expression));
                    _computationParametersVM.RaiseParametersValuesHaveChanged();
                }
            }
        }

        public bool IsErrorMessageVisible
        {
            get { return !string.IsNullOrEmpty(ErrorMessage); }
        }

        public string ErrorMessage
        {
            get
            {
                // No message appears while the parent has no selected field. Otherwise an
                // undefined type takes priority: a parameter with an undefined type and an empty
                // expression shows only the unexpected-parameter text.
                if (_computationParametersVM.SelectedField != null)
                {
                    if (Type == ValType.Undefined)
                    {
                        return FieldEditorLocResources.UnexpectedParameter;
                    }
                    else if(string.IsNullOrEmpty(Expression))
                    {
                        return FieldEditorLocResources.ExpressionEmptyWarning;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Registered for the expression property's choice changes. Because ErrorMessage depends on
        /// Expression, both error bindings are re-announced here.
        /// </summary>
        public void ExpressionChangedHandler(object sender, System.EventArgs args)
        {
            _computationParametersVM.RaiseParametersValuesHaveChanged();
            RaisePropertyChanged(nameof(IsErrorMessageVisible));
            RaisePropertyChanged(nameof(ErrorMessage));
        }
    }
}
