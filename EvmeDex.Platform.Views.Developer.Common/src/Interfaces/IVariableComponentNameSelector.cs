using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// Extends the field component selector for variables with a settable component-type filter and
	/// acceptable value mask and a HasChoice flag. It also adds events for modification start and
	/// end, variable creation and saving of type-specific logic.
	/// </summary>
	public interface IVariableComponentNameSelector : IFieldComponentNameSelector
	{
		CompType FilterComponentType { get; set; }
		event EventHandler ComponentModificationStarted;
		event EventHandler ComponentModificationCompleted;
		event EventHandler<ComponentCreatedEventArg> VariableCreated;
		event EventHandler<System.EventArgs> TypeSpecificLogicSaving;
		bool HasChoice { get; }
		ValueMask AcceptableValueMask { get; set; }
	}
}
