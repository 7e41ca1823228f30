/*
 * Supplies the IpcProcess base with this process's type string, display name and executable name.
 */
using System;
using EvmeDex.Platform;

namespace EvmeDex.Platform.Ipc
{
	public sealed class AutomatorProcess : IpcProcess
	{
		public override string Type => "Automator";

		public override string ApplicationName => "EvmeDex Automator";

		internal override string ExeName => "Automator";
	}
}
