/*
 * Exposes unanswered-text and font-name field properties plus a padding flag. It has events for
 * property changes and for changes in whether all properties are default, and an Update method.
 */
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using System;

namespace EvmeDex.Platform.Views.Developer
{
	public interface IAdvancedMergeFieldPropsVM
	{
		IFieldProperty<string> UnansweredText { get; }
		IFieldProperty<string> FontName { get; }

		bool UsePadding { get; set; }

		event EventHandler PropertiesAreDefaultChanged;

		bool PropertiesAreDefault { get; }

		event EventHandler AdvancedFieldPropertyChanged;

		bool FieldHasNonDefaultAdvancedProperties();

		void Update();
	}
}
