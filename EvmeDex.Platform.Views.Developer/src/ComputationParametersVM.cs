/*
 * Keeps a bindable list of parameter rows for a computed variable in step with the parameters that
 * variable declares and the expressions stored on the selected field. Subclasses supply
 * SetFieldParameters, which runs each time SelectedField changes to a non-null value, and
 * UpdateFieldParametersForSelectedField. UpdateParametersForView looks the variable up by name
 * through RepositoryHelper and then either patches Parameters in place or rebuilds it from
 * FieldParameters. When a field is selected, FieldParameters must be non-null before that call.
 * ValidateParameters awaits each row's pending validation and sets AreParametersValid.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    public abstract class ComputationParametersVM<T> : BindableBase, IComputationParametersVM<T> where T : Field
    {
        /// <summary>
        /// Raised only through RaiseParametersValuesHaveChanged, always with an empty EventArgs.
        /// </summary>
        public event EventHandler ParametersValuesChanged;

        public ComputationParametersVM(IFieldPropertyGovernor fieldPropertyGovernor, IFieldEditorRepositoryHelper repositoryHelper, WritableTrimmedStringFieldProperty<IVariableField> variableName, IDialogService dialogService, IEventAggregator eventAggregator)
        {
            _fieldPropertyGovernor = fieldPropertyGovernor;
            _eventAggregator = eventAggregator;
            VariableName = variableName;
            _dialogService = dialogService;
            RepositoryHelper = repositoryHelper;
            // Going through the private setter attaches Parameters_CollectionChanged, so every
            // later Add, Clear or indexed replacement re-announces Parameters and HasParameters.
            Parameters = new ObservableCollection<FieldComputationParameter<T>>();
        }

        /// <summary>
        /// An override that does not call this base method stops item-level changes from refreshing
        /// bindings to HasParameters.
        /// </summary>
        protected virtual void Parameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Parameters");
            RaisePropertyChanged("HasParameters");
        }
        public void RaiseParametersValuesHaveChanged()
        {
            ParametersValuesChanged?.Invoke(this, new System.EventArgs());
        }

        protected abstract void SetFieldParameters();

        public abstract void UpdateFieldParametersForSelectedField(T field);

        public T SelectedField
        {
            get { return _selectedField; }
            set
            {
                // Assigning the current value does nothing. Setting null still raises the
                // notification but skips SetFieldParameters, so the existing rows stay as they
                // were.
                if (_selectedField != value)
                {
                    _selectedField = value;
                    RaisePropertyChanged("SelectedField");
                    if (SelectedField != null)
                        SetFieldParameters();
                }
            }
        }

        #region IComputationParameterVM members
        public WritableTrimmedStringFieldProperty<IVariableField> VariableName
        {
            get { return _variableName; }
            set
            {
                if (_variableName != value)
                {
                    _variableName = value;
                }
            }
        }

        public IFieldEditorRepositoryHelper RepositoryHelper
        {
            get { return _componentRepository; }
            set
            {
                if (_componentRepository != value)
                {
                    _componentRepository = value;
                    RaisePropertyChanged("RepositoryHelper");
                }
            }
        }

        protected ObservableCollection<string> FieldParameters { get; set; }

        #region Parameters

        public ObservableCollection<FieldComputationParameter<T>> Parameters
        {
            get { return _parameters; }
            private set
            {
                if (_parameters != value)
                {
                    if (_parameters != null)
                        _parameters.CollectionChanged -= Parameters_CollectionChanged;
                    _parameters = value;
                    if (_parameters != null)
                        _parameters.CollectionChanged += Parameters_CollectionChanged;
                    RaisePropertyChanged("Parameters");
                    RaisePropertyChanged("HasParameters");
                }
            }
        }

        public bool AreParametersValid
        {
            get { return _areParametersValid; }
            set
            {
                if (value != _areParametersValid)
                {
                    _areParametersValid = value;
                }
            }
        }

        /// <summary>
        /// Parameters is assigned in the constructor, so this reads a live count and does not hit a
        /// null list.
        /// </summary>
        public bool HasParameters => Parameters.Count > 0;
        
        /// <summary>
        /// Clears the rows when the name is blank or no computed-variable descriptor matches it.
        /// Otherwise the rows are shaped by the variable's declared parameters, and their
        /// expressions come from FieldParameters when a field is selected, or are left empty when
        /// none is.
        /// </summary>
        public virtual void UpdateParametersForView(string variableName)
        {
            if (string.IsNullOrWhiteSpace(variableName))
            {
                Parameters.Clear();
                return;
            }

            var component = RepositoryHelper.GetComponentDescriptorByNameAndType(variableName, CompMask.M_COMPUTED_VAR);

            if (component == null)
            {
                Parameters.Clear();
                return;
            }

            ComputedVariable cv = component.GetComponent(true) as ComputedVariable;

            if (SelectedField != null)
            {
                if (cv != null)
                {
                    List<string> paramExpressions;

                    // Fast path, taken only when the declared count, the stored count and the row
                    // count all agree. For example, with declared (a, b), stored ["x","y"] and
                    // rows a="x", b="z", only row b has its Expression set to "y". Rows keep their
                    // identity here.
                    if (cv.Parameters.Count == FieldParameters.Count && cv.Parameters.Count == Parameters.Count)
                    {
                        paramExpressions = FieldParameters.ToList();
                        for (var i = 0; i < cv.Parameters.Count; i++)
                        {
                            // A row is replaced through the indexer only when its name or type no
                            // longer matches the declaration. Replacing it discards that row's
                            // editing state.
                            if ((Parameters[i].Type != cv.Parameters[i].Type) || (Parameters[i].Name != cv.Parameters[i].Name))
                                Parameters[i] = new FieldComputationParameter<T>(cv.Parameters[i].Name, cv.Parameters[i].Type, paramExpressions[i], this, RepositoryHelper, _fieldPropertyGovernor, _eventAggregator, _dialogService);
                            else if (Parameters[i].Expression != paramExpressions[i])
                                Parameters[i].Expression = paramExpressions[i];
                        }
                        // Returning here skips the full rebuild below.
                        return;
                    }
                    else
                    {
                        // Counts differ, so the stored expressions are padded with empty strings
                        // or cut down to the declared count. For example, 3 declared parameters
                        // with ["x"] gives ["x","",""], and 1 declared parameter with ["x","y"]
                        // gives ["x"].
                        paramExpressions = new List<string>(cv.Parameters.Count);
                        for (var i = 0; i < cv.Parameters.Count; i++)
                        {
                            if (i >= FieldParameters.Count)
                                paramExpressions.Add(string.Empty);
                            else
                            {
                                var expression = FieldParameters[i];
                                paramExpressions.Add(expression);
                            }
                        }
                        // FieldParameters is rewritten in place rather than replaced, so any other
                        // holder of this same collection sees the adjusted list.
                        FieldParameters.Clear();
                        FieldParameters.AddRange(paramExpressions);
                    }
                }

                // Reached with cv null as well. FieldParameters is then left as it was, and each
                // stored expression gets an unnamed Boolean row.
                Parameters.Clear();
                // When cv is non-null, the padding above has already made the counts equal, so
                // each row takes its own declaration.
                for (var i = 0; i < FieldParameters.Count; i++)
                {
                    var parameterExpression = FieldParameters[i];
                    var compParamDef = cv == null || i >= cv.Parameters.Count ? new CompParameterDef { Type = ValType.TrueFalse } : cv.Parameters[i];
                    Parameters.Add(new FieldComputationParameter<T>(compParamDef.Name, compParamDef.Type, parameterExpression, this, RepositoryHelper, _fieldPropertyGovernor, _eventAggregator, _dialogService));
                }
            }
            else
            {
                // With no field selected, the rows mirror the declaration and carry empty
                // expressions. ValidateParameters therefore reports them invalid until each one is
                // filled.
                if (cv != null)
                {
                    Parameters.Clear();
                    foreach (var compParamDef in cv.Parameters)
                        Parameters.Add(new FieldComputationParameter<T>(compParamDef.Name, compParamDef.Type, string.Empty, this, RepositoryHelper, _fieldPropertyGovernor, _eventAggregator, _dialogService));
                }
                else
                    Parameters.Clear();
            }

        }

        /// <summary>
        /// Sets the flag to false first, so it reads false while the awaits are pending. Rows are
        /// checked in order, and checking stops at the first row that has an error or an empty
        /// expression. An empty Parameters list yields true.
        /// </summary>
        async public Task ValidateParameters()
        {
            AreParametersValid = false;
            bool pHasError = false;
            foreach (var p in Parameters)
            {
                // Awaiting the row's pending validation makes HasError reflect the finished check
                // rather than a stale one.
                if (p.ScriptEditContext?.ValidationTask != null)
                    await p.ScriptEditContext.ValidationTask;
                if (p.HasError || string.IsNullOrEmpty(p.Expression))
                {
                    pHasError = true;
                    break;
                }
            }

            // The property ends up false exactly when a failing or empty parameter was found.
            AreParametersValid = !pHasError;
        }
        #endregion
        #endregion
        /// <summary>
        /// These services are not used directly here. They are passed to each
        /// FieldComputationParameter row this class creates.
        /// </summary>
        private IFieldPropertyGovernor _fieldPropertyGovernor;
        readonly IDialogService _dialogService;
        private IEventAggregator _eventAggregator;

        private T _selectedField;
        private WritableTrimmedStringFieldProperty<IVariableField> _variableName;
        private IFieldEditorRepositoryHelper _componentRepository;
        ObservableCollection<FieldComputationParameter<T>> _parameters;
        bool _areParametersValid;
    }
}
