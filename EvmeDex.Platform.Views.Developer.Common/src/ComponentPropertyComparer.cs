/*
 * Sorts an Actipro property grid's categories and properties into fixed orders. It looks up each
 * entry's position in one of two ordered dictionaries that are filled once in the constructor.
 * Categories are placed by their DisplayName and properties by their ValueName; the dictionary
 * values stay null, and only key positions matter. Compare handles a pair only when both sides are
 * categories or both are properties, and any other pair compares as equal. CompareIndexes turns
 * the two positions into -1, 0 or 1.
 */
using EvmeDex.Platform.Utility.Collections;
using System.Collections;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// Compares component properties and categories, sorting them into a specified order.
	/// </summary>
	public class ComponentPropertyComparer : IComparer
	{
		/// <summary>
		/// Display order of categories, where a key's insertion index is its rank.
		/// </summary>
		private OrderedDictionary<string, object> _categories = new OrderedDictionary<string, object>();
		/// <summary>
		/// Display order of properties by value name, ranked the same way.
		/// </summary>
		private OrderedDictionary<string, object> _properties = new OrderedDictionary<string, object>();

		public ComponentPropertyComparer()
		{
			// Categories and properties are independent lists, so the order of these two calls
			// does not matter.
			InitializeCategories();
			InitializeProperties();
		}

		private void InitializeCategories()
		{
			// Keys are the category resource keys, and Compare matches them against each
			// category's DisplayName. A category is therefore placed by this list only when its
			// display name equals its key.
			_categories.Add(ComponentCategories.GetCategoryResourceKey(ComponentCategory.General), null);
			_categories.Add(ComponentCategories.GetCategoryResourceKey(ComponentCategory.Display), null);
			_categories.Add(ComponentCategories.GetCategoryResourceKey(ComponentCategory.Script), null);
			_categories.Add(ComponentCategories.GetCategoryResourceKey(ComponentCategory.Behavior), null);
			_categories.Add(ComponentCategories.GetCategoryResourceKey(ComponentCategory.WindowOptions), null);
			_categories.Add(ComponentCategories.GetCategoryResourceKey(ComponentCategory.Notes), null);
		}

		private void InitializeProperties()
		{
			// Insertion order is sort order: CompType is index 0, Name is index 2 and Prompt is
			// index 13, so Name sorts before Prompt.
			_properties.Add("CompType", null);
			_properties.Add("Type", null);
			_properties.Add("Name", null);
			_properties.Add("ResultType", null);
			_properties.Add("IsRepeated", null);
			_properties.Add("RepeatType", null);
			_properties.Add("Items", null);
			_properties.Add("ItemsCount", null);
			_properties.Add("MultipleSelect", null);
			_properties.Add("Options", null);
			_properties.Add("OptionsCount", null);
			_properties.Add("OtherAllowed", null);
			_properties.Add("Annotation", null);
			_properties.Add("Prompt", null);
			_properties.Add("FieldHeight", null);
			_properties.Add("MaxLength", null);
			_properties.Add("Validation", null);
			_properties.Add("EnterKeyInsertParagraph", null);
			_properties.Add("DecimalPlaces", null);
			_properties.Add("CurrencySymbol", null);
			_properties.Add("Min", null);
			_properties.Add("Max", null);
			_properties.Add("TrueFalseSameLine", null);
			_properties.Add("Style", null);
			_properties.Add("FieldWidth", null);
			_properties.Add("FieldWidthValue", null);
			_properties.Add("ColumnWidth", null);
			_properties.Add("ColumnWidthValue", null);
			_properties.Add("Title", null);
			_properties.Add("AddIterationButtonText", null);
			_properties.Add("RepeatTitle", null);
			_properties.Add("PromptPosition", null);
			_properties.Add("PromptAlignLeft", null);
			_properties.Add("MaxPromptWidth", null);
			_properties.Add("HideSpreadsheetButtons", null);
			_properties.Add("IsOnParent", null);
			_properties.Add("HideChildButtons", null);
			_properties.Add("ChildPrompt", null);
			_properties.Add("MaxSpreadsheetRows", null);
			_properties.Add("Resource", null);
			_properties.Add("Parameters", null);
			_properties.Add("LocalVars", null);
			_properties.Add("Script", null);
			_properties.Add("GroupType", null);
			_properties.Add("NoneOfTheAbove", null);
			_properties.Add("LinkVariables", null);
			_properties.Add("AskAutomatically", null);
			_properties.Add("WarnIfUnanswered", null);
			_properties.Add("SaveAnswer", null);
			_properties.Add("AutoInterviewAction", null);
			_properties.Add("HideIfVarsUnused", null);
			_properties.Add("AlwaysStop", null);
			_properties.Add("DefaultMergeList", null);
			_properties.Add("DefFormat", null);
			_properties.Add("DefUnansText", null);
			_properties.Add("DefFieldWidth", null);
			_properties.Add("DefAlignment", null);
			_properties.Add("DefFillChar", null);
			_properties.Add("Caption", null);
			_properties.Add("FontSize", null);
			_properties.Add("Justification", null);
			_properties.Add("ImageFile", null);
			_properties.Add("ComputedVariableName", null);
			_properties.Add("LinkDisplayEnvironment", null);
			_properties.Add("LinkDisplayStyle", null);
			_properties.Add("LinkDisplayType", null);
			_properties.Add("ButtonHeight", null);
			_properties.Add("VariableName", null);
			_properties.Add("ButtonWidth", null);
			_properties.Add("Url", null);
			_properties.Add("WindowOpenFeatures", null);
			_properties.Add("Spacing", null);
			_properties.Add("DisplayTextIn", null);
		}

		#region IComparer Implementation

		public int Compare(object x, object y)
		{
			if (x is ActiproSoftware.Windows.Controls.PropertyGrid.Primitives.ICategoryDataAccessor)
			{
				if (!(y is ActiproSoftware.Windows.Controls.PropertyGrid.Primitives.ICategoryDataAccessor)) return 0;

				var catA = (ActiproSoftware.Windows.Controls.PropertyGrid.Primitives.ICategoryDataAccessor)x;
				var catB = (ActiproSoftware.Windows.Controls.PropertyGrid.Primitives.ICategoryDataAccessor)y;

				// A category comes first when its key was added earlier, so General sorts before
				// Display.
				var indexA = _categories.IndexOfKey(catA.DisplayName);
				var indexB = _categories.IndexOfKey(catB.DisplayName);

				return CompareIndexes(indexA, indexB);
			}

			if (x is ActiproSoftware.Windows.Controls.PropertyGrid.Primitives.IPropertyDataAccessor)
			{
				if (!(y is ActiproSoftware.Windows.Controls.PropertyGrid.Primitives.IPropertyDataAccessor)) return 0;

				var propA = (ActiproSoftware.Windows.Controls.PropertyGrid.Primitives.IPropertyDataAccessor)x;
				var propB = (ActiproSoftware.Windows.Controls.PropertyGrid.Primitives.IPropertyDataAccessor)y;

				// Properties are ranked by ValueName, so the label the grid shows has no effect on
				// their order.
				var indexA = _properties.IndexOfKey(propA.ValueName);
				var indexB = _properties.IndexOfKey(propB.ValueName);

				return CompareIndexes(indexA, indexB);
			}

			// An accessor that is neither a category nor a property compares as equal to anything.
			return 0;
		}

		private int CompareIndexes(int i, int j)
		{
			// Returns only -1, 0 or 1; for Name (index 2) against Prompt (index 13) the result is
			// -1.
			if (i == j) return 0;
			return i < j ? -1 : 1;
		}

		#endregion
	}
}
