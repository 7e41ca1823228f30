namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// Names the toolbar modes, computation, dialog or expression, with Computation as the zero
	/// default.
	/// </summary>
	public enum ToolbarModeType
	{
		Computation,
		Dialog,
		Expression
	}
}
