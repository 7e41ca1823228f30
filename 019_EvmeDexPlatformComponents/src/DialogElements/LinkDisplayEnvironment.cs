using System;

namespace EvmeDex.Platform.Components.DialogElements
{
	/// <summary>
	/// Specifies the environments in which a <see cref="Link" /> may be displayed.
	/// </summary>
	[Flags]
	public enum LinkDisplayEnvironment
	{
		/// <summary>
		/// Flag bits, so Desktop | Server (3) means the link shows in both.
		/// </summary>
		Desktop = 1,
		Server = 2
	}
}
