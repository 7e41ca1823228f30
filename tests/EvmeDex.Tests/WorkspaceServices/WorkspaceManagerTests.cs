/*
 * Runs a real WorkspaceManager over a temporary workspace and checks the effects that reach
 * outside it: files rewritten by its watcher, IPC notices posted to the "Author" peer, and a
 * dictionary copied from a per-user registry setting. NoticeAsync registers a handler before
 * running the action, so a notice posted while the action runs is not lost. It then waits up to 30
 * seconds for that notice and unregisters the handler in a finally block. Tests that start the
 * manager stop it in finally blocks, so its watcher does not keep running after the test fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvmeDex.Platform;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WorkspaceServices;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using Microsoft.Win32;
using EvmeDex.Tests.Ipc;
using Xunit;

namespace EvmeDex.Tests.WorkspaceServices
{
	/// <summary>
	/// A workspace's manager without its database (LocalDB is not on this machine): what the watcher reports and what
	/// removal does reach it, and Author (the IPC peer, which posts each notice back) hears of deleted templates and of package
	/// jobs; an opened workspace gets the user's variable dictionary.
	/// </summary>
	[Collection(nameof(IpcCollection))]
	public class WorkspaceManagerTests : IDisposable
	{
		/// <summary>
		/// Comes from the IpcCollection fixture and is shared by the tests in that collection;
		/// these tests only read its Author peer.
		/// </summary>
		private readonly IpcPeers _peers;
		/// <summary>
		/// The workspace is a Sales subfolder of a unique temp folder, so Dispose can delete the
		/// parent and with it files written beside the workspace, such as the dictionary in the
		/// Opening test.
		/// </summary>
		private readonly string _workspace = Path.Combine(Path.GetTempPath(), "wsm-" + Guid.NewGuid().ToString("N"), "Sales");

		public WorkspaceManagerTests(IpcPeers peers)
		{
			_peers = peers;
			Directory.CreateDirectory(_workspace);
			// An empty config file is enough to mark the folder as a workspace;
			// WorkspaceServicesTests shows a folder without it being refused.
			File.WriteAllText(Path.Combine(_workspace, AuthorWorkspaceUtilities.WorkspaceConfigFileName), "");
		}

		public void Dispose()
		{
			Directory.Delete(Path.GetDirectoryName(_workspace), true);
		}

		/// <summary>The first notice of the type that Author receives while the action runs.</summary>
		private async Task<T> NoticeAsync<T>(IpcMessageType type, Func<Task> action)
		{
			// Reads the Author peer before the listener is registered for it; the value itself is
			// discarded.
			_ = _peers.Author;
			// TrySetResult keeps only the first payload, so later notices of the same type during
			// the action are ignored instead of throwing.
			var notice = new TaskCompletionSource<object>();
			IpcMessageHandler handler = m => notice.TrySetResult(m.Payload);
			IpcListener.Register(type, "Author", handler);
			try
			{
				await action();
				// WhenAny returns whichever task ends first; if the 30-second delay wins,
				// Assert.Same fails, so a notice that never comes fails the test instead of
				// hanging it.
				Assert.Same(notice.Task, await Task.WhenAny(notice.Task, Task.Delay(TimeSpan.FromSeconds(30))));
				// Result does not block because the task has completed; IsType fails on a payload
				// of another type and otherwise returns it as T.
				return Assert.IsType<T>(notice.Task.Result);
			}
			finally
			{
				// Unregistering in finally keeps this handler from catching notices meant for
				// later tests in the same collection.
				IpcListener.Unregister(type, "Author", handler);
			}
		}

		/// <summary>
		/// A TemplateDeleted payload pairs the workspace folder with the template's file name, as
		/// the tests below assert.
		/// </summary>
		private Task<Tuple<string, string>> TemplateDeletedNoticeAsync(Func<Task> action) => NoticeAsync<Tuple<string, string>>(IpcMessageType.TemplateDeleted, action);

		[Fact]
		public async Task TheWatcher_TranslatesAChangedTemplateAgain_AndADeletedOneReachesAuthor()
		{
			string letter = WorkspaceServicesTests.MakeTemplate(_workspace, "Letter.docx", "Dear \u00ABClient Name\u00BB,", new TextVariable("Client Name"));
			// The interview file is what translation writes, so its presence shows that the
			// watcher reacted.
			string interview = AuthorWorkspaceUtilities.GetTemplateInterviewFilePath(_workspace, "Letter.docx");
			var manager = new WorkspaceManager(_workspace);
			await manager.StartAsync();
			// The start's own update ends in the missing database; the watcher runs.
			await manager.CompleteInProgressTasks();
			// Starting alone leaves no interview; only the change made below produces one.
			Assert.False(File.Exists(interview));
			try
			{
				// Rewriting the template with new text is the change the watcher has to notice.
				EvmeDex.Tests.Core.AssemblyWorkerTests.WriteDocxTemplate(letter, "Dear \u00ABClient Name\u00BB, thank you.");
				// Polls every 100 ms up to 300 times, about 30 seconds, and stops as soon as the
				// interview appears.
				for (int i = 0; i < 300 && !File.Exists(interview); i++)
					await Task.Delay(100);
				Assert.Contains("Client Name", File.ReadAllText(interview));

				// The delete runs inside the action, so the TemplateDeleted handler is already
				// registered when the file disappears.
				var notice = await TemplateDeletedNoticeAsync(() => Task.Run(() => File.Delete(letter)));

				Assert.Equal(Tuple.Create(_workspace, "Letter.docx"), notice);
			}
			finally
			{
				await manager.StopAsync();
			}
		}

		[Fact]
		public async Task Removal_DeletesTheFile_AndTellsAuthorOfTheTemplateOnly_ThoughTheDatabaseIsMissing()
		{
			string letter = WorkspaceServicesTests.MakeTemplate(_workspace, "Letter.docx", "Dear \u00ABClient Name\u00BB,", new TextVariable("Client Name"));
			var manager = new WorkspaceManager(_workspace);

			var notice = await TemplateDeletedNoticeAsync(async () =>
			{
				// The component file is removed first by its bare name; if this raised a
				// TemplateDeleted notice, that notice would be the one captured, and the equality
				// check below would catch it.
				await manager.RemoveFileAsync("Letter.cmp");
				// The template is removed by full path; the call still ends in the LocalDB error,
				// yet the asserts after it show that the file is gone and the notice was sent.
				var error = await Assert.ThrowsAsync<Exception>(() => manager.RemoveFileAsync(letter));
				Assert.Equal("Microsoft LocalDB is not installed.", error.Message);
			});

			Assert.Equal(Tuple.Create(_workspace, "Letter.docx"), notice);
			Assert.False(File.Exists(letter));
			Assert.False(File.Exists(Path.ChangeExtension(letter, ".cmp")));
		}

		[Fact]
		public async Task PackageCreation_TellsAuthorOfTheJobsStatus()
		{
			var manager = new WorkspaceManager(_workspace);
			PackageCreationStatus begun = null;

			// BeginPackageCreation returns its status at once; it runs inside the action so that
			// the handler is registered before the first status change is posted.
			var status = await NoticeAsync<PackageCreationStatus>(IpcMessageType.PackageCreationStatusChanged,
				() => Task.Run(() => begun = manager.BeginPackageCreation(new List<string> { "Letter.docx" })));
			// Ends the job by the id returned from Begin, so it does not stay open after the test.
			await manager.EndPackageCreation(begun.JobId);

			Assert.Equal(begun.JobId, status.JobId);
			Assert.Equal(_workspace, status.WorkspaceFolderPath);
		}

		[Fact]
		public async Task Opening_CopiesTheUsersVariableDictionaryIntoTheWorkspace()
		{
			// The dictionary sits beside the workspace, not in it, so a copy inside the workspace
			// can only come from the manager.
			string dictionary = Path.Combine(Path.GetDirectoryName(_workspace), "names.hvd");
			File.WriteAllText(dictionary, "Name,Type,Notes\nClient Name,Text,The client\n");
			// The registry value tells the manager where the user's variable dictionary is; the
			// finally block removes it again so other tests do not read it.
			using (var locations = Registry.CurrentUser.CreateSubKey(Util.CreateSectionPath("Locations")))
				locations.SetValue("Variable Dictionary File", dictionary);
			var manager = new WorkspaceManager(_workspace);
			try
			{
				await manager.StartAsync();
			}
			finally
			{
				using (var locations = Registry.CurrentUser.OpenSubKey(Util.CreateSectionPath("Locations"), true))
					locations.DeleteValue("Variable Dictionary File");
				await manager.StopAsync();
			}

			// The copy inside the workspace must match the source byte for byte as text, under the
			// fixed name variabledictionary.hvd.
			Assert.Equal(File.ReadAllText(dictionary), File.ReadAllText(Path.Combine(_workspace, "variabledictionary.hvd")));
		}
	}
}
