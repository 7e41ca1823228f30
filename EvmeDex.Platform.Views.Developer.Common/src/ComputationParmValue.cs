/*
 * A mutable record of one computation parameter: its name, its answer value type and its value as
 * text.
 */
using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class ComputationParmValue
	{
		public ComputationParmValue(string name, ValType valType, string val)
		{
			Name = name;
			ValueType = valType;
			Value = val;
		}

		public string Name { get; set; }

		public ValType ValueType { get; set; }

		public string Value { get; set; }
	}
}
