/*
 * Holds display data for the two if-condition types: a public map from each IfConditionType to its
 * localized name and image, and a private list of option list-box items for the same types. Static
 * field initializers run in textual order before the static constructor body. So the map already
 * exists when the constructor copies each item's name and image from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Threading;

using Common = EvmeDex.Platform.Views.Developer.Common;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using PlatformLanguage = EvmeDex.Platform.Language;


namespace EvmeDex.Platform.Views.Developer
{
	public class IfConditionInfo
	{
		/// <summary>
		/// Names are looked up from the field-editor resources once, during type initialization,
		/// and both entries share the same relative image path.
		/// </summary>
		public static readonly Dictionary<IfConditionType, OptionData> ConditionTypeDataMap = new Dictionary<IfConditionType, OptionData>
		{
			{
				IfConditionType.Variable, 
				new OptionData { 
					ItemName = FieldEditorResources.Resources.GetLocalizedString("Condition_Variable"),
					ImagePath = new Uri("Images\\MergeField.png", UriKind.Relative)
				}
			},
			{
				IfConditionType.Expression, 
				new OptionData { 
					ItemName = FieldEditorResources.Resources.GetLocalizedString("Condition_Expression"),
					ImagePath = new Uri("Images\\MergeField.png", UriKind.Relative)
				}
			}
		};

		private static readonly IEnumerable<IfConditionTypeOptionListBoxItem> s_conditionTypeOptions =
			new System.Collections.ObjectModel.ObservableCollection<IfConditionTypeOptionListBoxItem>
			{
				new IfConditionTypeOptionListBoxItem(IfConditionType.Variable, advanced: false, groupName: ""),
				new IfConditionTypeOptionListBoxItem(IfConditionType.Expression, advanced: false, groupName: "")
			};

		static IfConditionInfo()
		{
			// initialize data for each condition option
			foreach (var conditionOptionListBoxItem in s_conditionTypeOptions)
			{
				// The indexer throws KeyNotFoundException for an item whose option has no map
				// entry, which would make type initialization fail, so every option in the list
				// needs a key here.
				var data = ConditionTypeDataMap[conditionOptionListBoxItem.Option];
				conditionOptionListBoxItem.ItemName = data.ItemName;
				conditionOptionListBoxItem.ImagePath = data.ImagePath;
			}
		}
	}
}
