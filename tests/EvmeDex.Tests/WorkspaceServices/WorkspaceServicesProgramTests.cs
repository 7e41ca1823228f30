using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using EvmeDex.Platform;
using EvmeDex.Platform.Ipc;
using EvmeDex.Tests.Ipc;
using Xunit;

namespace EvmeDex.Tests.WorkspaceServices
{
	[CollectionDefinition(nameof(WorkspaceServicesProgramCollection), DisableParallelization = true)]
	public sealed class WorkspaceServicesProgramCollection
	{
	}

	/// <summary>
	/// WorkspaceServices.exe started under Xvfb, as the authoring programs start it (launcher argument, Listening), by a
	/// runtime copy named "WorkspaceServices" so that it knows itself as that IPC process. The test process is the launcher;
	/// an "Author" peer keeps the program alive until the test ends it.
	/// </summary>
	[Collection(nameof(WorkspaceServicesProgramCollection))]
	public class WorkspaceServicesProgramTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "wsp-" + Guid.NewGuid().ToString("N"));

		public WorkspaceServicesProgramTests()
		{
			Directory.CreateDirectory(_root);
		}

		public void Dispose()
		{
			Directory.Delete(_root, true);
		}

		private Process StartProgram(out IpcProcess program)
		{
			string binFolder = Path.GetDirectoryName(new Uri(typeof(WorkspaceServicesProgramTests).Assembly.CodeBase).LocalPath);
			string runtime = Path.Combine(_root, "WorkspaceServices");
			File.Copy("/proc/self/exe", runtime);
			var listening = IpcListener.WaitForMessageAsync(IpcMessageType.Listening, "WorkspaceServices");
			var process = Process.Start(new ProcessStartInfo("xvfb-run",
				$"-a \"{runtime}\" \"{Path.Combine(binFolder, "WorkspaceServices.exe")}\" /evmedexlauncher={IpcProcess.ThisIpcProcess}")
			{
				UseShellExecute = false,
				WorkingDirectory = binFolder
			});
			Assert.True(listening.Wait(TimeSpan.FromSeconds(60)), "WorkspaceServices did not report Listening.");
			program = listening.Result.Sender;
			return process;
		}

		[Fact]
		public async Task Started_it_answers_over_ipc_and_shuts_itself_down_once_no_authoring_program_runs()
		{
			string workspace = Path.Combine(_root, "Sales");
			Directory.CreateDirectory(workspace);
			File.WriteAllText(Path.Combine(workspace, AuthorWorkspaceUtilities.WorkspaceConfigFileName), "");
			Process process;
			using (var peers = new IpcPeers())
			{
				Assert.NotNull(peers.Author);
				process = StartProgram(out var program);

				var baseUrl = await program.PostAndGetResponseAsync(IpcMessageType.GetWorkspaceServicesBaseUrl, string.Empty, IpcMessageType.GetWorkspaceServicesBaseUrlSuccess);
				var opened = await program.PostAndGetResponseAsync(IpcMessageType.ChangeWorkingFolderRequest, new[] { workspace }, IpcMessageType.ChangeWorkingFolderResponse);
				var refused = await program.PostAndGetResponseAsync(IpcMessageType.ChangeWorkingFolderRequest, new[] { _root }, IpcMessageType.ChangeWorkingFolderResponse);

				var url = new Uri(Assert.IsType<string>(baseUrl.Payload));
				string page;
				using (var http = new HttpClient())
				{
					// Over 127.0.0.1, addressed to the host name the program listens under.
					var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{url.Port}/hd/GetInterview?sessionID=s1");
					request.Headers.Host = url.Authority;
					var response = await http.SendAsync(request);
					Assert.Equal(HttpStatusCode.OK, response.StatusCode);
					page = await response.Content.ReadAsStringAsync();
				}
				Assert.Equal("localhost", url.Host);
				Assert.Equal("/", url.AbsolutePath);
				Assert.Equal(string.Empty, opened.Payload);
				Assert.StartsWith($"The selected folder \"{_root}\" does not exist or is not configured as a workspace.", Assert.IsType<string>(refused.Payload));
				Assert.Contains("<title>EvmeDex Test Interview Window</title>", page);
				Assert.False(process.HasExited);
			}

			// The Author peer has ended: the program's check every 5 s finds no authoring program and stops.
			Assert.True(process.WaitForExit(60000), "WorkspaceServices did not shut down.");
			Assert.Equal(0, process.ExitCode);
		}
	}
}
