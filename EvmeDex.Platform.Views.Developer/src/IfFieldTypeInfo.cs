/*
 * Maps each of the four if-structure field kinds (If, ElseIf, Else and EndIf) to its option
 * display data. That data is a name looked up from the field-editor resources and a relative image
 * path, here the same image for all four. The map is built once, when the type is first used.
 */
using System;
using System.Collections.Generic;

using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using PlatformLanguage = EvmeDex.Platform.Language;


namespace EvmeDex.Platform.Views.Developer
{
	public class IfFieldTypeInfo
	{
		/// <summary>
		/// A dictionary lookup for a kind with no entry here throws, so any IfFieldTypes value
		/// looked up by key needs its own entry.
		/// </summary>
		public static readonly Dictionary<IfFieldTypes, OptionData> IfFieldTypeDataMap = new Dictionary<IfFieldTypes, OptionData>
		{
			{
				IfFieldTypes.If,
				new OptionData {
					ItemName = FieldEditorResources.Resources.GetLocalizedString("OPT_IF_If_If"),
					ImagePath = new Uri("Images\\MergeField.png", UriKind.Relative)
				}
			},
			{
				IfFieldTypes.ElseIf,
				new OptionData {
					ItemName = FieldEditorResources.Resources.GetLocalizedString("OPT_IF_If_ElseIf"),
					ImagePath = new Uri("Images\\MergeField.png", UriKind.Relative)
				}
			},
			{
				IfFieldTypes.Else,
				new OptionData {
					ItemName = FieldEditorResources.Resources.GetLocalizedString("OPT_IF_If_Else"),
					ImagePath = new Uri("Images\\MergeField.png", UriKind.Relative)
				}
			},
			{
				IfFieldTypes.EndIf,
				new OptionData {
					ItemName = FieldEditorResources.Resources.GetLocalizedString("OPT_IF_If_EndIf"),
					ImagePath = new Uri("Images\\MergeField.png", UriKind.Relative)
				}
			}
		};
	}
}
