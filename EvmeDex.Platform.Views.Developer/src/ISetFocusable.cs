/*
 * Lets callers request focus with arguments and get back a bool outcome.
 */
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Requests focus
	/// </summary>
	public interface ISetFocusable
	{
		#region methods
		bool RequestSetFocus( RequestSetFocusArgs args );
		#endregion methods
	}
}
