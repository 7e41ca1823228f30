/*
 * Holds the editable settings of a repeat field as field-property objects tied to the parent
 * specification. These cover the repeat type, the component type and name, the format, two sort
 * keys with their directions, a filter and the sort-first flag. The component type is made the
 * decision property. Every other setting, and each repeated-variable item, is registered with the
 * base class through AddValueProperty. The repeated-variable collection and that registration are
 * kept in step by the collection setter and the add, remove and clear methods.
 */
using System.Collections.ObjectModel;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// A repeat field specification. Knows how to maintain repeat field attributes as well as 
    /// corresponding dynamic decision tree properties and rules.
    /// </summary>
    public class RepeatFieldSpecification : FieldSpecificationBase<CompType>, IRepeatFieldSpecification
    {
        public RepeatFieldSpecification(IFieldSpecification parent)
            : base(parent, null)
        {
            FieldSpec = parent;

            // Defaults are Standard for the repeat type and textVarType for the component type.
            // The strings start empty and the booleans start false.
            TextRepeatType = new FieldProperty<TextRepeatType>(EvmeDex.Platform.Views.Developer.Common.TextRepeatType.Standard, this, parent, nameof(TextRepeatType));
            // The component type and component name are given the literal names "ComponentType"
            // and "ComponentName", not their C# property names. Renaming these properties does not
            // change those names, unlike the nameof-based ones.
            RepeatComponentType = new FieldProperty<CompType>(CompType.textVarType, this, parent, "ComponentType");
            RepeatComponentName = new WritableFieldProperty<RepeatField, string>("", parent, "ComponentName", this);

            RepeatFormat = new WritableFieldProperty<RepeatField, string>("", parent, nameof(RepeatFormat), this);

            SortByComponentName1 = new WritableFieldProperty<RepeatField, string>("", parent, nameof(SortByComponentName1), this);
            Ascending1 = new WritableFieldProperty<RepeatField, bool>(false, parent, nameof(Ascending1), this);

            SortByComponentName2 = new WritableFieldProperty<RepeatField, string>("", parent, nameof(SortByComponentName2), this);
            Ascending2 = new WritableFieldProperty<RepeatField, bool>(false, parent, nameof(Ascending2), this);

            FilterByComponentName = new WritableFieldProperty<RepeatField, string>("", parent, nameof(FilterByComponentName), this);

            SortFirst = new WritableFieldProperty<RepeatField, bool>(false, parent, nameof(SortFirst), this);

            // RepeatComponentType is the decision property and is not passed to AddValueProperty
            // below. The nine other settings are.
            DecisionProperty = RepeatComponentType;

            AddValueProperty(TextRepeatType);
            AddValueProperty(RepeatComponentName);
            AddValueProperty(RepeatFormat);
            AddValueProperty(SortByComponentName1);
            AddValueProperty(Ascending1);
            AddValueProperty(SortByComponentName2);
            AddValueProperty(Ascending2);
            AddValueProperty(SortFirst);
            AddValueProperty(FilterByComponentName);
        }

        public IFieldSpecification FieldSpec { get; private set; }

        public ObservableCollection<RepeatedVariableItem> RepeatedVariables
        {
            get => _repeatedVariables;
            set
            {
                // The old items are unregistered before the collection is replaced and the new
                // items are registered afterward, so only the current collection's items stay
                // registered. Assigning null leaves no item registered.
                if (_repeatedVariables != null)
                {
                    foreach (var variable in _repeatedVariables)
                    {
                        RemoveValueProperty(variable);
                    }
                }
                _repeatedVariables = value;
                if (_repeatedVariables != null)
                {
                    foreach (var variable in _repeatedVariables)
                    {
                        AddValueProperty(variable);
                    }
                }
                RaisePropertyChanged(nameof(RepeatedVariables));
            }
        }

        public void AddRepeatedVariable(RepeatedVariableItem variable)
        {
            // Requires RepeatedVariables to be non-null. It both adds the item to the collection
            // and registers it, keeping the two in step.
            RepeatedVariables.Add(variable);
            AddValueProperty(variable);
        }

        public void RemoveRepeatedVariable(RepeatedVariableItem variable)
        {
            RepeatedVariables.Remove(variable);
            RemoveValueProperty(variable);
        }

        public void ClearRepeatedVariables()
        {
            // Always removes the first item through RemoveRepeatedVariable, so each item is also
            // unregistered. Example: with three items the loop runs three times and ends at a
            // count of 0.
            while (RepeatedVariables.Count > 0)
            {
                RemoveRepeatedVariable(RepeatedVariables[0]);
            }
        }

        public FieldProperty<TextRepeatType> TextRepeatType { get; private set; }
        public FieldProperty<CompType> RepeatComponentType { get; private set; }       // text vars, lists, or tables
        public WritableFieldProperty<RepeatField, string> RepeatComponentName { get; private set; }

        public WritableFieldProperty<RepeatField, string> RepeatFormat { get; private set; }      // ie: .#

        // Sort #1
        public WritableFieldProperty<RepeatField, string> SortByComponentName1 { get; private set; }       // e.g. an answers var
        public WritableFieldProperty<RepeatField, bool> Ascending1 { get; private set; }

        // Sort #2
        public WritableFieldProperty<RepeatField, string> SortByComponentName2 { get; private set; }       // e.g. an answers var
        public WritableFieldProperty<RepeatField, bool> Ascending2 { get; private set; }

        public WritableFieldProperty<RepeatField, string> FilterByComponentName { get; private set; }       // e.g. an answers var

        public WritableFieldProperty<RepeatField, bool> SortFirst { get; private set; }

        #region private members

        /// <summary>
        /// Starts as an empty collection rather than null, so AddRepeatedVariable and
        /// ClearRepeatedVariables work before any collection is assigned.
        /// </summary>
        private ObservableCollection<RepeatedVariableItem> _repeatedVariables = new ObservableCollection<RepeatedVariableItem>();

        #endregion

        public void ApplyUpperPropertiesToDecisionTree(Field field)
        {
        }
    }
}
