/*
 * Keeps an If, ElseIf, Else or EndIf field editor in step in two directions: a structured
 * comparison (variable, optional column or computation parameters, operator, compare-to value) and
 * a free-text branch expression. Edits to the structured properties go through
 * UpdatePropertiesFromWizard, which rebuilds the expression text. Edits to the expression go
 * through UpdatePropertiesFromExpression, which re-parses it with the injected parser and writes
 * the parsed parts back as choices or suggestions. The shared flag
 * _updatingPropertiesProgrammatically stops each direction from re-triggering the other through
 * the change handlers. EffectiveValueType comes from the variable type and the component found in
 * the context, and it drives the operator list, the default operator, the expression format and
 * the value-type flags.
 */
using System;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common.Validation;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Converters;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using EvmeDex.Platform.Parser.Fields;
using System.ComponentModel;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer
{
	public class IfFieldSpecification : FieldSpecificationBase<ExpressionValueFieldType>, IIfFieldSpecification
	{
		private readonly IFieldEditorComponentContext _componentContext;
		/// <summary>
		/// The parser is used statefully. ParseExpression is called first, and its VariableName,
		/// Operator, Value, SelVarColumn, Parameters, Variable and HasError are read afterwards, so
		/// those reads describe the most recent parse.
		/// </summary>
		private IComparisonParser _comparisonParser;
		/// <summary>
		/// One string per computation argument, in order; an empty string marks an argument not yet
		/// filled in. UpdateParameters and ClearParameters always replace the whole list.
		/// </summary>
		public ObservableCollection<string> Parameters { get; } = new ObservableCollection<string>();
		/// <summary>
		/// These two flags are written only by AppendParameters, so they describe Parameters as of
		/// the last expression build, not the live collection.
		/// </summary>
		private bool _doesAnyParameterHaveChoice;
		private bool _areParametersCompleted;
		private bool _isSelectionVariable;
        private bool _isSingleSelectVariable;
        private bool _hasPrecedingExtendibleEndIf;
		private IfFieldTypes _availableIfFieldTypes;
		private ValType _effectiveValueType;
		private bool _hasTextValueType;
		private bool _hasNumberValueType;
		private bool _hasDateValueType;
		private bool _hasRecordValueType;
		private bool _isMultipleSelectable;
		private bool _hasExpression;
		private bool _hasCompleteComparison;
		private bool _hasCompleteCondition;
		/// <summary>
		/// Re-entrancy guard shared by both sync directions. Setting Expression from the wizard
		/// fires the Expression handlers, and setting wizard choices from a parse fires the wizard
		/// handlers; this flag turns those nested calls into no-ops.
		/// </summary>
		private bool _updatingPropertiesProgrammatically;

		public IfFieldSpecification(
            IFieldSpecification parent, 
            IFieldEditorComponentContext componentContext, 
            IComparisonParser comparisonParser)
            : base(parent, null)
        {
            _componentContext = componentContext;
            _comparisonParser = comparisonParser;

            // VariableType starts at CompType.lastType, the same value IfConditionTypeToCompType
            // returns for non-variable conditions. The other properties start empty or none.
            IfFieldType = new ObservedFieldProperty<IfFieldTypes>(IfFieldTypes.None, this, parent, nameof(IfFieldType));
            IfConditionType = new FieldProperty<ExpressionValueFieldType>(ExpressionValueFieldType.none, this, parent, nameof(IfConditionType));
            VariableType = new FieldProperty<CompType>(CompType.lastType, this, parent, nameof(VariableType));
            VariableName = new FieldProperty<string>(string.Empty, this, parent, nameof(VariableName));
            SelVarColumn = new FieldProperty<string>(string.Empty, this, parent, nameof(SelVarColumn));
            Operator = new FieldProperty<ComparisonOperator>(ComparisonOperator.none, this, parent, nameof(Operator));
            CompareToValue = new FieldProperty<string>(string.Empty, this, parent, nameof(CompareToValue));
            Expression = new WritableFieldProperty<BranchExpressionField, string>(string.Empty, parent, nameof(Expression), this);

            AvailableIfFieldTypes = IfFieldTypes.All;

            DecisionProperty = IfConditionType;

            // IfConditionType and VariableType are not registered as value properties; the
            // handlers below keep VariableType in step with IfConditionType instead.
            AddValueProperty(IfFieldType);
            AddValueProperty(VariableName);
			AddValueProperty(SelVarColumn);
            AddValueProperty(Operator);
            AddValueProperty(CompareToValue);
            AddValueProperty(Expression);

			// Choice and suggestion changes go to the same refresh methods, so a value entered by
			// the user and one filled in from a parse take the same path. IfConditionType reaches
			// VariableTypeChanged only indirectly, by writing VariableType.
			VariableType.AddChoiceChangedHandler((sender, args) => VariableTypeChanged());
			IfConditionType.AddChoiceChangedHandler((sender, args) => IfConditionTypeChoiceChanged());

			VariableType.AddSuggestionChangedHandler((sender, args) => VariableTypeChanged());
			IfConditionType.AddSuggestionChangedHandler((sender, args) => IfConditionTypeSuggestionChanged());

			VariableName.AddChoiceChangedHandler((sender, args) => VariableNameChanged());
			VariableName.AddSuggestionChangedHandler((sender, args) => VariableNameChanged());
			
			Operator.AddChoiceChangedHandler((sender, args) => OperatorChanged());
			Operator.AddSuggestionChangedHandler((sender, args) => OperatorChanged());

			CompareToValue.AddChoiceChangedHandler((sender, args) => CompareToValueChanged());
			CompareToValue.AddSuggestionChangedHandler((sender, args) => CompareToValueChanged());

			// During a wizard-driven rebuild the guard flag reduces these calls to a completeness
			// check.
			Expression.AddChoiceChangedHandler((sender, args) => UpdatePropertiesFromExpression());
			Expression.AddSuggestionChangedHandler((sender, args) => UpdatePropertiesFromExpression());

			// Unlike the other properties, the column listens on its resolved choice rather than
			// on separate choice and suggestion handlers.
			SelVarColumn.AddResolvedChoiceChangedHandler((s, e) => SelVarColumnChanged());

            // Any add, remove or update of components can change which operators apply, so the
            // list is always rebuilt. The option list is rebuilt only when the updated item is the
            // MultipleChoiceVariable whose name exactly matches the current variable name.
            _componentContext.ComponentCollectionChanged += (s, e) =>
            {
                UpdateAvailableOperators();
                if (e.Action == ComponentCollectionChangedAction.Update && e.Item != null && e.Item is MultipleChoiceVariable && e.Item.Name.Equals(VariableName.ResolvedChoice))
                {
                    UpdateMultChoiceOptions();
                }
            };
        }

		/// <summary>
		/// UpdateAvailableOperators already refreshes EffectiveValueType. The second refresh and
		/// the default operator then reflect the new column, and the default is applied only if no
		/// operator is chosen yet.
		/// </summary>
		private void SelVarColumnChanged()
		{
			UpdateAvailableOperators();
			UpdateEffectiveValueType();
			SetDefaultOperatorForCompType(EffectiveValueType);

			// Column change should also force an update to the expression, regardless of whether
			// the current field type is a decision type.
			UpdatePropertiesFromWizard();
		}

		private void IfConditionTypeSuggestionChanged()
		{
			// Non-variable condition types map to CompType.lastType, so the VariableType
			// suggestion is reset rather than left stale.
			VariableType.SetSuggestion(IfConditionTypeToCompType(IfConditionType.Suggestion));
		}

		private void IfConditionTypeChoiceChanged()
		{
			VariableType.Choice = IfConditionTypeToCompType(IfConditionType.Choice);
		}

		/// <summary>
		/// For example, expressionType or none returns lastType; any other condition type is
		/// converted through ExpressionValueFieldTypeConverter.
		/// </summary>
		private CompType IfConditionTypeToCompType(ExpressionValueFieldType ifType)
		{
			if (IsVariableType(ifType))
			{
				return ExpressionValueFieldTypeConverter.ToCompType(ifType);
			}
			return CompType.lastType;
		}

		private void OperatorChanged()
		{
			// For a computed variable, rebuilding the expression first also runs AppendParameters,
			// which refreshes the parameter flags that the completeness check reads.
			UpdatePropertiesFromWizard();
			UpdateHasCompleteCondition();
		}

		public override void ClearAllFieldProperties()
		{
			base.ClearAllFieldProperties();
			// After the base clears the properties, the field-type list is emptied, which raises
			// AvailableIfFieldTypesChanged if it was not already None. The operator and option
			// lists are then recomputed against the cleared properties.
			AvailableIfFieldTypes = IfFieldTypes.None;
			UpdateAvailableOperators();
			UpdateMultChoiceOptions();
		}

		private void VariableTypeChanged()
		{
			// Parameters belong to one computation, so they are dropped on every type change.
			// VariableNameChanged reloads them when the type is a computed variable.
			ClearParameters();
			UpdateAvailableOperators();
			UpdateMultChoiceOptions();
			UpdateIsMultipleSelectable();
			UpdateEffectiveValueType();
			UpdateIsSelectionVariable();
            UpdateIsSingleSelectVariable();
			
			// MultWhich and SelWhat variable types have a ValType of Undefined,
			// until the user chooses an option for them.  So when we try to update
			// the available operators here, based on the effective value type,
			// we fail to find any, and we end up thinking the Where/When decision
			// is malformed.  So set defaults for these vars, which will then have
			// ValTypes of Record.  But only set defaults when the variable type has
			// changed, not when the name of the variable has changed, so we don't
			// override user choices.
			SetDefaultOperatorForCompType(EffectiveValueType);

			UpdateHasCompleteCondition();
		}

		/// <summary>
		/// This method ensures that there is a default choice for the operator,
		/// if there is no choice already.
		/// </summary>
		private void SetDefaultOperatorForCompType(ValType varType)
		{
			// An existing operator choice is never overwritten, so a type change keeps what the
			// user picked.
			if (Operator.Choice != ComparisonOperator.none)
			{
				return;
			}

			// This point is reached only with no operator choice, so clearing here only drops a
			// stale suggestion before a default is set.
			Operator.ClearAll();
			ComparisonOperator defaultOp = ComparisonOperator.none;

			// A multi-select condition always defaults to Contains whatever its value type.
			// Otherwise, for example, Text gives Equal, TrueFalse gives IsTrue and TextList or
			// Record gives Contains.
			if (IfConditionType.ResolvedChoice == ExpressionValueFieldType.multiSelectVarType)
			{
				defaultOp = ComparisonOperator.Contains;
			}
			else
			{
				switch (varType)
				{
					case ValType.Text:
					case ValType.Number:
					case ValType.Date:
						defaultOp = ComparisonOperator.Equal;
						break;
					case ValType.TrueFalse:
						defaultOp = ComparisonOperator.IsTrue;
						break;
					case ValType.MultipleChoice:
						defaultOp = ComparisonOperator.Equal;
						break;
					case ValType.Record:
						defaultOp = ComparisonOperator.Contains;
						break;
					case ValType.TextList:
					case ValType.NumberList:
					case ValType.DateList:
					case ValType.TrueFalseList:
						defaultOp = ComparisonOperator.Contains;
						break;
				}
			}

			// Value types without a case, such as Undefined or RecordList, leave the operator
			// cleared with no choice.
			if (defaultOp != ComparisonOperator.none)
			{
				Operator.Choice = defaultOp;
			}
		}

		private void VariableNameChanged()
		{
			// A computed variable's name decides its result type and its argument count. The full
			// type-change refresh therefore runs again, which clears Parameters, and then one
			// empty slot is loaded per parameter the named computation declares.
			if (VariableType.ResolvedChoice == CompType.compVarType)
			{
				VariableTypeChanged();
				UpdateParameters(VariableName.ResolvedChoice);
			}

			// The expression is rebuilt before the operator list is refreshed, so it uses the
			// operator still chosen.
			UpdatePropertiesFromWizard();
			UpdateAvailableOperators();
			UpdateMultChoiceOptions();
			UpdateIsMultipleSelectable();
			UpdateHasCompleteCondition();
		}

		private void UpdateEffectiveValueType()
		{
			// Computed and selection variables need the named component to find their value type,
			// and an unknown computation gives Undefined. Every other type maps directly through
			// VarTypeToValueType.
			CompType varType = VariableType.ResolvedChoice;

			if (varType == CompType.compVarType)
			{
				ComputedVariable computedVariable = GetVariable<ComputedVariable>();
				EffectiveValueType = computedVariable != null ? computedVariable.ResultType : ValType.Undefined;
				return;
			}

			if (varType == CompType.singleSelectVarType)
			{
				EffectiveValueType = ComponentHelper.GetEffectiveSingleSelectValueType(
					_componentContext.FindComponent, 
					VariableName.ResolvedChoice, 
					SelVarColumn.ResolvedChoice);
				return;
			}

			if (varType == CompType.multiSelectVarType)
			{
				EffectiveValueType = ComponentHelper.GetEffectiveMultiSelectValueType(
					_componentContext.FindComponent,
					VariableName.ResolvedChoice);
				return;
			}

			// A null result is stored as Undefined, so EffectiveValueType always holds a concrete
			// ValType.
			ValType? effectiveValueType = VarTypeToValueType(varType);
			EffectiveValueType = effectiveValueType != null ? (ValType)effectiveValueType : ValType.Undefined;
		}

		private void UpdateIsSelectionVariable()
		{
			CompType variableType = VariableType.ResolvedChoice;
			// Both single-select and multi-select variables count as selection variables;
			// IsSingleSelectVariable separates the first case.
			IsSelectionVariable = variableType == CompType.singleSelectVarType || variableType == CompType.multiSelectVarType;
		}

        private void UpdateIsSingleSelectVariable()
        {
            CompType variableType = VariableType.ResolvedChoice;
            IsSingleSelectVariable = variableType == CompType.singleSelectVarType;
        }

        /// <summary>
        /// Public entry point that runs the same refresh as a change to VariableName.
        /// </summary>
        public void UpdateVariable()
		{
			VariableNameChanged();
		}

		private void CompareToValueChanged()
		{
			UpdatePropertiesFromWizard();
			UpdateHasCompleteCondition();
		}

		public ObservedFieldProperty<IfFieldTypes> IfFieldType { get; private set; }
		public FieldProperty<ExpressionValueFieldType> IfConditionType { get; private set; }
		public FieldProperty<CompType> VariableType { get; private set; }
		public FieldProperty<string> VariableName { get; private set; }
		public FieldProperty<string> SelVarColumn { get; private set; }
		public FieldProperty<ComparisonOperator> Operator { get; private set; }
		public FieldProperty<string> CompareToValue { get; private set; }
		public WritableFieldProperty<BranchExpressionField, string> Expression { get; private set; }

		public bool IsSelectionVariable
		{
			get { return _isSelectionVariable; }
			set
			{
				if (value != _isSelectionVariable)
				{
					_isSelectionVariable = value;
					RaisePropertyChanged(nameof(IsSelectionVariable));
				}
			}
		}

		public bool IsSingleSelectVariable
		{
			get { return _isSingleSelectVariable; }
			set
			{
				if (_isSingleSelectVariable != value)
				{
					_isSingleSelectVariable = value;
					RaisePropertyChanged(nameof(IsSingleSelectVariable));
				}
			}
		}

		public bool HasPrecedingExtendibleEndIf
		{
			get { return _hasPrecedingExtendibleEndIf; }
			set
			{
				if (value != _hasPrecedingExtendibleEndIf)
				{
					_hasPrecedingExtendibleEndIf = value;
					RaisePropertyChanged(nameof(HasPrecedingExtendibleEndIf));
				}
			}
		}

		public IfFieldTypes AvailableIfFieldTypes
		{
			get { return _availableIfFieldTypes; }
			set { SetAvailableIfFieldTypes(value, true); }
		}

		/// <summary>
		/// The event fires only when the value actually changes, so setting the same flags again is
		/// silent.
		/// </summary>
		public void SetAvailableIfFieldTypes(IfFieldTypes newAvailableTypes, bool makeParentChoices)
		{
			if (newAvailableTypes != _availableIfFieldTypes)
			{
				_availableIfFieldTypes = newAvailableTypes;
				AvailableIfFieldTypesChanged?.Invoke(this, new System.EventArgs());
			}
		}

		public event System.EventHandler ParametersLoaded;
		public event System.EventHandler AvailableIfFieldTypesChanged;

        private ObservableCollection<ComparisonOperatorEx> _availableOperators = new ObservableCollection<ComparisonOperatorEx>();
		public ObservableCollection<ComparisonOperatorEx> AvailableOperators
		{
			get { return _availableOperators; }
			set
			{
				if (value != _availableOperators)
				{
					_availableOperators = value;
					RaisePropertyChanged(nameof(AvailableOperators));
				}
			}
		}

		/// <summary>
		/// Only MultipleChoiceVariable and ComputedVariable can be looked up; any other T returns
		/// null. A result is returned only when the current variable type matches T's type, the
		/// name is valid, and the found component really is a T.
		/// </summary>
		private T GetVariable<T>() where T : Variable
		{
			CompType variableTypeToLookup;
			if (typeof(T) == typeof(MultipleChoiceVariable))
			{
				variableTypeToLookup = CompType.multChoiceVarType;
			}
			else if (typeof(T) == typeof(ComputedVariable))
			{
				variableTypeToLookup = CompType.compVarType;
			}
			else
			{
				return null;
			}

			CompType variableType = VariableType.ResolvedChoice;
			string variableName = VariableName.ResolvedChoice;
			T variable = null;

			// The name is validated before lookup, so an invalid or empty name returns null
			// without querying the context.
			if (variableType == variableTypeToLookup && Component.IsValidName(variableName, variableTypeToLookup, out string errMsg))
			{
				Component component = _componentContext.FindComponent(variableName, variableTypeToLookup);
				if (component is T)
				{
					variable = (T)component;
				}
			}
			return variable;
		}

		private void UpdateAvailableOperators()
		{
			// The operator choice and suggestion are captured before the list is cleared and
			// written back at the end, so the current operator survives the rebuild.
			ComparisonOperator curOpChoice = Operator.Choice;
			ComparisonOperator curOpSuggestion = Operator.Suggestion;

			MultipleChoiceVariable multChoice = GetVariable<MultipleChoiceVariable>();
			// GetOperators is keyed on EffectiveValueType, so it and the selection flags must be
			// refreshed before the list is built.
			UpdateEffectiveValueType();
			UpdateIsSelectionVariable();
            UpdateIsSingleSelectVariable();
			string variableName = VariableName.ResolvedChoice;
			string value = CompareToValue.ResolvedChoice;

			AvailableOperators.Clear();

			// A multi-select condition gets a fixed operator set that does not depend on the
			// effective value type.
			if (IfConditionType.ResolvedChoice == ExpressionValueFieldType.multiSelectVarType)
			{
				foreach (OperatorTextToken opToken in ComparisonOperatorInfo.GetMultipleSelectOperators())
				{
					AvailableOperators.Add(CreateComparisonOperatorEx(opToken.Operator, opToken.ValType));
				}
			}
			else
			{
				foreach (OperatorTextToken opToken in ComparisonOperatorInfo.GetOperators(
					EffectiveValueType, variableName, _componentContext))
				{
					AvailableOperators.Add(CreateComparisonOperatorEx(opToken.Operator, opToken.ValType));
				}
			}

			// We don't currently bind a choice item to the operator list box,
			// but we did at one point.  To ensure that the choice item is
			// present in the available operators, if the current choice exists,
			// add it. This protects against the unlikely case that the choice
			// item exists but disappears from our list.
			if (curOpChoice != ComparisonOperator.none)
			{
				if (!AvailableOperators.Any(op => op.Token == curOpChoice))
				{
					// The missing operator goes first, labelled with the generic
					// choose-an-operator text rather than its own name.
					AvailableOperators.Insert(0,
								 new ComparisonOperatorEx(curOpChoice, FieldEditorLocResources.ChooseAnOperator));
				}
			}

			Operator.SetSuggestion(curOpSuggestion);
			Operator.Choice = curOpChoice;
		}

		private ComparisonOperatorEx CreateComparisonOperatorEx(ComparisonOperator token, ValType valType)
		{
			return new ComparisonOperatorEx(token, GetPrettyText(token, valType));
		}

		private string GetPrettyText(ComparisonOperator op, ValType valType)
		{
			return ComparisonOperatorInfo.GetOperatorPrettyText(op, valType);
		}

		private ObservableCollection<string> _multChoiceOptions = new ObservableCollection<string>();
		public ObservableCollection<string> MultChoiceOptions
		{
			get { return _multChoiceOptions; }
			set
			{
				if (_multChoiceOptions != value)
				{
					_multChoiceOptions = value;
					RaisePropertyChanged(nameof(MultChoiceOptions));
				}
			}
		}

		private void UpdateMultChoiceOptions()
		{
			// The list is always emptied first. It is refilled only for a multiple-choice variable
			// with a valid name that resolves to a MultipleChoiceVariable, so any other case
			// leaves it empty.
			MultChoiceOptions.Clear();
			string variableName = VariableName.ResolvedChoice;

			if (VariableType.ResolvedChoice == CompType.multChoiceVarType && Component.IsValidName(variableName, out string errorMessage))
			{
				MultipleChoiceVariable multChoice = _componentContext.FindComponent(VariableName.ResolvedChoice) as MultipleChoiceVariable;

				if (multChoice != null)
				{

					foreach (Option opt in multChoice.Options)
					{
						MultChoiceOptions.Add(opt.Name);
					}
				}
			}
		}

		public ValType EffectiveValueType
		{
			get { return _effectiveValueType; }
			set
			{
				// This setter has no equality check, so every assignment raises both notifications
				// and recomputes completeness. In turn, HasCompleteConditionChanged is raised on
				// every assignment.
				_effectiveValueType = value;
				RaisePropertyChanged(nameof(ShowValueField));
				RaisePropertyChanged(nameof(EffectiveValueType));
				UpdateHasCompleteCondition();
				UpdateHasTextValueType();
				UpdateHasNumberValueType();
				UpdateHasDateValueType();
				UpdateHasRecordValueType();
			}
		}

		public bool HasTextValueType
		{
			get { return _hasTextValueType; }
			set
			{
				if (_hasTextValueType != value)
				{
					_hasTextValueType = value;
					RaisePropertyChanged(nameof(HasTextValueType));
				}
			}
		}

		private void UpdateHasTextValueType()
		{
			HasTextValueType = EffectiveValueType == ValType.Text || EffectiveValueType == ValType.TextList;
		}

		public bool HasNumberValueType
		{
			get { return _hasNumberValueType; }
			set
			{
				if (_hasNumberValueType != value)
				{
					_hasNumberValueType = value;
					RaisePropertyChanged(nameof(HasNumberValueType));
				}
			}
		}

		private void UpdateHasNumberValueType()
		{
			HasNumberValueType = EffectiveValueType == ValType.Number || EffectiveValueType == ValType.NumberList;
		}

		public bool HasDateValueType
		{
			get { return _hasDateValueType; }
			set
			{
				if (_hasDateValueType != value)
				{
					_hasDateValueType = value;
					RaisePropertyChanged(nameof(HasDateValueType));
				}
			}
		}

		private void UpdateHasDateValueType()
		{
			HasDateValueType = EffectiveValueType == ValType.Date || EffectiveValueType == ValType.DateList;
		}

		public bool HasRecordValueType
		{
			get { return _hasRecordValueType; }
			set
			{
				if (_hasRecordValueType != value)
				{
					_hasRecordValueType = value;
					RaisePropertyChanged(nameof(HasRecordValueType));
				}
			}
		}

		private void UpdateHasRecordValueType()
		{
			HasRecordValueType = EffectiveValueType == ValType.Record;
		}

		public bool ShowValueField
		{
			get
			{
				// Only TrueFalse comparisons (IsTrue or IsNotTrue) take no right operand, so the
				// value input is hidden just for that type.
				return EffectiveValueType != ValType.TrueFalse;
			}
		}

		public bool IsMultipleSelectable
		{
			get { return _isMultipleSelectable; }
			set
			{
				if (_isMultipleSelectable != value)
				{
					_isMultipleSelectable = value;
					RaisePropertyChanged(nameof(IsMultipleSelectable));
				}
			}
		}

		private void UpdateIsMultipleSelectable()
		{
			MultipleChoiceVariable multChoice = GetVariable<MultipleChoiceVariable>();
			// True only when the current variable resolves to a MultipleChoiceVariable that allows
			// multiple selection.
			IsMultipleSelectable = multChoice != null && multChoice.MultipleSelect;
		}

		public bool HasExpression
		{
			get { return _hasExpression; }
			set
			{
				if (value != _hasExpression)
				{
					_hasExpression = value;
					RaisePropertyChanged(nameof(HasExpression));
				}
			}
		}

		public bool HasCompleteComparison
		{
			get { return _hasCompleteComparison; }
			private set
			{
				if (value != _hasCompleteComparison)
				{
					_hasCompleteComparison = value;
					RaisePropertyChanged(nameof(HasCompleteComparison));
				}
			}
		}

		private bool AreComparisonPropertiesComplete()
		{
			// For example, a TrueFalse variable with IsTrue and an empty value is complete, while
			// a Text variable with Equal and an empty value is not. Name and operator must be
			// actual choices; suggestions do not count.
			bool hasCompValue = CompareToValue.ResolvedChoice != "";
			return VariableName.HasChoice
				   && Operator.HasChoice && Operator.Choice != ComparisonOperator.none
				   && AreAllParametersCompletedAndHaveChoices
				   && (hasCompValue || EffectiveValueType == ValType.TrueFalse);
		}

		public bool HasCompleteCondition
		{
			get { return _hasCompleteCondition; }
			private set
			{
				// The setter has no equality check, so listeners are notified on every
				// recomputation, not only on changes.
				_hasCompleteCondition = value;
				RaiseHasCompleteConditionChanged();
			}
		}

		public event System.EventHandler HasCompleteConditionChanged;

		private void RaiseHasCompleteConditionChanged()
		{
			HasCompleteConditionChanged?.Invoke(this, new System.EventArgs());
		}

		private void UpdateHasCompleteCondition()
		{
			// A condition type of none matches neither branch and so is never complete.
			bool hasCondition = false;
			ExpressionValueFieldType ifConditionType = IfConditionType.ResolvedChoice;

			if (IsVariableType(ifConditionType))
			{
				// Trailing whitespace is trimmed before the name is validated, so a name typed
				// with a trailing space still counts.
				hasCondition = AreComparisonPropertiesComplete()
							   && Component.IsValidName(VariableName.ResolvedChoice.TrimEnd(), out var errMsg)
							   && !IsMissingSingleSelectColumn();
			}
			else if (ifConditionType == ExpressionValueFieldType.expressionType)
			{
				hasCondition = Expression.ResolvedChoice != "";
			}

			HasCompleteCondition = hasCondition;
		}

		private bool IsMissingSingleSelectColumn()
		{
			// A name that resolves to a single-select variable whose effective value type is still
			// Undefined counts as missing its column; for any other variable kind this check is
			// false.
			if (_componentContext.FindComponent(VariableName.ResolvedChoice, CompMask.M_SINGLE_SELECT_VAR) is SingleSelectVariable singleSelectVariable)
			{
				if (EffectiveValueType == ValType.Undefined)
				{
					return true;
				}
			}
			return false;
		}

		public bool HasParameters
		{
			get { return Parameters.Any(); }
		}

		public void ApplyUpperPropertiesToDecisionTree(Field field)
		{
			// Preserve the Choices on our properties, but update suggestions to match the field data, for which we parse and 
			// validate.
			if (field is BranchExpressionField)
			{
				// An IfExpressionField maps to If and any other branch expression field maps to
				// ElseIf; Else and EndIf fields carry no expression and set only the field type.
				BranchExpressionField branchExpressionField = (BranchExpressionField)field;

				if (field is IfExpressionField)
				{
					IfFieldType.Choice = IfFieldTypes.If;
				}
				else
				{
					IfFieldType.Choice = IfFieldTypes.ElseIf;
				}

				// Note that we're "updating" the bound choice and suggestion properties in regard
				// to the FIELD.  This is different than the updating of the choice and suggestion 
				// properties that occurs when the user changes the corresponding properties on the 
				// wizard.  There, the choice properties are preserved, or suggestions populated, based
				// on whether or not there is a parse error.  Preserving the choice values when there
				// is an error is desirable so that the user can try to fix it up.  
				// Here, we're not preserving any choices.  
				IfConditionType.Choice = _comparisonParser.ParseExpression(branchExpressionField.Expression);
				Expression.Choice = branchExpressionField.Expression;
				VariableName.Choice = _comparisonParser.VariableName;
				Operator.Choice = _comparisonParser.Operator;
				CompareToValue.Choice = _comparisonParser.Value;

				// Parameters are loaded only for computed variables and the column only for
				// single-select ones; otherwise those properties keep their earlier values.
				if (IfConditionType.Choice == ExpressionValueFieldType.compVarType)
				{
					UpdateParameters(_comparisonParser.Parameters);
				}

				if (IfConditionType.Choice == ExpressionValueFieldType.singleSelectVarType)
				{
					SelVarColumn.Choice = _comparisonParser.SelVarColumn;
				}

				MultChoiceOptions.Clear();
				// Options are filled only when the parser resolved a MultipleChoiceVariable and
				// reported selected options; otherwise the list is left empty.
				if (_comparisonParser.Variable is MultipleChoiceVariable multChoice && _comparisonParser.MultipleSelectedOptions != null)
				{
					foreach (Option opt in multChoice.Options)
					{
						MultChoiceOptions.Add(opt.Name);
					}
				}
			}
			else if (field is ElseField)
			{
				IfFieldType.Choice = IfFieldTypes.Else;
			}
			else if (field is EndIfField)
			{
				IfFieldType.Choice = IfFieldTypes.EndIf;
			}
		}

		public bool IsExpressionInsertable(out string errMsg)
		{
			// Only variable-based conditions have a name to check. Expression conditions always
			// pass, with an empty message.
			if (IsVariableType(IfConditionType.ResolvedChoice))
			{
				return FieldEditorUtil.FilterBadComponentName(VariableName.ResolvedChoice, out errMsg, FieldEditorLocResources.DialogName, false);
			}

			errMsg = string.Empty;
			return true;
		}

		public static bool IsVariableType(ExpressionValueFieldType type)
		{
			// Every condition type except a free-form expression and none counts as
			// variable-based, including single-select, multi-select and computed kinds.
			return type != ExpressionValueFieldType.expressionType &&
				   type != ExpressionValueFieldType.none;
		}

		private void UpdatePropertiesFromExpression()
		{
			// When this runs nested inside a wizard-driven rebuild, the parse is skipped and only
			// the completeness check below runs.
			if (!_updatingPropertiesProgrammatically)
			{
				_updatingPropertiesProgrammatically = true;

				ExpressionValueFieldType parsedIfConditionType = _comparisonParser.ParseExpression(Expression.ResolvedChoice);
				if (IsVariableType(parsedIfConditionType))
				{
					// UpdatePropertiesFromVariableExpression ends by clearing Parameters, so for a
					// computed variable they must be reloaded from the parse right after it.
					UpdatePropertiesFromVariableExpression();

					if (VariableType.ResolvedChoice == CompType.compVarType)
					{
						UpdatePropertiesFromComputationExpression();
					}
				}
				else if (parsedIfConditionType == ExpressionValueFieldType.expressionType)
				{
					MultChoiceOptions.Clear();
					VariableName.ClearAll();
					IfConditionType.ClearSuggestion();
					Operator.ClearAll();
					CompareToValue.ClearAll();
					HasCompleteComparison = false;
				}

				// A choice or suggestion of an empty string counts as no expression.
				HasExpression = Expression.ResolvedChoice != "";

				_updatingPropertiesProgrammatically = false;
			}
			UpdateHasCompleteCondition();
		}

		private void UpdatePropertiesFromVariableExpression()
		{
			bool updatedVariableName = false;
			bool updatedOperator = false;
			bool updatedMultipleSelectOptions = false;
			bool operatorMatched = false;

			// On a parse error nothing is written back, and only the parameters are cleared below.
			if (!_comparisonParser.HasError)
			{
				// If there are no parsing errors, try to use the Choice setter on wizard properties. This will additionally require
				// that the parameters are valid.

				MultChoiceOptions.Clear();

				// The choice path needs an expression choice and a recognised variable type. With
				// an empty parsed name it leaves the wizard fields as they were and skips the
				// suggestion path too.
				if (Expression.HasChoice
					&& _comparisonParser.VariableType != CompType.lastType)
				{
					operatorMatched = true;
					if (_comparisonParser.VariableName != string.Empty)
					{
						VariableName.Choice = _comparisonParser.VariableName;
						if (_comparisonParser.VariableType == CompType.singleSelectVarType)
						{
							SelVarColumn.Choice = _comparisonParser.SelVarColumn;
						}
						updatedVariableName = true;

						if (_comparisonParser.Operator != ComparisonOperator.none)
						{
							Operator.Choice = _comparisonParser.Operator;
							CompareToValue.Choice = _comparisonParser.Value;
							bool hasCompValue = CompareToValue.ResolvedChoice != "";
							bool hasOperator = Operator.HasChoice && Operator.Choice != ComparisonOperator.none;
							// Mirrors AreComparisonPropertiesComplete but without the
							// name-validity check; the parameter flags come from the last
							// AppendParameters run.
							HasCompleteComparison = VariableName.HasChoice && hasOperator && AreAllParametersCompletedAndHaveChoices
													&& (hasCompValue || EffectiveValueType == ValType.TrueFalse);
							UpdateMultChoiceOptions();

							updatedOperator = true;
						}
					}
				}

				// If the expression field doesn't have a choice (like "goto a machine" or a syntax error), or, there are parsing errors, 
				// then populate all of the available wizard fields using suggestions instead of choices.

				if (!operatorMatched && !updatedVariableName)
				{
					VariableName.ClearChoice();
					VariableName.SetSuggestion(_comparisonParser.VariableName);

					if (!updatedOperator)
					{
						Operator.ClearChoice();
						Operator.SetSuggestion(_comparisonParser.Operator);
						CompareToValue.ClearChoice();
						CompareToValue.SetSuggestion(_comparisonParser.Value);

						// A multiple-select variable counts as having a value when it has options;
						// any other needs a non-empty compare-to value.
						bool hasMultSelValues = IsMultipleSelectable && MultChoiceOptions.Count > 0;
						bool hasSingleSelValue = !IsMultipleSelectable && CompareToValue.ResolvedChoice != "";

						bool hasRightOperandValue = hasMultSelValues || hasSingleSelValue;

						// A record variable needs no right operand, so a suggested name and
						// operator are enough.
						HasCompleteComparison = VariableName.HasSuggestion
											   && Operator.HasSuggestion
											   && (hasRightOperandValue || VariableType.ResolvedChoice == CompType.recordVarType);
					}
				}
			}
			// This runs on every path, including parse errors, so the caller must reload
			// parameters for computed variables.
			ClearParameters();
		}

		private void UpdatePropertiesFromComputationExpression()
		{
			UpdateParameters(_comparisonParser.Parameters);
			// Only ever narrows the result: a comparison already incomplete stays incomplete.
			HasCompleteComparison = HasCompleteComparison && AreAllParametersCompletedAndHaveChoices;
		}

		private ValType? VarTypeToValueType(CompType varType)
		{
			// Mapping used for scalar variable kinds, for example numberVarType to Number. Unknown
			// kinds give Undefined, and a computed variable gives its computation's ValType, or
			// null if none is found.
			switch (varType)
			{
				case CompType.textVarType:
					return ValType.Text;
				case CompType.numberVarType:
					return ValType.Number;
				case CompType.dateVarType:
					return ValType.Date;
				case CompType.trueFalseVarType:
					return ValType.TrueFalse;
				case CompType.multChoiceVarType:
					return ValType.MultipleChoice;
				case CompType.compVarType:
					{
						ComputedVariable computedVariable = GetVariable<ComputedVariable>();
						return computedVariable?.ValType;
					}

				default:
					return ValType.Undefined;
			}
		}

		private CompType ValueTypeToVarType(ValType valueType)
		{
			// Inverse of the scalar mapping for the five basic value types; any other value type,
			// such as lists or Record, gives lastType.
			switch (valueType)
			{
				case ValType.Text:
					return CompType.textVarType;
				case ValType.Number:
					return CompType.numberVarType;
				case ValType.Date:
					return CompType.dateVarType;
				case ValType.TrueFalse:
					return CompType.trueFalseVarType;
				case ValType.MultipleChoice:
					return CompType.multChoiceVarType;
				default:
					return CompType.lastType;
			}
		}


		/// <summary>
		/// Rebuilds the expression and the HasCompleteComparison properties based on 
		/// the current values of the other Wizard properties (such as VariableName,
		/// Operator, and CompareToValue).
		/// </summary>
		public void UpdatePropertiesFromWizard()
		{
			// Free-form expression conditions have no wizard parts, so their Expression is left
			// untouched.
			if (IsVariableType(IfConditionType.ResolvedChoice))
			{
				UpdatePropertiesFromComparison();
			}
		}

		private void UpdatePropertiesFromComparison()
		{
			if (_updatingPropertiesProgrammatically)
			{
				return;
			}

			// Set before the expression is written, so the Expression handlers fired below do not
			// parse the text back into the wizard.
			_updatingPropertiesProgrammatically = true;


			// Build a new expression
			string newExpression = BuildExpressionFromComparison();

			bool hasCompValue = CompareToValue.ResolvedChoice != "";
			bool hasVar = VariableName.ResolvedChoice != string.Empty;
			HasCompleteComparison = hasVar
									&& Operator.ResolvedChoice != ComparisonOperator.none
									&& (hasCompValue || EffectiveValueType == ValType.TrueFalse)
									&& AreAllParametersCompletedAndHaveChoices;

			// Update suggestion for Expression, update Choice if necessary
			HasExpression = Expression.ResolvedChoice != "";
			// If any wizard part is an actual choice, the rebuilt text becomes the expression
			// choice; if all are only suggestions, it stays a suggestion, so parsed guesses are
			// not promoted to choices.
			if (VariableName.HasChoice || Operator.HasChoice || CompareToValue.HasChoice)
			{
				Expression.Choice = newExpression;
			}
			else
			{
				Expression.ClearChoice();
				Expression.SetSuggestion(newExpression);
			}

			_updatingPropertiesProgrammatically = false;
		}

		private string BuildExpressionFromComparison()
		{
			// For example, a TrueFalse Flag gives a bare name, a TextList gives a contains form
			// and a Number gives name, operator token and value. Record and RecordList also take
			// the list form.
			if (EffectiveValueType == ValType.TrueFalse)
			{
				return BuildExpressionFromTrueFalseComparison();
			}

			if (IsListValueType(EffectiveValueType))
			{
				return BuildExpressionFromListComparison();
			}

			return BuildExpressionFromTextNumberDateComparison();
		}

		private string BuildExpressionFromTrueFalseComparison()
			// Handling is such that an existing Boolean variable cannot have an operator of =.
			// It's either Is True, which has no rvalue, or Is False, which is NOT, no rvalue.
		{
			// For example, Flag with IsNotTrue gives NOT Flag, and with any other operator just
			// Flag.
			StringBuilder expr = new StringBuilder();

			if (Operator.ResolvedChoice == ComparisonOperator.IsNotTrue)
			{
				expr.Append("NOT");
				expr.Append(' ');
			}

			AppendLValueFromComparison(expr);

			// It's either Is True or IsNotTrue, there is no rvalue.

			return expr.ToString();
		}

		private bool IsListValueType(ValType t)
		{
			// Record is included, so record variables are written with the contains form.
			return t == ValType.TextList || t == ValType.DateList || t == ValType.NumberList ||
				   t == ValType.Record || t == ValType.TrueFalseList || t == ValType.RecordList;
		}

		private string BuildExpressionFromListComparison()
		{
			// Handling is such that an existing list variable cannot have an operator of =,
			// instead ContainsExactly is used.
			StringBuilder expr = new StringBuilder();

			ComparisonOperator op = Operator.ResolvedChoice;
			// For example, NotContains on a TextList named Items with value a gives NOT ( then
			// Items, a space, the contains keyword, a space and "a", then ). Any other operator
			// gives the same text without NOT and brackets.
			if (IsListNotOperator(op))
			{
				expr.Append("NOT");
				expr.Append(" (");
			}

			AppendLValueFromComparison(expr);

			if (expr.Length != 0)
			{
				expr.Append(' ');
			}

			// Every list operator other than NotContains is written with the same contains
			// keyword.
			expr.Append(Keyword.GetTokenString(Token.containsTkn));

			AppendValues(expr);

			if (IsListNotOperator(op))
			{
				expr.Append(')');
			}

			return expr.ToString();
		}

		private bool IsListNotOperator(ComparisonOperator op)
		{
			return op == ComparisonOperator.NotContains;
		}

		private string BuildExpressionFromTextNumberDateComparison()
		{
			StringBuilder expr = new StringBuilder();
			AppendLValueFromComparison(expr);

			ComparisonOperator op = Operator.ResolvedChoice;

			// IsTrue, IsNotTrue and none write no operator token. A Number variable Age with Equal
			// and 18 gives Age, a space, Equal's token text, a space and 18.
			if (op != ComparisonOperator.none && op != ComparisonOperator.IsNotTrue && op != ComparisonOperator.IsTrue)
			{
				expr.Append(' ');
				expr.Append(ComparisonOperatorInfo.GetTokenText(op, EffectiveValueType));
			}

			AppendValues(expr);

			return expr.ToString();
		}

		private void AppendLValueFromComparison(StringBuilder expr)
		{
			string varName = VariableName.ResolvedChoice;
			// An empty name is written as the placeholder VAR, so the expression always has a left
			// operand.
			if (varName == string.Empty)
			{
				varName = "VAR";
			}

			expr.Append(varName);

			if (VariableType.ResolvedChoice == CompType.compVarType)
			{
				AppendParameters(expr);
			}

			// A single-select variable gets .Column appended only once a non-empty column is
			// chosen.
			if (VariableType.ResolvedChoice == CompType.singleSelectVarType && SelVarColumn.HasNonEmptyChoice)
			{
				expr.AppendFormat(".{0}", SelVarColumn.ResolvedChoice);
			}
		}

		private void AppendValues(StringBuilder expr)
		{
			// The separating space is always appended, so an empty non-text value leaves a
			// trailing space.
			expr.Append(' ');
			string compareToValue = CompareToValue.ResolvedChoice;
			if (!String.IsNullOrEmpty(compareToValue))
			{
				// Need quotes?
				bool needQuotes = VariableType.ResolvedChoice == CompType.multChoiceVarType || (EffectiveValueType == ValType.Text || EffectiveValueType == ValType.TextList);
				// Text, TextList and multiple-choice values are quoted with embedded quotes
				// doubled, so He said "hi" becomes "He said ""hi""". Numbers and dates are written
				// bare.
				if (needQuotes)
				{
					expr.Append('\"');
					// Some special casing of input is necessary to allow quotes in the middle of the string
					compareToValue = compareToValue.Replace("\"", "\"\"");
				}

				// Append the string, possibly with double quotes replaced
				expr.Append(compareToValue);

				if (needQuotes)
				{
					expr.Append('\"');
				}
			}
			else if (EffectiveValueType == ValType.Text)
			{
				expr.Append("\"\"");
			}
		}

		/// <summary>
		/// Clears the names and values of all parameters.
		/// </summary>
		public void ClearParameters()
		{
			// Both notifications are raised explicitly because Parameters is replaced in place and
			// HasParameters is derived from it.
			Parameters.Clear();
			RaisePropertyChanged(nameof(Parameters));
			RaisePropertyChanged(nameof(HasParameters));
		}

		/// <summary>
		/// Updates the names and values of parameters to the specified collection of names and values.
		/// </summary>
		/// <param name="parameters">The collection of names and values to use to update our parameters.</param>
		public void UpdateParameters(List<ComputationParmValue> parameters)
		{
			// Only the argument values are kept, in the order given; ParametersLoaded fires after
			// every reload.
			Parameters.Clear();
			foreach (ComputationParmValue entry in parameters)
			{
				Parameters.Add(entry.Value);
			}

			RaisePropertyChanged(nameof(Parameters));
			RaisePropertyChanged(nameof(HasParameters));
			ParametersLoaded?.Invoke(this, new System.EventArgs());
		}

		/// <summary>
		/// Updates the names and values of parameters based on the named computation.
		/// </summary>
		/// <param name="name">The name of the computation responsible for specifying the parameters to user.</param>
		public void UpdateParameters(string name)
		{
			Parameters.Clear();
			// An empty or unknown computation name leaves the list empty. A found one gets one
			// empty slot per declared parameter, for example three slots for three parameters.
			if (name != "")
			{
				ComputedVariable comp = _componentContext.FindComponent(name) as ComputedVariable;

				if (comp != null)
				{
					foreach (CompParameterDef def in comp.Parameters)
					{
						Parameters.Add(string.Empty);
					}
				}
			}

			RaisePropertyChanged(nameof(Parameters));
			RaisePropertyChanged(nameof(HasParameters));
			ParametersLoaded?.Invoke(this, new System.EventArgs());
		}


		private bool AreAllParametersCompletedAndHaveChoices
		{
			get
			{
				// With no parameters there is nothing to fill, so this is true. Otherwise every
				// value must be non-empty, for example ["5", ""] gives false.
				if (!HasParameters)
				{
					return true;
				}
				return _areParametersCompleted && _doesAnyParameterHaveChoice;
			}
		}


		/// <summary>
		/// Appends the values of parameters as a single parameterized string (including delimiters).
		/// </summary>
		/// <param name="expr">The StringBuilder to append the parameterized string to.</param>
		public void AppendParameters(StringBuilder expr)
		{
			// The flags are reset on each call, so an empty list leaves completed true and
			// any-choice false.
			_doesAnyParameterHaveChoice = false;
			_areParametersCompleted = true;

			if (Parameters.Count > 0)
			{
				const char argSep = ',', startParmDelim = '(', endParmDelim = ')';
				expr.Append(startParmDelim);
				// For example, ["a", "b"] is appended as (a, b), and ["", "2"] as (, 2) with the
				// completed flag cleared.
				for (int j = 0; j < Parameters.Count; j++)
				{
					string valueString = Parameters[j];
					if (valueString == string.Empty)
					{
						_areParametersCompleted = false;
					}
					else
					{
						_doesAnyParameterHaveChoice = true;
					}

					expr.Append(valueString);
					if (j < Parameters.Count - 1)
					{
						expr.Append(argSep);
						expr.Append(' ');
					}
				}
				expr.Append(endParmDelim);
			}
		}
	}
}
