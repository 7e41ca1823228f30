/*
 * A named, typed variable with an integer repeat level.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	public class Variable
	{
		public string Name { get; set; }

		public string Type { get; set; }

		public int RepeatLevel { get; set; }
	}
}
