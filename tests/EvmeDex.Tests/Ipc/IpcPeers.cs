using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Ipc;

namespace EvmeDex.Tests.Ipc
{
	/// <summary>
	/// The test process takes WorkspaceServices' part (its pipe is "WorkspaceServices$&lt;pid&gt;") and
	/// starts the other ends as real processes: the peer program (EvmeDex.Tests.IpcPeer) copied as
	/// "&lt;Name&gt;.exe" and run by a copy of the Mono runtime named "&lt;Name&gt;", so that the
	/// process list shows it under the program's name as IpcProcess expects. The copy stays outside the test output,
	/// which holds the real programs of those names, and finds its libraries there through MONO_PATH.
	/// </summary>
	public sealed class IpcPeers : IDisposable
	{
		private readonly string _runtimeFolder = Path.Combine(Path.GetTempPath(), "ipcpeers-" + Guid.NewGuid().ToString("N"));
		private Process _author;

		public IpcPeers()
		{
			typeof(IpcProcess).GetField("s_thisIpcProcess", BindingFlags.NonPublic | BindingFlags.Static)
				.SetValue(null, new Lazy<IpcProcess>(() => new WorkspaceServicesProcess { Id = Process.GetCurrentProcess().Id }));
			IpcListener.Start();
			Directory.CreateDirectory(_runtimeFolder);
		}

		/// <summary>One "Author" peer shared by the tests that need it.</summary>
		public Process Author => _author ?? (_author = Start("Author"));

		public Process Start(string name, string arguments = "")
		{
			string binFolder = Path.GetDirectoryName(new Uri(typeof(IpcPeers).Assembly.CodeBase).LocalPath);
			string peerExe = Path.Combine(_runtimeFolder, name + ".exe");
			File.Copy(Path.Combine(binFolder, "EvmeDex.Tests.IpcPeer.exe"), peerExe, true);
			if (File.Exists(Path.Combine(binFolder, "EvmeDex.Tests.IpcPeer.exe.config")))
				File.Copy(Path.Combine(binFolder, "EvmeDex.Tests.IpcPeer.exe.config"), peerExe + ".config", true);
			string runtime = Path.Combine(_runtimeFolder, name);
			if (!File.Exists(runtime))
				File.Copy("/proc/self/exe", runtime);

			var listening = IpcListener.WaitForMessageAsync(IpcMessageType.Listening, name);
			var peer = Process.Start(new ProcessStartInfo(runtime, $"\"{peerExe}\" /evmedexlauncher={IpcProcess.ThisIpcProcess} {arguments}")
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				WorkingDirectory = binFolder,
				Environment = { ["MONO_PATH"] = binFolder }
			});
			if (!listening.Wait(TimeSpan.FromSeconds(60)))
				throw new TimeoutException($"The {name} peer did not report Listening.");
			// Its pipe is made on a pool thread of its own, which may come after Listening; IpcProcess.Find looks for the pipe.
			string pipe = Path.Combine(Path.GetTempPath(), $"CoreFxPipe_{name}${peer.Id}");
			for (int i = 0; i < 300 && !File.Exists(pipe); i++)
				Thread.Sleep(100);
			return peer;
		}

		/// <summary>
		/// Whether the peer has ended: on exit it leaves the process list IpcProcess reads (a zombie has no name there) at
		/// once, while Process.HasExited turns true only when this runtime reaps it, which under load comes later.
		/// </summary>
		public static bool HasEnded(Process peer)
		{
			string stat = $"/proc/{peer.Id}/stat";
			return peer.HasExited || !File.Exists(stat) || File.ReadAllText(stat).Split(')').Last().TrimStart().StartsWith("Z");
		}

		public static void Stop(Process peer)
		{
			if (peer == null) return;
			try
			{
				if (!peer.HasExited)
				{
					peer.StandardInput.Close();
					if (!peer.WaitForExit(5000))
						peer.Kill();
				}
			}
			catch (InvalidOperationException) { }
			peer.Dispose();
		}

		public void Dispose()
		{
			Stop(_author);
			IpcListener.Stop();
			try { Directory.Delete(_runtimeFolder, true); } catch (IOException) { }
		}
	}
}

namespace EvmeDex.Tests.Ipc
{
	/// <summary>The IPC tests start processes; they run alone, not beside the other test classes.</summary>
	[Xunit.CollectionDefinition(nameof(IpcCollection), DisableParallelization = true)]
	public sealed class IpcCollection : Xunit.ICollectionFixture<IpcPeers>
	{
	}
}
