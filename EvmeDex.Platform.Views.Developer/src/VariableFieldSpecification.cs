/*
 * Builds the editor-side specification for a variable field. The constructor creates properties
 * bound to the underlying field specification and registers all of them except the variable type
 * as value properties. The variable type is used as the decision property instead.
 * ApplyUpperPropertiesToDecisionTree looks up the component named by the variable field and sets
 * the variable type choice from that component's type through GetMergeFieldType. When the
 * component is a computed variable, it also keeps one parameter property per parameter registered,
 * and the Parameters list carries those registrations from one call to the next.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Specifies the fields associated with a variable field.
    /// </summary>
    public class VariableFieldSpecification : FieldSpecificationBase<ExpressionValueFieldType>, IVariableFieldSpecification
    {
        /// <summary>
        /// Holds the parameter properties currently registered as value properties, so a later call
        /// can unregister exactly these before rebuilding or clearing them.
        /// </summary>
        private IList<IFieldProperty> Parameters { get; } = new List<IFieldProperty>();
        public IList<ExpressionValueFieldType> AvailableFieldTypes { get; } = new List<ExpressionValueFieldType>();

        public VariableFieldSpecification(FieldSpecification fieldSpec)
            : base(fieldSpec, null)
        {
            // FieldSpec must be assigned before the AddValueProperty calls below, because
            // VariableFormat reads FormatName through it.
            FieldSpec = fieldSpec;
            VariableType = new FieldProperty<ExpressionValueFieldType>(ExpressionValueFieldType.none, this, fieldSpec, nameof(VariableType));
            VariableName = new WritableTrimmedStringFieldProperty<IVariableField>(fieldSpec, nameof(VariableName), this);
            MergeTextComponentName = new WritableFieldProperty<MultipleChoiceField, string>("", fieldSpec, nameof(MergeTextComponentName), this);
            OptionSourceName = new FieldProperty<string>("BUILTIN", this, fieldSpec, nameof(OptionSourceName));
            MergeSelectionColumnName = new WritableFieldProperty<SelectionField, string>("", fieldSpec, nameof(MergeSelectionColumnName), this);
            MergeSelectionListFormat = new WritableFieldProperty<MultiSelectField, string>("", fieldSpec, nameof(MergeSelectionListFormat), this);
            LinkedDialogName = new FieldProperty<string>("", this, fieldSpec, nameof(LinkedDialogName));
            // VariableType acts as the decision property and, unlike the properties below, is
            // never passed to AddValueProperty.
            DecisionProperty = VariableType;

            AddValueProperty(VariableName);
            // VariableFormat is not created here; it returns FieldSpec.FormatName, so the
            // registered property is the one owned by the field specification.
            AddValueProperty(VariableFormat);
            AddValueProperty(MergeTextComponentName);
            AddValueProperty(OptionSourceName);
            AddValueProperty(MergeSelectionColumnName);
            AddValueProperty(MergeSelectionListFormat);
            AddValueProperty(LinkedDialogName);
        }

        public IFieldSpecification FieldSpec { get; private set; }
        public FieldProperty<ExpressionValueFieldType> VariableType { get; private set; }
        public WritableTrimmedStringFieldProperty<IVariableField> VariableName { get; private set; }
        public WritableFieldProperty<TextualField, string> VariableFormat { get { return FieldSpec.FormatName; } }
        public WritableFieldProperty<MultipleChoiceField, string> MergeTextComponentName { get; private set; }
        public WritableFieldProperty<SelectionField, string> MergeSelectionColumnName { get; private set; }
        public WritableFieldProperty<MultiSelectField, string> MergeSelectionListFormat { get; private set; }
        public FieldProperty<string> OptionSourceName { get; private set; }
        public FieldProperty<string> LinkedDialogName { get; private set; }

        /// <summary>
        /// Sets the local copies of <see cref="VariableType"/> decision node and the parameter properties.
        /// </summary>
        /// <param name="varField"><see cref="IVariableField"/> variable field instance</param>
        public CompType ApplyUpperPropertiesToDecisionTree(IVariableField varField, IFieldEditorComponentContext _componentContext)
        {
            // A null varField leaves comp null, and so does a lookup that finds nothing; in both
            // cases compType falls back to lastType.
            var comp = varField != null ? _componentContext.FindComponent(varField.VariableName) : null;
            var compType = comp == null ? CompType.lastType : comp.CompType;
            // When varField is null, compType is already lastType, so both branches set the choice
            // from lastType, which maps to none.
            if (varField != null)
            {
                VariableType.Choice = GetMergeFieldType(compType);
            }
            else
            {
                VariableType.Choice = GetMergeFieldType(CompType.lastType);
            }
            if (compType == CompType.compVarType)
            {
                // The cast holds because compType equals compVarType only when comp was found and
                // reported that type.
                var parameterCount = ((ComputedVariable)comp).Parameters.Count;
                // Properties are rebuilt only when the count changes. For example, with two
                // registered and a component of three parameters, both are unregistered and three
                // new ones are created for indices 0, 1 and 2. With matching counts, the existing
                // properties are kept.
                if (Parameters.Count != parameterCount)
                {
                    foreach (var param in Parameters)
                    {
                        RemoveValueProperty(param);
                    }
                    Parameters.Clear();
                    for (var i = 0; i < parameterCount; i++)
                    {
                        var fieldProperty = new ParameterFieldProperty(this, FieldSpec, i);
                        Parameters.Add(fieldProperty);
                        AddValueProperty(fieldProperty);
                    }
                }
            }
            else
            {
                // Any type other than a computed variable drops all parameter properties, so
                // switching from a computed variable to, say, a text variable leaves none
                // registered.
                foreach (var param in Parameters)
                {
                    RemoveValueProperty(param);
                }
                Parameters.Clear();
            }
            // The caller receives the resolved component type, which is lastType when no component
            // was found.
            return compType;
        }

        /// <summary>
        /// Returns a merge field type based on the CompType.
        /// </summary>
        /// <param name="compType"><see cref="CompType"/></param>
        /// <returns><see cref="ExpressionValueFieldType"/></returns>
        public static ExpressionValueFieldType GetMergeFieldType(CompType compType)
        {
            // Most component types map to the value type of the same name. Table variables map to
            // expressionType, and lastType maps to none.
            switch (compType)
            {
                case CompType.textVarType:
                    return ExpressionValueFieldType.textVarType;
                case CompType.numberVarType:
                    return ExpressionValueFieldType.numberVarType;
                case CompType.dateVarType:
                    return ExpressionValueFieldType.dateVarType;
                case CompType.trueFalseVarType:
                    return ExpressionValueFieldType.trueFalseVarType;
                case CompType.multiSelectVarType:
                    return ExpressionValueFieldType.multiSelectVarType;
                case CompType.tableVarType:
                    return ExpressionValueFieldType.expressionType;
                case CompType.imageVarType:
                    return ExpressionValueFieldType.imageVarType;
                case CompType.multChoiceVarType:
                    // Multiple-choice components keep their own type only when the boolean read by
                    // Util.GetHDRegBool for these keys is true (default false); otherwise they are
                    // treated as single-select variables.
                    if (Util.GetHDRegBool("Internal", "Use MC variables", false))
                        return ExpressionValueFieldType.multChoiceVarType;
                    return ExpressionValueFieldType.singleSelectVarType;
                case CompType.compVarType:
                    return ExpressionValueFieldType.compVarType;
                case CompType.singleSelectVarType:
                    return ExpressionValueFieldType.singleSelectVarType;
                case CompType.lastType:
                    return ExpressionValueFieldType.none;
                default:
                    // Any component type not listed above is rejected with an ArgumentException.
                    throw new ArgumentException("The component type does not map to a merge field type.", nameof(compType));
            }
        }
    }
}
