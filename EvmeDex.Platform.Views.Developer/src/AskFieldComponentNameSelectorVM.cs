/*
 * Supplies the component-name picker for the ASK field editor. It keeps the selectable Components
 * list in step with the repository and reports an error when a typed name belongs to a component
 * of a type that is not allowed. It offers a create action when the name is new, and on request
 * creates or fetches the named component. The allowed set is the union of the two static masks,
 * and UpdateComponents lists the primary-mask matches before the secondary ones. Validation state
 * such as HasChoice, HasNoErrors and DoesComponentExist comes from the base class and drives the
 * create and error logic here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer
{
    public class AskFieldComponentNameSelectorVM : ComponentNameSelectorBaseVM, IFieldComponentNameSelector
    {
        /// <summary>
        /// Mask for the preferred component kind; its matches head the list, and
        /// CreateOrGetComponentAsync creates new components as variable lists to match it.
        /// </summary>
        private readonly static CompMask PrimaryDesiredTypes = CompMask.M_VARIABLE_LIST;

        /// <summary>
        /// Further component types that may be chosen; combined with PrimaryDesiredTypes for lookup
        /// and type checks, and queried on its own for the second part of the list.
        /// </summary>
        private readonly static CompMask SecondaryAllowedTypes = (CompMask)7199;

        /// <summary>
        /// Set by CreateOrGetComponentAsync before it resolves the component; this class never
        /// clears it.
        /// </summary>
        protected bool _ignoreNextReset;

        /// <summary>
        /// Fills Components straight after the base constructor has run, so the list is populated
        /// as soon as the object exists.
        /// </summary>
        public AskFieldComponentNameSelectorVM(IFieldProperty<string> componentName, IVariableFieldRepositoryHelper repositoryHelper, 
            ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator, IUserNotification exceptionNotification,
            ISchedulerProvider schedulerProvider)
            : base(componentName, repositoryHelper, selectionMonitor, eventAggregator, exceptionNotification, schedulerProvider)
        {
            // Initialize the components.
            this.UpdateComponents();
        }

        /// <summary>
        /// Localized text naming what the create action produces, looked up by the "Dialog" key.
        /// </summary>
        protected override string WhatWillBeCreated => s_resourceAccessor.GetLocalizedString("Dialog");

        public override void UpdateComponents()
        {
            //Get all components that can be selected for the ask instruction.
            IQueryResult<IComponentDescriptor> primaryComponents = _repositoryHelper.GetComponentDescriptorsByType(PrimaryDesiredTypes, "Name");
            IQueryResult<IComponentDescriptor> secondaryComponents = _repositoryHelper.GetComponentDescriptorsByType(SecondaryAllowedTypes, "Name");

            // Primary matches first, then secondary ones; this order is the target order for
            // Components.
            var validComponents = primaryComponents.Items.Concat(secondaryComponents.Items).ToList();

            // One comparer serves both the removal pass and the positional check, so both agree on
            // what counts as the same descriptor.
            var comparer = new ComparerOfIComponentDescriptor();

            //Remove elements from current list of components that are no longer allowed.
            foreach (var component in this.Components.Except(validComponents, comparer).ToList())
            {
                // Removal runs over a snapshot taken with ToList, so Components is not changed
                // while Except is still enumerating it.
                this.Components.Remove(component);
            }

            int componentsCount = validComponents.Count;

            //If the list is populated, insert elements at the specified index or add new elements.
            if (this.Components.Any())
            {
                // Merges in place instead of clearing, so existing entries stay in the list.
                // Example: Components [B] and valid [A, B]; at i=0 B differs from A, so A is
                // inserted, giving [A, B]; at i=1 B matches and nothing changes.
                for (int i = 0; i < componentsCount; i++)
                {
                    if (this.Components.Count > i)
                    {
                        if (!comparer.Equals(this.Components[i], validComponents[i]))
                        {
                            this.Components.Insert(i, validComponents[i]);
                        }
                    }
                    else
                    {
                        // Past the end of the current list, the remaining valid entries are
                        // appended in order.
                        this.Components.Add(validComponents[i]);
                    }
                }
                // Skips the bulk add below, which is only for an empty list.
                return;
            }

            // Empty list: take all valid components at once.
            this.Components.AddRange(validComponents);
        }

        public override async Task<Component> CreateOrGetComponentAsync()
        {
            // The flag is raised before anything else, even when the method later returns null or
            // fails.
            this._ignoreNextReset = true;

            // When no choice has been made, asks the name property to turn its suggestion into the
            // choice before the name is read.
            if (!HasChoice)
            {
                _componentName.MakeSuggestionChoice();
            }

            Component component = null;
            try
            {
                string name = ComponentName;

                if (name == null)
                {
                    // No name yields a null result without creating anything.
                    return component;
                }

                // Creates only for an error-free name that matches no existing component; the new
                // component is a variable list with an empty string as its third argument.
                if (HasNoErrors && !VerifyDoesComponentExist())
                {
                    _repositoryHelper.CreateVariable(name, CompType.variableListType, string.Empty);
                }

                // Looks up with the combined mask, so an existing component of either allowed
                // kind, or the one just created, is returned.
                IComponentDescriptor q = _repositoryHelper.GetComponentDescriptorByNameAndType(name, PrimaryDesiredTypes | SecondaryAllowedTypes);
                if (q != null)
                {
                    component = q.GetComponent(true);
                }
            }
            catch (Exception exc)
            {
                // Failures are reported to the user and the method returns null instead of
                // throwing.
                _exceptionNotification.RaiseNotificationRequestOfException(exc);
            }

            // All work above is synchronous; the result is wrapped in a completed task.
            return await Task.FromResult(component);
        }

        protected override List<ComponentActionItem> GetComponentActions()
        {
            List<ComponentActionItem> items = new List<ComponentActionItem>();
            // At most one action, offered only for a non-empty, error-free name with no existing
            // component, and only when the component is editable.
            if (!string.IsNullOrEmpty(ComponentName)
                && string.IsNullOrEmpty(ComponentError)
                && !DoesComponentExist
                && IsComponentEditable)
            {
                // The resource text is a format string filled with the typed name.
                string message = string.Format(s_resourceAccessor.GetLocalizedString("CreateDialogAndLinkVariabletoDialogText"), ComponentName);
                string createTitle = s_resourceAccessor.GetLocalizedString("CreateNow_Content");

                items.Add(new ComponentActionItem
                {
                    InformationText = message,
                    ButtonText = createTitle,
                    ButtonCommand = CreateComponentCommand
                });
            }

            return items;
        }

        protected override string GetComponentError()
        {
            // A typed name with no choice made is not validated and reports no error.
            if(!string.IsNullOrEmpty(ComponentName) && !HasChoice)
            {
                return string.Empty;
            }

            // Name not valid.
            Tuple<bool, string> nameValidError = IsNameValidError(ComponentName);
            // Item1 false means the name is invalid; Item2 then carries the message to show.
            if (nameValidError.Item1 == false)
            {
                return nameValidError.Item2;
            }

            // Name is valid. Look for the appropriate type.
            IComponentDescriptor comp = _repositoryHelper.GetComponentDescriptor(ComponentName);
            // An unknown name passes, since CreateOrGetComponentAsync can create it; only existing
            // components are type-checked.
            if (comp != null)
            {
                CompMask compMask = Component.CompTypeToMask(comp.Type);
                // Subset test: the AND keeps only allowed bits, so it equals compMask only when
                // every bit of the component's mask is allowed. Any extra bit changes the result
                // and gives the wrong-type error.
                if ((compMask & (PrimaryDesiredTypes | SecondaryAllowedTypes)) != compMask)
                {
                    return string.Format(s_resourceAccessor.GetLocalizedString("AskWrongComponentType"), ComponentName);
                }
            }

            return string.Empty;
        }
    }
}
