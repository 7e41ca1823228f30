/*
 * Maps component types, dialog item types and value types to the names shown for them and, for the
 * first two, to an icon. The three dictionaries are filled once, when the class is first used.
 * Each icon entry comes from Item, which joins the shared image folder, an icon file name and
 * ".png" into one relative URI. Names are read from the resource properties at that moment, so
 * they use the UI culture then in effect; a later culture change does not reach the stored
 * strings. Looking up a key that has no entry makes the dictionary indexer throw
 * KeyNotFoundException, so callers that may pass other members need TryGetValue.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common.LocalResources;

namespace EvmeDex.Platform.Views.Common
{
	/// <summary>
	/// How component types, dialog items and value types are shown: their names and icons.
	/// </summary>
	public static class ComponentDisplayInfo
	{
		/// <summary>
		/// Pack path to the Images/Components folder inside the EvmeDex.Platform.Views assembly. It
		/// ends with "/" so Item can append a file name with no separator.
		/// </summary>
		private const string ImageFolder = "/EvmeDex.Platform.Views;component/Images/Components/";

		/// <summary>
		/// Pairs a display name with an icon. For example, Item(name, "TextVar") gives the
		/// ImagePath "/EvmeDex.Platform.Views;component/Images/Components/TextVar.png".
		/// </summary>
		private static OptionData Item(string name, string image)
		{
			// The path starts with "/" and has no scheme, so it is built as a relative URI that
			// WPF resolves against the application's pack resources.
			return new OptionData { ItemName = name, ImagePath = new Uri(ImageFolder + image + ".png", UriKind.Relative) };
		}

		/// <summary>
		/// Some entries share icons: multChoiceFormatType reuses MultChoiceVar and fixedTableType
		/// reuses TableVar. expressionType shows the same name and icon as compVarType.
		/// </summary>
		public static readonly Dictionary<CompType, OptionData> CompTypeDataMap = new Dictionary<CompType, OptionData>
		{
			{ CompType.textVarType, Item(ViewsResources.Text_Header, "TextVar") },
			{ CompType.numberVarType, Item(ViewsResources.Number_Header, "NumberVar") },
			{ CompType.dateVarType, Item(ViewsResources.Date_Header, "DateVar") },
			{ CompType.trueFalseVarType, Item(ViewsResources.TrueFalse_Header, "TrueFalseVar") },
			{ CompType.multChoiceVarType, Item(ViewsResources.MultipleChoice_Header, "MultChoiceVar") },
			{ CompType.singleSelectVarType, Item(ViewsResources.SingleSelect_Header, "SingleSelectVar") },
			{ CompType.multiSelectVarType, Item(ViewsResources.MultiSelect_Header, "MultiSelectVar") },
			{ CompType.compVarType, Item(ViewsResources.Computation_Header, "ComputationVar") },
			{ CompType.recordVarType, Item(ViewsResources.Record_Header, "RecordVar") },
			{ CompType.tableVarType, Item(ViewsResources.Table_Header, "TableVar") },
			{ CompType.imageVarType, Item(ViewsResources.ImageValType, "ImageVar") },
			{ CompType.staticTextType, Item(ViewsResources.TextDialogElement, "DialogElementText") },
			{ CompType.variableListType, Item(ViewsResources.Dialog_Header, "Dialog") },
			{ CompType.multChoiceFormatType, Item(ComponentsViewResources.M_MULT_CHOICE_FORMAT, "MultChoiceVar") },
			{ CompType.fixedTableType, Item(ComponentsViewResources.M_FIXEDTABLE, "TableVar") },
			{ CompType.expressionType, Item(ViewsResources.Computation_Header, "ComputationVar") },
		};

		/// <summary>
		/// Variable entries repeat the names and icons of the matching CompType entries. Dialog
		/// elements such as the divider, spacing, script link, web link and image have icons of
		/// their own.
		/// </summary>
		public static readonly Dictionary<DialogItemType, OptionData> DialogItemTypeDataMap = new Dictionary<DialogItemType, OptionData>
		{
			{ DialogItemType.TextVariable, Item(ViewsResources.Text_Header, "TextVar") },
			{ DialogItemType.NumberVariable, Item(ViewsResources.Number_Header, "NumberVar") },
			{ DialogItemType.DateVariable, Item(ViewsResources.Date_Header, "DateVar") },
			{ DialogItemType.TrueFalseVariable, Item(ViewsResources.TrueFalse_Header, "TrueFalseVar") },
			{ DialogItemType.MultipleChoiceVariable, Item(ViewsResources.MultipleChoice_Header, "MultChoiceVar") },
			{ DialogItemType.SingleSelectVariable, Item(ViewsResources.SingleSelect_Header, "SingleSelectVar") },
			{ DialogItemType.MultiSelectVariable, Item(ViewsResources.MultiSelect_Header, "MultiSelectVar") },
			{ DialogItemType.ComputedVariable, Item(ViewsResources.Computation_Header, "ComputationVar") },
			{ DialogItemType.RecordVariable, Item(ViewsResources.Record_Header, "RecordVar") },
			{ DialogItemType.TableVariable, Item(ViewsResources.Table_Header, "TableVar") },
			{ DialogItemType.ImageVariable, Item(ViewsResources.ImageValType, "ImageVar") },
			{ DialogItemType.Dialog, Item(ViewsResources.Dialog_Header, "Dialog") },
			{ DialogItemType.TextDialogElement, Item(ViewsResources.TextDialogElement, "DialogElementText") },
			{ DialogItemType.HorizontalDividerDialogElement, Item(ViewsResources.HorizontalDividerDialogElement, "DialogElementDivider") },
			{ DialogItemType.VerticalSpacingDialogElement, Item(ViewsResources.VerticalSpacingDialogElement, "DialogElementSpacing") },
			{ DialogItemType.ScriptLinkDialogElement, Item(ViewsResources.ScriptLinkDialogElement, "DialogElementScriptLink") },
			{ DialogItemType.WebLinkDialogElement, Item(ViewsResources.WebLinkDialogElement, "DialogElementWebLink") },
			{ DialogItemType.ImageDialogElement, Item(ViewsResources.ImageDialogElement, "DialogElementImage") },
		};

		/// <summary>
		/// Value types get only a name, with no icon. Each list type, such as TextList, has its own
		/// name rather than reusing the name of its element type.
		/// </summary>
		public static readonly Dictionary<ValType, string> ValTypeStringMap = new Dictionary<ValType, string>
		{
			{ ValType.None, ViewsResources.NoneValType },
			{ ValType.Text, ViewsResources.TextValType },
			{ ValType.Number, ViewsResources.NumberValType },
			{ ValType.Date, ViewsResources.DateValType },
			{ ValType.TrueFalse, ViewsResources.TrueFalseValType },
			{ ValType.MultipleChoice, ViewsResources.MultipleChoiceValType },
			{ ValType.Record, ViewsResources.RecordValType },
			{ ValType.Image, ViewsResources.ImageValType },
			{ ValType.TextList, ViewsResources.TextListValType },
			{ ValType.NumberList, ViewsResources.NumberListValType },
			{ ValType.DateList, ViewsResources.DateListValType },
			{ ValType.TrueFalseList, ViewsResources.TrueFalseListValType },
			{ ValType.RecordList, ViewsResources.RecordListValType },
		};
	}
}
