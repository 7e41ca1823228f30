/*
 * Request context holding the error text shown by the resolve-errors dialog.
 */
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class ResolveComponentErrorsInteractionRequest : RequestContextBase
	{
		public string Errors { get; set; }
	}
}
