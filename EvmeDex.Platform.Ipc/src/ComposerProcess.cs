/*
 * Supplies the IpcProcess base with this process's type string, display name and executable name.
 */
using System;
using EvmeDex.Platform;

namespace EvmeDex.Platform.Ipc
{
	public sealed class ComposerProcess : IpcProcess
	{
		public override string Type => "Composer";

		public override string ApplicationName => "EvmeDex Composer";

		internal override string ExeName => "Composer";
	}
}
