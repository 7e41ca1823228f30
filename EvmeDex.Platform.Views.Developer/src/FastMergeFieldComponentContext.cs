/*
 * Wraps an editor component context and queries its component repository for components matching
 * hint text, restricted to the mask's component kinds and sorted by name.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer
{
	public class FastMergeFieldComponentContext : FieldEditorComponentContext
	{
		public FastMergeFieldComponentContext(IEditorComponentContext context) : base(context)
		{
		}

		public IEnumerable<IComponentDescriptor> GetFilteredComponents(string hintText)
		{
			const CompMask Mask = CompMask.M_COMPUTED_VAR | CompMask.M_VARIABLE_LIST |
				CompMask.M_TRUE_FALSE_VAR | CompMask.M_NUMBER_VAR | CompMask.M_TEXT_VAR;

			// Only the Items of the query result are returned.
			return ComponentRepositoryContext.QueryComponents(hintText, Mask, new EvmeDex.Platform.QueryConstraints<IComponentDescriptor>().SortBy("Name")).Items;
		}
	}
}
