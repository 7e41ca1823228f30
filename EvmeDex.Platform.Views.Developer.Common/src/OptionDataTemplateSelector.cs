using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class OptionDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OptionItemTemplate { get; set; }
        public DataTemplate OptionGroupTemplate { get; set; }

        public override DataTemplate SelectTemplate(object itemAsObject, DependencyObject container)
        {
            // Items that do not implement IOptionsItem end up as null here and fall through to the
            // item template.
            var item = itemAsObject as IOptionsItem;

            // null typically indicates that an empty value has been provided
            if (item == null)
            {
                // Empty or unknown items are drawn like ordinary options, so nothing is left
                // without a template.
                return OptionItemTemplate;
            }

            // The group placeholder is meant to occupy space at the beginning of a non-grouped
            // pick list, but its height should not be more than a grouped header's height.
            return item.IsGroupPlaceholder
                ? OptionGroupTemplate
                : OptionItemTemplate;
        }
    }
}
