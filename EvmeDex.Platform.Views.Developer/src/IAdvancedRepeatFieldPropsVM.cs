/*
 * Exposes two ascending flags, a sort-first flag and three component name selectors, one for
 * filtering and two for sort keys. It also has a change event and a flag that reports whether
 * every property is at its default.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using System;

namespace EvmeDex.Platform.Views.Developer
{
    public interface IAdvancedRepeatFieldPropsVM
    {
        IFieldProperty<bool> Ascending1 { get; }
        IFieldProperty<bool> Ascending2 { get; }
        IFieldProperty<bool> SortFirst { get; }
        IFieldComponentNameSelector FilterByComponentNameSelector { get; }
        IFieldComponentNameSelector SortByComponentName1Selector { get; }
        IFieldComponentNameSelector SortByComponentName2Selector { get; }

        event EventHandler AdvancedPropertyChanged;
        bool PropertiesAreDefault { get; }
    }
}
