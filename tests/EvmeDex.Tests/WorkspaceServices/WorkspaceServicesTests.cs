using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Core.DependencyInjection;
using EvmeDex.Core.PostProcessor;
using EvmeDex.Core.Types;
using EvmeDex.Platform;
using EvmeDex.Platform.Database.DataObjects;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Manifest;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WorkspaceServices;
using EvmeDex.Platform.WorkspaceServices.Contracts;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using EvmeDex.Platform.WorkspaceServices.TemplatePackaging;
using Xunit;

namespace EvmeDex.Tests.WorkspaceServices
{
	/// <summary>
	/// The jobs of WorkspaceServices that run without the assembly pipeline (010): the WCF operations called on
	/// TemplateService as the host would, the work behind the IPC request to open a workspace, the closing of
	/// workspaces on exit, and the package-creation and workspace-file rules.
	/// </summary>
	public class WorkspaceServicesTests : IDisposable
	{
		private static readonly Uri BaseUrl = new Uri("http://127.0.0.1:8123/");
		private readonly string _root = Path.Combine(Path.GetTempPath(), "ws-" + Guid.NewGuid().ToString("N"));

		public WorkspaceServicesTests()
		{
			Directory.CreateDirectory(_root);
		}

		public void Dispose()
		{
			Directory.Delete(_root, true);
		}

