namespace EvmeDex.Platform.Views.Common.Converters {
	using System;

	using HC = EvmeDex.Platform.Components;
	using LocalResources = EvmeDex.Platform.Views.Common.LocalResources;

	/// <summary>
	/// Gives the tooltip for creating each dialog item kind. Values that are not a DialogItemType
	/// give null.
	/// </summary>
	public class DialogItemTypeToCreateTooltipConverter : OneWaySelfMarkupExtensionConverterBase {
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			if (value is HC.DialogItemType) {
				switch ((HC.DialogItemType)value) {
					case HC.DialogItemType.Text:
						return LocalResources.ComponentsViewResources.CreateNewTextVariable;
					case HC.DialogItemType.Number:
						return LocalResources.ComponentsViewResources.CreateNewNumberVariable;
					case HC.DialogItemType.Date:
						return LocalResources.ComponentsViewResources.CreateNewDateVariable;
					case HC.DialogItemType.TrueFalse:
						return LocalResources.ComponentsViewResources.CreateNewTrueFalseVariable;
					case HC.DialogItemType.Image:
						return LocalResources.ComponentsViewResources.CreateNewImageVariable;
					case HC.DialogItemType.MultipleChoice:
						return LocalResources.ComponentsViewResources.CreateNewMultipleChoiceVariable;
					case HC.DialogItemType.Record:
						return LocalResources.ComponentsViewResources.CreateNewRecordVariable;
					case HC.DialogItemType.SingleSelect:
						return LocalResources.ComponentsViewResources.CreateNewSingleSelectVariable;
					case HC.DialogItemType.MultiSelect:
						return LocalResources.ComponentsViewResources.CreateNewMultiSelectVariable;
					case HC.DialogItemType.Table:
						return LocalResources.ComponentsViewResources.CreateNewTableVariable;
					case HC.DialogItemType.Dialog:
						// A bool parameter of true means a top-level dialog. A missing or false
						// parameter gives the child-dialog text.
						if (parameter is bool && ((bool)parameter))
							return LocalResources.ComponentsViewResources.CreateNewDialog;
						else
							return LocalResources.ComponentsViewResources.CreateNewChildDialog;
					case HC.DialogItemType.Computation:
						return LocalResources.ComponentsViewResources.CreateNewComputation;
					case HC.DialogItemType.DialogElementText:
						return LocalResources.ComponentsViewResources.CreateNewTextDialogElement;
					case HC.DialogItemType.DialogElementVerticalSpacing:
						return LocalResources.ComponentsViewResources.CreateNewVerticalSpacingDialogElement;
					case HC.DialogItemType.DialogElementHorizontalDivider:
						return LocalResources.ComponentsViewResources.CreateNewHorizontalDividerDialogElement;
					case HC.DialogItemType.DialogElementScriptLinkButton:
						return LocalResources.ComponentsViewResources.CreateNewScriptLinkDialogElement;
					case HC.DialogItemType.DialogElementInterviewEvent:
						return LocalResources.ComponentsViewResources.CreateNewInterviewEventDialogElement;
					case HC.DialogItemType.DialogElementWebLink:
						return LocalResources.ComponentsViewResources.CreateNewWebLinkDialogElement;
					case HC.DialogItemType.DialogElementImage:
						return LocalResources.ComponentsViewResources.CreateNewImageDialogElement;
					// Any kind without a case throws, so a new DialogItemType member needs a
					// tooltip added here.
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			return null;
		}
	}
}
