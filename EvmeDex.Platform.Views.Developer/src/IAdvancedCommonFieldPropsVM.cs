/*
 * Exposes comment and preserve-empty-paragraph field properties, a change event, and whether all
 * of the properties hold defaults.
 */
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using System;

namespace EvmeDex.Platform.Views.Developer
{
	public interface IAdvancedCommonFieldPropsVM
	{
		IFieldProperty<string> Comment { get; }

		IFieldProperty<bool> PreserveEmptyPara { get; }

		event EventHandler AdvancedPropertyChanged;

		bool PropertiesAreDefault { get; }
	}
}
