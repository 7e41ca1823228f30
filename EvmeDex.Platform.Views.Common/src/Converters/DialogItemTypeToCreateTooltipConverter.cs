/*
 * Maps a DialogItemType to its localized "create new" tooltip text from ComponentsViewResources.
 * The mapping runs one way only, and the Dialog kind is the only one that also reads the binding
 * parameter.
 */
namespace EvmeDex.Platform.Views.Common.Converters {
	using System;

	using HC = EvmeDex.Platform.Components;
	using LocalResources = EvmeDex.Platform.Views.Common.LocalResources;

	/// <summary>
	/// Gives the tooltip for creating each dialog item kind. Values that are not a DialogItemType
	/// give null.
	/// </summary>
	public class DialogItemTypeToCreateTooltipConverter : OneWaySelfMarkupExtensionConverterBase {
		/// <summary>
		/// The target type and culture are not used. Each branch returns its resource string
		/// directly, so the language of the text depends only on the resource class.
		/// </summary>
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// The type check also rejects a null value, so a null binding skips the switch and
			// reaches the final return null.
			if (value is HC.DialogItemType) {
				switch ((HC.DialogItemType)value) {
					// Each variable kind maps to its own text. For example, TextVariable gives
					// CreateNewTextVariable and TableVariable gives CreateNewTableVariable.
					case HC.DialogItemType.TextVariable:
						return LocalResources.ComponentsViewResources.CreateNewTextVariable;
					case HC.DialogItemType.NumberVariable:
						return LocalResources.ComponentsViewResources.CreateNewNumberVariable;
					case HC.DialogItemType.DateVariable:
						return LocalResources.ComponentsViewResources.CreateNewDateVariable;
					case HC.DialogItemType.TrueFalseVariable:
						return LocalResources.ComponentsViewResources.CreateNewTrueFalseVariable;
					case HC.DialogItemType.ImageVariable:
						return LocalResources.ComponentsViewResources.CreateNewImageVariable;
					case HC.DialogItemType.MultipleChoiceVariable:
						return LocalResources.ComponentsViewResources.CreateNewMultipleChoiceVariable;
					case HC.DialogItemType.RecordVariable:
						return LocalResources.ComponentsViewResources.CreateNewRecordVariable;
					case HC.DialogItemType.SingleSelectVariable:
						return LocalResources.ComponentsViewResources.CreateNewSingleSelectVariable;
					case HC.DialogItemType.MultiSelectVariable:
						return LocalResources.ComponentsViewResources.CreateNewMultiSelectVariable;
					case HC.DialogItemType.TableVariable:
						return LocalResources.ComponentsViewResources.CreateNewTableVariable;
					case HC.DialogItemType.Dialog:
						// A bool parameter of true means a top-level dialog. A missing or false
						// parameter gives the child-dialog text.
						if (parameter is bool && ((bool)parameter))
							return LocalResources.ComponentsViewResources.CreateNewDialog;
						else
							return LocalResources.ComponentsViewResources.CreateNewChildDialog;
					// The computed kind uses the CreateNewComputation text rather than a text
					// named after the variable kind.
					case HC.DialogItemType.ComputedVariable:
						return LocalResources.ComponentsViewResources.CreateNewComputation;
					// Each dialog-element kind from here down has its own tooltip. The menu header
					// converter, by contrast, shows the raw enum name for these kinds.
					case HC.DialogItemType.TextDialogElement:
						return LocalResources.ComponentsViewResources.CreateNewTextDialogElement;
					case HC.DialogItemType.VerticalSpacingDialogElement:
						return LocalResources.ComponentsViewResources.CreateNewVerticalSpacingDialogElement;
					case HC.DialogItemType.HorizontalDividerDialogElement:
						return LocalResources.ComponentsViewResources.CreateNewHorizontalDividerDialogElement;
					case HC.DialogItemType.ScriptLinkDialogElement:
						return LocalResources.ComponentsViewResources.CreateNewScriptLinkDialogElement;
					case HC.DialogItemType.InterviewEventDialogElement:
						return LocalResources.ComponentsViewResources.CreateNewInterviewEventDialogElement;
					case HC.DialogItemType.WebLinkDialogElement:
						return LocalResources.ComponentsViewResources.CreateNewWebLinkDialogElement;
					case HC.DialogItemType.ImageDialogElement:
						return LocalResources.ComponentsViewResources.CreateNewImageDialogElement;
					// Any kind without a case throws, so a new DialogItemType member needs a
					// tooltip added here.
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			// Every switch branch returns or throws, so this line runs only for values that are
			// not a DialogItemType.
			return null;
		}
	}
}
