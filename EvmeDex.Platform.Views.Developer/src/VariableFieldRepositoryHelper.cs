/*
 * Creates and looks up variable, computation, option-source and multiple-choice components in the
 * editor's component repository. Each Create method first passes the name and type to
 * IsNewComponentNameValid. That check throws on a blank or invalid name, or on a name already held
 * by a component of another type. It returns false when a component of the same type already
 * exists, and the Create method then does nothing. Multiple-choice options are deep-copied on
 * create and update, so the caller's OptionList is never the stored instance.
 */
using System;
using System.Linq;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;

using Prism.Events;
using Prism.Logging;

namespace EvmeDex.Platform.Views.Developer
{
    public class VariableFieldRepositoryHelper : FieldEditorRepositoryHelper, IVariableFieldRepositoryHelper
    {
        public VariableFieldRepositoryHelper(IEditorComponentContext context, IEventAggregator eventAggregator) : base(context, eventAggregator)
        {
        }

        /// <summary>
        /// Returns true only for an unused name. A name already used by a component of the same
        /// type gives false instead of an exception, which lets the callers skip creation without
        /// failing.
        /// </summary>
        private bool IsNewComponentNameValid(string name, CompType type)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));

            var existingComp = GetComponentDescriptor(name);

            // The type-mismatch check runs before the name-syntax check, so a clash with another
            // type is reported even when the name is otherwise valid.
            if (existingComp != null && existingComp.Type != type)
                throw new ComponentTypeException(String.Format(s_resourceAccessor.GetLocalizedString("WrongComponentType"), ComponentDisplayInfo.CompTypeDataMap[existingComp.Type].ItemName, ComponentDisplayInfo.CompTypeDataMap[type].ItemName));

            if (!Component.IsValidName(name, out string error))
                throw new Exception("Invalid name for the component.\n\n" + error);

            return existingComp == null;
        }

        public IComponentRepositoryContext ComponentRepoContext => ComponentContext;

        public void CreateVariable(string name, CompType varType, string notes = "")
        {
            if (IsNewComponentNameValid(name, varType))
            {
                var comp = ComponentCollection.MakeComponent(name, varType);
                comp.Annotation = notes;
                ComponentContext.Repository.Add(comp);
            }
        }

        public void CreateComputation(string name, ValType valType)
        {
            // Validation uses compVarType, so an existing component of that type with this name
            // blocks the computed variable. A name held by any other type throws.
            if (IsNewComponentNameValid(name, CompType.compVarType))
            {
                var comp = new ComputedVariable(name, valType);

                ComponentContext.Repository.Add(comp);
            }
        }

        public void CreateOptionSource(string name, CompType type)
        {

            // Only the two table kinds are accepted, and any other type throws before the name is
            // looked up.
            if (type != CompType.tableVarType && type != CompType.fixedTableType)
                throw new ArgumentOutOfRangeException(nameof(type), string.Format("The '{0}' parameter must be a valid option source. The only supported options source are {1} and {2}.", nameof(type), CompType.fixedTableType,CompType.tableVarType));

            if (IsNewComponentNameValid(name, type))
            {
                if (type == CompType.tableVarType)
                {
                    var comp = new TableVariable(name);
                    // Each new table starts with one text field named "Key".
                    comp.Fields.Add(new RecordFieldDef("Key", ValType.Text, true, false));

                    ComponentContext.Repository.Add(comp);
                }

                if (type == CompType.fixedTableType)
                {
                    var comp = new FixedTable(name);
                    comp.Fields.Add(new RecordFieldDef("Key", ValType.Text, true, false));

                    ComponentContext.Repository.Add(comp);
                }
            }
        }

        public void CreateMultipleChoiceVariable(string name, OptionList optionList)
        {
            if (IsNewComponentNameValid(name, CompType.multChoiceVarType))
            {
                var comp = ComponentCollection.MakeComponent(name, CompType.multChoiceVarType) as MultipleChoiceVariable;
                comp.Options = optionList.DeepCopy();

                ComponentContext.Repository.Add(comp);
            }
        }

        public MultipleChoiceVariable GetMultipleChoiceVariable(string name)
        {
            IComponentDescriptor existing = null;
            // An empty name skips the query and returns null. For any other name, the query
            // results are filtered to an exact name match and the first match is used.
            if (name != "")
            {
                existing = ComponentContext.QueryComponents(name, CompMask.M_MULT_CHOICE_VAR).Items.Where((d) => d.Name == name).FirstOrDefault();
            }
            if (existing != null)
            {
                return existing.GetComponent(true) as MultipleChoiceVariable;
            }

            return null;
        }

        public bool UpdateMultipleChoiceOptionsOnVariable(string name, OptionList optionList)
        {
            var comp = GetMultipleChoiceVariable(name);
            // Returns false when the variable is missing or read-only, leaving its options
            // unchanged.
            if (comp != null && !comp.IsReadOnly)
            {
                comp.Options = optionList.DeepCopy();
                return true;
            }

            return false;
            
        }

        public bool ValidateCorrectVariableType(string name, CompType expectedType)
        {
            var comp = ComponentContext.FindComponent(name);
            // A name with no component also counts as valid, so this returns true for unused names
            // as well as for matching types.
            return comp == null || comp.CompType == expectedType;
        }
    }
}
