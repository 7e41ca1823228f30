/*
 * Selects and validates the name of a variable-list component for a dialog field. It builds on the
 * query component selector and narrows it with the M_VARIABLE_LIST mask and a single allowed
 * component type. The component list is loaded once at construction. Errors come from a
 * name-validity check followed by a check that the named component has the allowed type.
 */
namespace EvmeDex.Platform.Views.Developer
{
    using Prism.Events;
    using EvmeDex.Platform.Components;
    using EvmeDex.Platform.Views.Developer.Common.Interfaces;
    using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
    using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
    using System;

    public abstract class DialogComponentNameSelectorVM : QueryComponentNameSelectorVM, IFieldComponentNameSelector
    {
        /// <summary>
        /// The only component type passed to CheckNameMatchesComponentType, so a name bound to any
        /// other type yields an error.
        /// </summary>
        private CompType _componentType { get; } = EvmeDex.Platform.Components.CompType.variableListType;

        public DialogComponentNameSelectorVM(IFieldProperty<string> componentName, IVariableFieldRepositoryHelper repositoryHelper, ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator, IUserNotification exceptionNotification, ISchedulerProvider schedulerProvider)
            :base(componentName, repositoryHelper, selectionMonitor, eventAggregator, exceptionNotification, schedulerProvider)
        {
            // Runs after the base constructor, so it can use the mask overridden below.
            UpdateComponents();
        }

        protected override CompMask CompMask => CompMask.M_VARIABLE_LIST;

        protected override string WhatWillBeCreated => s_resourceAccessor.GetLocalizedString("Dialog");

        protected override string GetComponentError()
        {
            return GetDialogComponentError();
        }

        /// <summary>
        /// Gets the dialog component error.
        /// </summary>
        /// <returns>System.String.</returns>
        protected virtual string GetDialogComponentError()
        {
            // A non-empty name without a choice skips validation and reports no error.
            if (!string.IsNullOrEmpty(ComponentName) && !HasChoice) return string.Empty;
            // Item1 false marks an invalid name, and Item2 then carries the message returned as
            // the error.
            Tuple<bool, string> tpl = IsNameValidError(ComponentName);
            if (!tpl.Item1) return tpl.Item2;

            return CheckNameMatchesComponentType(ComponentName, new CompType[] { _componentType });
        }
    }
}
