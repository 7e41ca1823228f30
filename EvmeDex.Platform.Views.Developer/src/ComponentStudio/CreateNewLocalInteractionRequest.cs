/*
 * Carries the data for the dialog that adds a parameter or local variable: the name, the
 * component's parameter and local variable definitions, and the chosen value type. The type starts
 * as Text and is offered from Text, Number and TrueFalse.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Views.Common;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class CreateNewLocalInteractionRequest : RequestContextBase
	{
		public CreateNewLocalInteractionRequest(string title)
		{
			Title = title;
		}

		public override string Title { get; }
		public string Name { get; set; }
		public CompParametersDef Parameters { get; set; }
		public LocalVarsDef LocalVariables { get; set; }
		// The types a parameter or local variable may have (ScriptComponentViewModel.AddLocal drops any other).
		public ValType ValueType { get; set; } = ValType.Text;
		public IEnumerable<ValType> AvailableValueTypes { get; set; } = new[] { ValType.Text, ValType.Number, ValType.TrueFalse };
	}
}
