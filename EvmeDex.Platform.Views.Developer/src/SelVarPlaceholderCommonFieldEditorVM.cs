/*
 * Supplies the base editor's three lookups (selection variable, option source and component
 * search) from a repository helper and two name selectors, and keeps the option-source state
 * current. The selection variable is found from the variable selector's name and the variable-type
 * choice. Its OptionSource setting then decides between its built-in source and the component
 * named in the option-source selector. UpdateOptionSourceProperties is re-run when that selector
 * validates a choice or the component collection changes, so HasOptionSource, the single-key flag
 * and the option columns follow edits.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using System;

namespace EvmeDex.Platform.Views.Developer
{
    internal class SelVarPlaceholderCommonFieldEditorVM : SelVarCommonFieldEditorVM
    {
        private IVariableFieldRepositoryHelper _repositoryHelper;

        public SelVarPlaceholderCommonFieldEditorVM(
            IVariableComponentNameSelector variableSelector,
            IFieldProperty<CompType> variableType,
            IFieldProperty<string> mergeSelectionColumnName,
            IVariableFieldRepositoryHelper repositoryHelper,
            IOptionSourceComponentNameSelector optionSourceComponentNameSelector) :
            base(variableSelector, mergeSelectionColumnName)
        {
            _variableType = variableType;
            // A null selector throws here, before the subscription below dereferences it.
            OptionSourceComponentNameSelector = optionSourceComponentNameSelector ?? throw new ArgumentNullException("optionSourceComponentNameSelector");
            _repositoryHelper = repositoryHelper;

            _repositoryHelper.ComponentCollectionChanged += _repositoryHelper_ComponentCollectionChanged;
            OptionSourceComponentNameSelector.OnComponentSelectionValidated += OptionSourceComponentNameSelector_OnComponentSelectionValidated;
        }

        private void OptionSourceComponentNameSelector_OnComponentSelectionValidated(object e, ComponentSelectionValidationEventArgs args)
        {
            UpdateOptionSourceProperties();
        }

        private void _repositoryHelper_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e)
        {
            // Reset actions are skipped; any other collection change refreshes the option-source
            // state.
            if (e.Action != ComponentCollectionChangedAction.Reset)
            {
                UpdateOptionSourceProperties();
            }
        }

        public IOptionSourceComponentNameSelector OptionSourceComponentNameSelector { get; }

        protected override IOptionSourceComponent GetOptionSource()
        {
            SelectionVariable selVar = GetSelectionVariable();

            if (selVar == null)
            {
                return null;
            }

            // For a built-in source the option-source selector's name is not consulted at all.
            if (selVar.OptionSource == "BUILTIN")
            {
                return selVar.BuiltIn;
            }

            // An empty or null name, or no matching descriptor, falls through to null, which the
            // base treats as having no option source.
            string name = OptionSourceComponentNameSelector.ComponentName;
            if (!string.IsNullOrEmpty(name))
            {
                IComponentDescriptor optionSource = _repositoryHelper.GetComponentDescriptorByNameAndType(name, CompMask.M_ALL_OPTION_SOURCES);
                if (optionSource != null)
                {
                    // A component that is not an IOptionSourceComponent becomes null through the
                    // as-cast.
                    return optionSource.GetComponent(true) as IOptionSourceComponent;
                }
            }

            return null;
        }

        protected override SelectionVariable GetSelectionVariable()
        {
            // Looked up fresh on every call, so the result always reflects the current selector
            // name and type choice.
            var selectionVariableDesc = _repositoryHelper.GetComponentDescriptorByNameAndType(_variableSelector.ComponentName, _variableType.ResolvedChoice);
            if (selectionVariableDesc != null)
            {
                return selectionVariableDesc.GetComponent(true) as SelectionVariable;
            }

            return null;
        }

        protected override Component FindComponent(string name, CompMask mask)
        {
            return _repositoryHelper.FindComponent(name, mask);
        }
    }
}
