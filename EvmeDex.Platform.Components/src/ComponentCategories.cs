/*
 * Maps each handled ComponentCategory value to its matching string from Properties.Resources, and
 * throws for any other value.
 */
using System;

namespace EvmeDex.Platform.Components
{
	public static class ComponentCategories
	{
		public static string GetCategoryResourceKey(ComponentCategory category)
		{
			switch(category)
			{
				case ComponentCategory.Behavior:
					return Properties.Resources.Behavior_Category;
				case ComponentCategory.Display:
					return Properties.Resources.Display_Category;
				case ComponentCategory.General:
					return Properties.Resources.General_Category;
				case ComponentCategory.Script:
					return Properties.Resources.Script_Category;
				case ComponentCategory.WindowOptions:
					return Properties.Resources.WindowOptions_Category;
				case ComponentCategory.Notes:
					return Properties.Resources.Notes_Category;
			}

			// Reached only for values with no case above, such as an integer cast to
			// ComponentCategory, so callers get an exception instead of a null or empty name.
			throw new IndexOutOfRangeException();
		}
	}
}
