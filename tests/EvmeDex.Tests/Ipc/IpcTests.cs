/*
 * Runs in the IPC collection, sharing one IpcPeers fixture and running alone. The test process
 * plays WorkspaceServices and talks to peer processes the fixture starts. The tests post a request
 * and check the reply, parse process strings, and watch a peer end mid-request. They also send
 * change notifications whose echoes come back through IpcListener handlers. Handlers registered
 * for a test are removed in finally blocks because IpcListener is shared by every test in the
 * process.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Database;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Ipc.Payload;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using Xunit;

namespace EvmeDex.Tests.Ipc
{
	[Collection(nameof(IpcCollection))]
	public class IpcTests
	{
		private readonly IpcPeers _peers;

		public IpcTests(IpcPeers peers)
		{
			_peers = peers;
		}

		[Fact]
		public async Task A_request_reaches_the_handler_registered_for_its_type_and_the_response_comes_back()
		{
			// Reading Author starts the shared peer on first use; Find must then locate that same
			// process.
			var peer = _peers.Author;

			var author = IpcProcess.Find<AuthorProcess>();
			Assert.Equal(peer.Id, author.Id);
			bool otherSenderCalled = false;
			// This handler is for the same message type but registered for Composer senders. Its
			// staying uncalled shows the reply is routed by sender type as well as message type.
			IpcMessageHandler composerHandler = m => otherSenderCalled = true;
			IpcListener.Register(IpcMessageType.DeveloperCreate, IpcProcess.GetType<ComposerProcess>(), composerHandler);
			var request = new[] { "/ws/New.docx", "New", "A new template", "" };
			IpcMessage response;
			try
			{
				// Request and response use the same type; the test expects the payload back
				// unchanged.
				response = await author.PostAndGetResponseAsync(IpcMessageType.DeveloperCreate, request, IpcMessageType.DeveloperCreate);
			}
			finally
			{
				IpcListener.Unregister(IpcMessageType.DeveloperCreate, IpcProcess.GetType<ComposerProcess>(), composerHandler);
			}

			Assert.Equal(request, Assert.IsType<string[]>(response.Payload));
			Assert.IsType<AuthorProcess>(response.Sender);
			Assert.Equal(peer.Id, response.Sender.Id);
			Assert.False(otherSenderCalled);
		}

		[Fact]
		public void A_process_string_names_the_type_and_id_of_a_known_program()
		{
			// "Name$pid" gives the matching process type and id, and ToString writes the same text
			// back. A known name without an id gives id 0, and an unknown program name gives null.
			var process = IpcProcess.FromString("WorkspaceServices$4242");
			Assert.IsType<WorkspaceServicesProcess>(process);
			Assert.Equal(4242, process.Id);
			Assert.Equal("WorkspaceServices$4242", process.ToString());
			Assert.Equal(0, IpcProcess.FromString("Author").Id);
			Assert.Null(IpcProcess.FromString("Notepad$1"));
		}

		[Fact]
		public async Task A_process_that_ends_while_a_request_waits_raises_IpcProcessTerminatedException()
		{
			// The argument goes to the peer, which this test expects to end on EditTemplateRequest
			// instead of answering.
			var peer = _peers.Start("Filler", "/exiton=EditTemplateRequest");
			try
			{
				var filler = IpcProcess.Find<FillerProcess>();
				await Assert.ThrowsAsync<IpcProcessTerminatedException>(() =>
					filler.PostAndGetResponseAsync(IpcMessageType.EditTemplateRequest, new[] { "/ws/Main.docx" }, IpcMessageType.EditTemplateResponse));
				// HasEnded is used rather than HasExited because the ended peer may not have been
				// reaped yet.
				Assert.True(IpcPeers.HasEnded(peer));
			}
			finally
			{
				IpcPeers.Stop(peer);
			}
		}

		[Fact]
		public async Task The_change_notifier_tells_Author_which_templates_were_added_changed_and_deleted()
		{
			// Discarding the value still starts the Author peer if it is not running.
			_ = _peers.Author;
			var received = new ConcurrentDictionary<IpcMessageType, object>();
			var allReceived = new TaskCompletionSource<bool>();
			var types = new[] { IpcMessageType.TemplateAdded, IpcMessageType.TemplateChanged, IpcMessageType.TemplateDeleted, IpcMessageType.TrackingDatabaseUpdated };
			// The peer posts every message back, so what Author received comes back here.
			IpcMessageHandler handler = m =>
			{
				received[m.Type] = m.Payload;
				// TrySetResult is used because later echoes can reach the handler after all four
				// have arrived.
				if (received.Count == types.Length) allReceived.TrySetResult(true);
			};
			// The handler is registered under the sender name "Author", so only the peer's echoes
			// reach it.
			foreach (var type in types) IpcListener.Register(type, "Author", handler);
			try
			{
				// Events are only queued by the Add calls; FireEventsAsync sends them.
				var notifier = new TrackingDatabaseChangeNotifier("/ws");
				notifier.AddTemplateAddedEvent(new TemplateInfoDTO { FileName = "New.docx", Title = "New" });
				notifier.AddTemplateUpdatedEvent(new TemplateInfoDTO { FileName = "Changed.docx" });
				notifier.AddTemplateDeletedEvent("/ws/Old.docx");
				notifier.AddTrackingDatabaseUpdatedEvent("Changed.docx", new[] { "Changed.cmp" });
				await notifier.FireEventsAsync();

				// Racing a 30-second delay bounds the wait; the assertion fails if the delay
				// finishes first.
				Assert.Same(allReceived.Task, await Task.WhenAny(allReceived.Task, Task.Delay(TimeSpan.FromSeconds(30))));
			}
			finally
			{
				foreach (var type in types) IpcListener.Unregister(type, "Author", handler);
			}

			// Each payload carries the notifier's folder "/ws". Added and changed come as tuples
			// with the template info, and deleted as the folder and the full path.
			var added = Assert.IsType<Tuple<string, TemplateInfoDTO>>(received[IpcMessageType.TemplateAdded]);
			Assert.Equal(("/ws", "New.docx", "New"), (added.Item1, added.Item2.FileName, added.Item2.Title));
			var changed = Assert.IsType<Tuple<string, TemplateInfoDTO>>(received[IpcMessageType.TemplateChanged]);
			Assert.Equal("Changed.docx", changed.Item2.FileName);
			Assert.Equal(Tuple.Create("/ws", "/ws/Old.docx"), received[IpcMessageType.TemplateDeleted]);
			var updated = Assert.IsType<TrackingDatabaseUpdated>(received[IpcMessageType.TrackingDatabaseUpdated]);
			Assert.Equal(("/ws", "Changed.docx"), (updated.WorkspaceFolderPath, updated.EffectedTemplateFileName));
			Assert.Equal(new[] { "Changed.cmp" }, updated.EffectedComponentFileNames);
		}
	}
}
