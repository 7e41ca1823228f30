/*
 * Describes a component name and type pair that can be converted into a ComponentId.
 */
using System.Diagnostics;

using EvmeDex.Platform.Components;


namespace EvmeDex.Platform.Parser
{
	[DebuggerDisplay("{Name}, {Type}")]
	public class ComponentIdDTO
	{
		public string Name { get; set; }
		public CompType Type { get; set; }

		public ComponentId ToComponentId()
		{
			return new ComponentId(Name, Type);
		}
	}
}
