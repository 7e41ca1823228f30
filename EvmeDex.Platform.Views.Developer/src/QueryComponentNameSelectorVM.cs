/*
 * Lets the user pick an existing query component whose type is fixed by each subclass's CompMask.
 * The candidate list and the current component are both looked up through the repository helper,
 * filtered by that mask. UpdateComponents passes the fetched descriptors to the base class's
 * overload.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Events;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Base view model for a class that allows the user to select an existing query
    /// component of the type given by <see cref="CompMask"/>.
    /// </summary>
    public abstract class QueryComponentNameSelectorVM : ComponentNameSelectorBaseVM
    {
        protected abstract CompMask CompMask { get; }

        public QueryComponentNameSelectorVM(
            IFieldProperty<string> componentName,
            IVariableFieldRepositoryHelper repositoryHelper,
            ISelectionMonitor selectionMonitor,
            IEventAggregator eventAggregator,
            Common.Interfaces.IUserNotification exceptionNotification,
            ISchedulerProvider schedulerProvider
            )
            : base(componentName, repositoryHelper, selectionMonitor, eventAggregator, exceptionNotification, schedulerProvider)
        {
        }

        /// <summary>
        /// Virtual so that a subclass can supply a different list; the base UpdateComponents
        /// receives whatever it returns.
        /// </summary>
        protected virtual IEnumerable<IComponentDescriptor> GetComponents()
        {
            return _repositoryHelper.GetComponentDescriptorsByType(CompMask, nameof(IComponentDescriptor.Name)).Items;
        }

        public override void UpdateComponents()
        {
            UpdateComponents(GetComponents());
        }

        protected override IComponentDescriptor GetCurrentComponentDescriptor()
        {
            // Uses the same CompMask as GetComponents, so the current component is looked up among
            // the same type that the list offers.
            return _repositoryHelper.GetComponentDescriptorByNameAndType(ComponentName, CompMask);
        }
    }
}
