using System;

namespace EvmeDex.Platform.Ipc
{
	/// <summary>
	/// Identifies Word running the EvmeDex add-in; Type is the sender segment of listener keys.
	/// </summary>
	public sealed class WordProcess : IpcProcess
	{
		public override string Type => "Word";

		public override string ApplicationName => "Microsoft Word";

		internal override string ExeName => "WINWORD";

		/// <summary>
		/// Word is not beside EvmeDex.Platform.dll: it is where Windows registers it (App Paths\Winword.exe); null when
		/// no Word is installed, which StartAsync reports as an unknown executable.
		/// </summary>
		internal override string ExePath => WordUtil.InstalledWordPath;
	}
}
