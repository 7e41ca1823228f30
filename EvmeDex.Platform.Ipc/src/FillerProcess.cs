/*
 * Supplies the IpcProcess base with this process's type string, display name and executable name.
 */
using System;
using EvmeDex.Platform;

namespace EvmeDex.Platform.Ipc
{
	public sealed class FillerProcess : IpcProcess
	{
		public override string Type => "Filler";

		public override string ApplicationName => "EvmeDex Filler";

		internal override string ExeName => "Filler";
	}
}