		private string MakeWorkspace(string name)
		{
			string folder = Path.Combine(_root, name);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, AuthorWorkspaceUtilities.WorkspaceConfigFileName), "");
			return folder;
		}

		/// <summary>
		/// The service as Program.InitializeContainer wires it, with the program's own session classes. Only the
		/// assembly worker is absent (010's AssemblyWorker is not in the build yet): these jobs never assemble.
		/// </summary>
		private TemplateService Service()
		{
			var current = new CurrentAssemblySessionIdentifier();
			var documentAssembly = new TestDocumentAssembly(new NoAssemblyWorker(),
				new PostAssemblyWorker<TestMainTemplatePath>(TestContentPathProvider.Create(TestAssemblySessionRepository.TemporaryWorkingFolder)), current);
			var sessions = new AssemblySessionManager<TestMainTemplatePath>(TestAssemblySessionRepository.Instance,
				new TestInterviewPackageContentProvider(), documentAssembly, new TestImageStore(Path.Combine(_root, "Images")),
				new TestAssemblySessionManagerConfig(true), current);
			return new TemplateService(sessions, BaseUrl);
		}

		private sealed class NoAssemblyWorker : IAssemblyWorker<TestMainTemplatePath>
		{
			public Task VerifyIsAvailable() => throw new NotSupportedException();
			public Task<AssemblyResult> AssembleDocumentAsync(TestMainTemplatePath packageIdentifier, string templateName, string answers,
				AssemblyOptions options, List<RepeatContext> repeatContext) => throw new NotSupportedException();
		}

		[Fact]
		public async Task TrackingDatabaseCall_OnAValidWorkspace_FailsForWantOfLocalDB()
		{
			ITemplateComponentTrackingService service = Service();
			string workspace = MakeWorkspace("Sales");

			var error = await Assert.ThrowsAsync<Exception>(() => service.GetTemplateListAsync(workspace));

			Assert.Equal("Microsoft LocalDB is not installed.", error.Message);
		}

		[Fact]
		public async Task TrackingDatabaseCall_RefusesAMissingFolder_AndAFolderThatIsNoWorkspace()
		{
			ITemplateComponentTrackingService service = Service();
			string missing = Path.Combine(_root, "missing");
			string plain = Path.Combine(_root, "plain");
			Directory.CreateDirectory(plain);

			var noFolder = await Assert.ThrowsAsync<Exception>(() => service.RefreshWorkspaceDatabaseAsync(missing, false));
			var noConfig = await Assert.ThrowsAsync<Exception>(() => service.GetTemplateListAsync(plain));

			Assert.Equal($"Workspace folder '{missing}' does not exist.", noFolder.Message);
			Assert.StartsWith("The selected folder does not exist or is not configured as a workspace.", noConfig.Message);
		}

		[Fact]
		public async Task TemplateNames_AreCheckedBeforeTheDatabase_AsATypedFault()
		{
			ITemplateComponentTrackingService service = Service();
			string workspace = MakeWorkspace("Sales");
			string tooLong = new string('a', AuthorWorkspaceUtilities.MaxFileNameLength + 1) + ".docx";

			var fault = await Assert.ThrowsAsync<FaultException<InvalidTemplateFault>>(() => service.GetDependenciesForTemplateAsync(workspace, tooLong));
			// Details of a bad name come back empty rather than as a fault; a null list is refused first.
			var details = await service.GetTemplateDetailsAsync(workspace, tooLong);
			await Assert.ThrowsAsync<ArgumentNullException>(() => service.GetTemplateDetailsFilteredForDeleteAsync(Path.Combine(_root, "missing"), null));

			Assert.Equal(tooLong, fault.Detail.FileName);
			Assert.False(string.IsNullOrEmpty(fault.Detail.Message));
			Assert.Null(details);
		}

		[Fact]
		public async Task TestAssemblySession_WithInterview_GivesItsInterviewUrl_AndItsAnswersCompressed()
		{
			ITestAssemblyManagementService service = Service();
			string workspace = MakeWorkspace("Sales");
			File.WriteAllText(Path.Combine(workspace, "Lease.docx"), "");
			string manifestPath = AuthorWorkspaceUtilities.GetTemplateManifestFilePath(workspace, "Lease.docx");
			Directory.CreateDirectory(Path.GetDirectoryName(manifestPath));
			using (var writer = new StreamWriter(manifestPath))
				TemplateManifestXmlSerializer.SerializeManifest(writer, new TemplateManifest("13.0", "tpl-1", "Lease.docx", "Lease.cmp", "Lease", "A lease",
					null, null, null, Enumerable.Empty<VariableDependency>(), Enumerable.Empty<FileDependency>(),
					Enumerable.Empty<FileDependency>(), Enumerable.Empty<EvmeDex.Platform.Components.DataSource>(), null));
			const string answers = "<AnswerSet title=\"Müller\"/>";

			var session = await service.CreateAssemblySessionAsync(workspace, "Lease.docx", answers, presentInterview: true);
			string compressed = await service.GetAnswersAsync(session.SessionID);
			await service.DestroyAssemblySessionAsync(session.SessionID);

			Assert.Equal(new Uri(BaseUrl, "hd/GetInterview?sessionID=" + session.SessionID), session.InterviewUrl);
			using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(compressed)), CompressionMode.Decompress))
			using (var reader = new StreamReader(gzip, Encoding.UTF8))
				Assert.Equal(answers, reader.ReadToEnd());
			await Assert.ThrowsAsync<KeyNotFoundException>(() => service.GetAnswersAsync(session.SessionID));
			await Assert.ThrowsAsync<ArgumentException>(() => service.CreateAssemblySessionAsync(workspace, "Missing.docx", answers, true));
		}

		[Fact]
		public async Task OpenWorkspaceManager_AcceptsAWorkspace_AndRefusesOtherFolders_WithTheMessageTheCallerGets()
		{
			string workspace = MakeWorkspace("Sales");
			string plain = Path.Combine(_root, "plain");
			Directory.CreateDirectory(plain);

			await WorkspaceLocator.CreateWorkspaceManager(workspace);
			var invalid = await Assert.ThrowsAsync<ArgumentException>(() => WorkspaceLocator.CreateWorkspaceManager(plain));
			var empty = await Assert.ThrowsAsync<ArgumentException>(() => WorkspaceLocator.CreateWorkspaceManager(" "));

			Assert.StartsWith("The selected folder does not exist or is not configured as a workspace.", invalid.Message);
			Assert.StartsWith("No templates were found in the selected workspace.", empty.Message);
			await WorkspaceLocator.CloseAllWorkspacesAsync();
		}

		[Fact]
		public async Task Exit_WaitsForTheWorkInProgress_ThenAForcedCloseCancelsWhatRemains()
		{
			var finishing = await WorkspaceLocator.GetWorkspaceManagerAsync(MakeWorkspace("Sales"));
			var release = new TaskCompletionSource<bool>();
			Task work = finishing.TrackTask(_ => release.Task);

			Task closing = WorkspaceLocator.CloseAllWorkspacesAsync();
			await Task.Delay(100);
			Assert.False(closing.IsCompleted);
			release.SetResult(true);
			await closing;
			Assert.True(work.IsCompleted);
			Action lateWork = () => finishing.TrackTask(_ => Task.CompletedTask);
			Assert.Throws<ObjectDisposedException>(lateWork);

			var abandoned = await WorkspaceLocator.GetWorkspaceManagerAsync(MakeWorkspace("Contracts"));
			Task endless = abandoned.TrackTask(token => Task.Delay(Timeout.Infinite, token));
			WorkspaceLocator.ForceCloseAllWorkspaces();
			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => endless);
		}

		[Fact]
		public async Task PackageDependencies_VisitEachReferencedTemplateOnce()
		{
			string workspace = MakeWorkspace("Sales");
			var visited = new ConcurrentBag<string>();
			PackageCreationMetadata Metadata(string path, params string[] inserts) => new PackageCreationMetadata("id-" + Path.GetFileName(path), false, path,
				Path.GetFileNameWithoutExtension(path), "", "Sales.cmp", inserts.Select(i => new FileDependency(i, FileDependencyType.TemplateInsert)), new string[0], false);
			var visitor = new DependencyVisitor((path, token) =>
			{
				visited.Add(Path.GetFileName(path));
				switch (Path.GetFileName(path))
				{
					case "Lease.docx": return Task.FromResult(Metadata(path, "Schedule.docx", "Terms.docx"));
					case "Schedule.docx": return Task.FromResult(Metadata(path, "Terms.docx"));
					default: return Task.FromResult(Metadata(path));
				}
			});

			var all = await visitor.VisitDependenciesAsync(Path.Combine(workspace, "Lease.docx"), CancellationToken.None);

			Assert.Equal(new[] { "Lease.docx", "Schedule.docx", "Terms.docx" }, all.Select(m => m.TemplateFileName).OrderBy(n => n));
			Assert.Equal(3, visited.Count);
			var info = all.Single(m => m.TemplateFileName == "Lease.docx").ToTemplateInfo();
			Assert.Equal(new[] { "Lease.docx.js", "Lease.docx.manifest.xml" }, info.GeneratedHDFiles.Select(f => f.FileName));
		}

		[Fact]
		public void WorkspaceFiles_TemplatesCountOnlyWithTheirConfigFile_AndTemporaryCopiesNever()
		{
			string workspace = MakeWorkspace("Sales");
			string lease = Path.Combine(workspace, "Lease.docx");
			string notes = Path.Combine(workspace, "Notes.ttx");
			string temporary = Path.Combine(workspace, "~TMP~Sales.cmp");
			File.WriteAllText(lease + ".config", "");

			Assert.True(WorkspaceUtilities.IsEvmeDexFile(lease));
			Assert.False(WorkspaceUtilities.IsEvmeDexFile(notes));
			Assert.True(WorkspaceUtilities.IsEvmeDexFile(Path.Combine(workspace, "Sales.cmp")));
			Assert.False(WorkspaceUtilities.IsEvmeDexFile(temporary));
			Assert.False(WorkspaceUtilities.IsEvmeDexTemplate(Path.Combine(workspace, "Report.dot")));
			Assert.Throws<ArgumentException>(() => WorkspaceUtilities.IsEvmeDexFile(" "));
		}
	}
}
