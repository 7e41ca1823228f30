using System;

namespace EvmeDex.Platform.Ipc
{
	/// <summary>
	/// Identifies the TestBrowser application; Type is the sender segment of listener keys.
	/// </summary>
	public sealed class TestBrowserProcess : IpcProcess
	{
		public override string Type => "TestBrowser";

		public override string ApplicationName => "EvmeDex Test Browser";

		internal override string ExeName => "TestBrowser";
	}
}
