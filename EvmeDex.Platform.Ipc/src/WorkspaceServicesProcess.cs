/*
 * Supplies the IpcProcess base with the workspace services process's type string, display name and
 * executable name.
 */
using System;
using EvmeDex.Platform;

namespace EvmeDex.Platform.Ipc
{
	public sealed class WorkspaceServicesProcess : IpcProcess
	{
		public override string Type => "WorkspaceServices";

		public override string ApplicationName => "EvmeDex Workspace Services";

		internal override string ExeName => "WorkspaceServices";
	}
}
