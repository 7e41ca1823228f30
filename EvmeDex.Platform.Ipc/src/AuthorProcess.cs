/*
 * Supplies the IpcProcess base with this process's type string, display name and executable name.
 */
using System;
using EvmeDex.Platform;

namespace EvmeDex.Platform.Ipc
{
	public sealed class AuthorProcess : IpcProcess
	{
		public override string Type => "Author";

		public override string ApplicationName => "EvmeDex Author";

		internal override string ExeName => "Author";
	}
}
