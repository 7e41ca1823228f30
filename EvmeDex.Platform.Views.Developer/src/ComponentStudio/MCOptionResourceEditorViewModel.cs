/*
 * Resource editor for a multiple-choice variable's options.
 */
using EvmeDex.Platform.Components;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class MCOptionResourceEditorViewModel : ResourceEditorViewModel
    {
        #region Constructor

        public MCOptionResourceEditorViewModel(Component variable, Resource resource, ComponentPropertyTemplateModel propertyTemplateModel, ISchedulerProvider schedulerProvider, IEventAggregator eventAggregator)
            : base(resource, propertyTemplateModel, schedulerProvider, eventAggregator)
        {
            // Both inherited fields are set after the base constructor has run, marking the editor
            // as multiple-choice and tying it to the owning variable.
            componentType = global::EvmeDex.Platform.Components.CompType.multChoiceVarType;
            _component = variable;
        }

        #endregion
    }
}
