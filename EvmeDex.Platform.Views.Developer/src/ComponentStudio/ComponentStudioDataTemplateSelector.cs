/*
 * Chooses the WPF data template for component-studio items by their runtime type. View models
 * deriving from BaseComponentViewModel are shown with a BaseComponentEditorView, and
 * SelectedComponentsVM items with a SelectedComponentsView. Each template is built in code on its
 * first request and then reused.
 */
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Views.Developer.Services;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// Selects template according to categories
    /// </summary>
    public class ComponentStudioDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// These are static caches shared by every selector instance. Each is filled lazily on the
        /// first matching item and is never reset afterwards.
        /// </summary>
        private static DataTemplate componentEditorTemplate;
        private static DataTemplate propertyGridTemplate;

        /// <summary>
        /// Implementation of SelectTemplate which returns
        /// the appropriate templates for the components/resources
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The type test also matches subclasses, so all derived component view models share
            // the one editor template.
            if(item is BaseComponentViewModel)
            {
                if (componentEditorTemplate == null)
                    componentEditorTemplate = new DataTemplate(typeof(BaseComponentViewModel))
                    {
                        VisualTree = new FrameworkElementFactory(typeof(BaseComponentEditorView))
                    };
                return componentEditorTemplate;
            }
            else if(item is SelectedComponentsVM)
            {
                if (propertyGridTemplate == null)
                    propertyGridTemplate = new DataTemplate(typeof(SelectedComponentsVM))
                    {
                        VisualTree = new FrameworkElementFactory(typeof(SelectedComponentsView))
                    };
                return propertyGridTemplate;
            }

            // Any other item, including null, gets no template from this selector.
            return null;
        }
    }
}
