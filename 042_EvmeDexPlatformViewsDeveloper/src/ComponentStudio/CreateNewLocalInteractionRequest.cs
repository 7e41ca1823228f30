using EvmeDex.Platform.Components;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Views.Common;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Title has no setter and no constructor here assigns it.
	/// </summary>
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
		public ValType ValueType { get; set; }
		public IEnumerable<ValType> AvailableValueTypes { get; set; }
	}
}
