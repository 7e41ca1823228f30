namespace EvmeDex.Platform.Views.Common.Converters {
	using System;

	using HC = EvmeDex.Platform.Components;

	/// <summary>
	/// Provides a converter from a dialog type constant (EvmeDex.Platform.Components.DialogItemType)
	/// to a string that can be used as a menu item header.
	/// </summary>
	public class DialogItemTypeToMenuItemHeaderConverter : OneWaySelfMarkupExtensionConverterBase {
		/// <summary>
		/// Converts a given value to the specified target type.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">Not used.</param>
		/// <param name="parameter">Not used.</param>
		/// <param name="culture">Not used.</param>
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// A null value or a value of another type gives no header instead of throwing.
			if (value is HC.DialogItemType == false)
				return null;

			HC.DialogItemType type = (HC.DialogItemType)value;

			// The dialog-element kinds and Image have no localized header here and fall through to
			// the enum name.
			switch (type) {
				case HC.DialogItemType.TextVariable:
					return LocalResources.ViewsResources.Text_Header;
				case HC.DialogItemType.NumberVariable:
					return LocalResources.ViewsResources.Number_Header;
				case HC.DialogItemType.DateVariable:
					return LocalResources.ViewsResources.Date_Header;
				case HC.DialogItemType.TrueFalseVariable:
					return LocalResources.ViewsResources.TrueFalse_Header;
				case HC.DialogItemType.RecordVariable:
					return LocalResources.ViewsResources.Record_Header;
				case HC.DialogItemType.SingleSelectVariable:
					return LocalResources.ViewsResources.SingleSelect_Header;
				case HC.DialogItemType.MultiSelectVariable:
					return LocalResources.ViewsResources.MultiSelect_Header;
				case HC.DialogItemType.TableVariable:
					return LocalResources.ViewsResources.Table_Header;
				case HC.DialogItemType.MultipleChoiceVariable:
					return LocalResources.ViewsResources.MultipleChoice_Header;
				case HC.DialogItemType.ComputedVariable:
					return LocalResources.ViewsResources.Computation_Header;
				case HC.DialogItemType.Dialog:
					return LocalResources.ViewsResources.Dialog_Header;
				default:
					// The raw enum name is shown untranslated, for example "DialogElementText".
					return type.ToString();
			}
		}
	}
}
