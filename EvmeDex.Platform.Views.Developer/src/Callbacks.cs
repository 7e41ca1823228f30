#region

using System;

using EvmeDex.Platform.Views.Developer.Common.EventArgs;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Delegate for options change events.
	/// </summary>
	public delegate void OptionsChangedEvent(object? sender, EventArgs e);

	/// <summary>
	/// Callback taking the expression as a string. Unlike the other delegates here, it carries no
	/// sender or event args.
	/// </summary>
	public delegate void SetExpression(string expressionString);

	/// <summary>
	/// Delegate for multiple choice option variable type changes.
	/// </summary>
	public delegate void VariableTypeChangedEvent(object? sender, VariableTypeChangedEventArgs args);

	/// <summary>
	/// Delegate for writeable property change events.
	/// </summary>
	public delegate void WriteablePropertyResolvedChoiceChangedHandler(
		object sender, WriteablePropertyResolvedChoiceChangedEventArgs args);
}
