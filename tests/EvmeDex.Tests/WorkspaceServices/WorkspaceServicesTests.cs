/*
 * Tests the WorkspaceServices pieces that run without document assembly: TemplateService's
 * tracking and test-assembly operations, the interview Web API served in memory,
 * WorkspaceLocator's open and close rules, dependency visiting, package writing and the classing
 * of workspace files. Service and Sessions build a TemplateService on a fresh
 * AssemblySessionManager whose assembly worker throws NotSupportedException, so a test that
 * reached assembly would fail. Sessions are kept in the shared
 * TestAssemblySessionRepository.Instance, so each test that creates one destroys it. Each test
 * works in a unique temp root holding the workspaces made by MakeWorkspace, and Dispose deletes
 * that root. MakeTemplate and BaseUrl are also used by the other workspace test classes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using System.Reflection;
using Autofac;
using Autofac.Integration.WebApi;
using EvmeDex.Core;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Core.DependencyInjection;
using EvmeDex.Core.InterviewService;
using EvmeDex.Core.InterviewService.Controllers;
using EvmeDex.Core.PostProcessor;
using EvmeDex.Core.Types;
using EvmeDex.Platform;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Database.DataObjects;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Manifest;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WorkspaceServices;
using EvmeDex.Platform.WorkspaceServices.Contracts;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using EvmeDex.Platform.WorkspaceServices.TemplatePackaging;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvmeDex.Tests.WorkspaceServices
{
	/// <summary>
	/// The jobs of WorkspaceServices that run without the assembly pipeline (EvmeDex.Core.Assembler): the WCF operations called on
	/// TemplateService as the host would, the work behind the IPC request to open a workspace, the closing of
	/// workspaces on exit, and the package-creation and workspace-file rules.
	/// </summary>
	public class WorkspaceServicesTests : IDisposable
	{
		/// <summary>
		/// Nothing listens on this address: the clients below send requests through an in-memory
		/// HttpServer, so the host and port only shape the URLs that are built and asserted.
		/// </summary>
		internal static readonly Uri BaseUrl = new Uri("http://127.0.0.1:8123/");
		private readonly string _root = Path.Combine(Path.GetTempPath(), "ws-" + Guid.NewGuid().ToString("N"));

		public WorkspaceServicesTests()
		{
			Directory.CreateDirectory(_root);
		}

		public void Dispose()
		{
			Directory.Delete(_root, true);
		}

		/// <summary>
		/// A folder counts as a workspace once it holds an empty config file; MakeWorkspace creates
		/// both and returns the folder.
		/// </summary>
		private string MakeWorkspace(string name)
		{
			string folder = Path.Combine(_root, name);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, AuthorWorkspaceUtilities.WorkspaceConfigFileName), "");
			return folder;
		}

		/// <summary>
		/// The service as Program.InitializeContainer wires it, with the program's own session classes. Only the
		/// assembly worker is absent (EvmeDex.Core.Assembler's AssemblyWorker is not in the build yet): these jobs never assemble.
		/// </summary>
		private TemplateService Service() => new TemplateService(Sessions(), BaseUrl);

		/// <summary>
		/// Each call builds a new manager, but all of them share
		/// TestAssemblySessionRepository.Instance, so sessions outlive the manager that made them.
		/// </summary>
		private AssemblySessionManager<TestMainTemplatePath> Sessions()
		{
			// The same current-session identifier goes to both the document assembly and the
			// manager, so the two refer to the same session.
			var current = new CurrentAssemblySessionIdentifier();
			var documentAssembly = new TestDocumentAssembly(new NoAssemblyWorker(),
				new PostAssemblyWorker<TestMainTemplatePath>(TestContentPathProvider.Create(TestAssemblySessionRepository.TemporaryWorkingFolder)), current);
			var configuration = new TestAssemblySessionManagerConfig(true);
			// Registers "hd/" under BaseUrl as the runtime address for any product version; the
			// interview URL and the RuntimeUrl link asserted below both start from it.
			configuration.AddRuntimeUrl(new RuntimeVersion(ProductVersion.Any, TestInterviewPackageContentProvider.EvmeDexVersion), new Uri(BaseUrl, "hd/"));
			// Images are stored under the test root, so Dispose removes them with everything else.
			return new AssemblySessionManager<TestMainTemplatePath>(TestAssemblySessionRepository.Instance,
				new TestInterviewPackageContentProvider(), documentAssembly, new TestImageStore(Path.Combine(_root, "Images")), configuration, current);
		}

		/// <summary>A workspace with one template, its manifest and its interview as translation leaves them.</summary>
		private string MakeWorkspaceWithTemplate()
		{
			string workspace = MakeWorkspace("Sales");
			// The template file can be empty because these tests never parse or assemble it.
			File.WriteAllText(Path.Combine(workspace, "Lease.docx"), "");
			string manifestPath = AuthorWorkspaceUtilities.GetTemplateManifestFilePath(workspace, "Lease.docx");
			// The manifest's folder does not exist in a fresh workspace and is created before
			// writing.
			Directory.CreateDirectory(Path.GetDirectoryName(manifestPath));
			using (var writer = new StreamWriter(manifestPath))
				TemplateManifestXmlSerializer.SerializeManifest(writer, new TemplateManifest("13.0", "tpl-1", "Lease.docx", "Lease.cmp", "Lease", "A lease",
					null, null, null, Enumerable.Empty<VariableDependency>(), Enumerable.Empty<FileDependency>(),
					Enumerable.Empty<FileDependency>(), Enumerable.Empty<EvmeDex.Platform.Components.DataSource>(), null));
			// The interview script's exact text is what the idefs endpoint must return verbatim in
			// the interview API test.
			File.WriteAllText(AuthorWorkspaceUtilities.GetTemplateInterviewFilePath(workspace, "Lease.docx"), "HD$.interview('Lease');");
			return workspace;
		}

		private sealed class NoAssemblyWorker : IAssemblyWorker<TestMainTemplatePath>
		{
			/// <summary>
			/// Both members throw NotSupportedException, so any attempt to assemble shows up as
			/// that exception.
			/// </summary>
			public Task VerifyIsAvailable() => throw new NotSupportedException();
			public Task<AssemblyResult> AssembleDocumentAsync(TestMainTemplatePath packageIdentifier, string templateName, string answers,
				AssemblyOptions options, List<RepeatContext> repeatContext) => throw new NotSupportedException();
		}

		[Fact]
		public async Task TrackingDatabaseCall_OnAValidWorkspace_FailsForWantOfLocalDB()
		{
			// Called through the WCF contract interface, as the host would call it.
			ITemplateComponentTrackingService service = Service();
			string workspace = MakeWorkspace("Sales");

			// A valid workspace passes the folder and config checks, so the call gets as far as
			// the database and fails there.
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

			// The two folders fail different checks with different messages: existence for a
			// missing folder, the config file for a plain one.
			var noFolder = await Assert.ThrowsAsync<Exception>(() => service.RefreshWorkspaceDatabaseAsync(missing, false));
			var noConfig = await Assert.ThrowsAsync<Exception>(() => service.GetTemplateListAsync(plain));

			Assert.Equal($"Workspace folder '{missing}' does not exist.", noFolder.Message);
			Assert.StartsWith($"The selected folder \"{plain}\" does not exist or is not configured as a workspace.", noConfig.Message);
		}

		[Fact]
		public async Task TemplateNames_AreCheckedBeforeTheDatabase_AsATypedFault()
		{
			ITemplateComponentTrackingService service = Service();
			string workspace = MakeWorkspace("Sales");
			// The base name is MaxFileNameLength + 1 characters before ".docx", one character over
			// the limit.
			string tooLong = new string('a', AuthorWorkspaceUtilities.MaxFileNameLength + 1) + ".docx";

			// The typed fault carries the rejected file name and a non-empty message in its
			// detail.
			var fault = await Assert.ThrowsAsync<FaultException<InvalidTemplateFault>>(() => service.GetDependenciesForTemplateAsync(workspace, tooLong));
			// Details of a bad name come back empty rather than as a fault; a null list is refused first.
			var details = await service.GetTemplateDetailsAsync(workspace, tooLong);
			// The folder does not exist, yet the null list alone triggers ArgumentNullException,
			// so the list is checked before the folder.
			await Assert.ThrowsAsync<ArgumentNullException>(() => service.GetTemplateDetailsFilteredForDeleteAsync(Path.Combine(_root, "missing"), null));

			Assert.Equal(tooLong, fault.Detail.FileName);
			Assert.False(string.IsNullOrEmpty(fault.Detail.Message));
			Assert.Null(details);
		}

		[Fact]
		public async Task TestAssemblySession_WithInterview_GivesItsInterviewUrl_AndItsAnswersCompressed()
		{
			ITestAssemblyManagementService service = Service();
			string workspace = MakeWorkspaceWithTemplate();
			// The non-ASCII letter checks that the compressed answers keep their UTF-8 text
			// through the round trip.
			const string answers = "<AnswerSet title=\"Müller\"/>";

			var session = await service.CreateAssemblySessionAsync(workspace, "Lease.docx", answers, presentInterview: true);
			// The answers come back as Base64 of a gzip stream of UTF-8 text, and the decoding
			// below reverses those three steps in order.
			string compressed = await service.GetAnswersAsync(session.SessionID);
			await service.DestroyAssemblySessionAsync(session.SessionID);

			// The interview URL is BaseUrl plus hd/GetInterview with the session id as a query
			// parameter.
			Assert.Equal(new Uri(BaseUrl, "hd/GetInterview?sessionID=" + session.SessionID), session.InterviewUrl);
			using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(compressed)), CompressionMode.Decompress))
			using (var reader = new StreamReader(gzip, Encoding.UTF8))
				Assert.Equal(answers, reader.ReadToEnd());
			// Once destroyed, the session id is unknown and GetAnswersAsync throws
			// KeyNotFoundException.
			await Assert.ThrowsAsync<KeyNotFoundException>(() => service.GetAnswersAsync(session.SessionID));
			// A template name with no file in the workspace is refused with ArgumentException
			// before any session exists.
			await Assert.ThrowsAsync<ArgumentException>(() => service.CreateAssemblySessionAsync(workspace, "Missing.docx", answers, true));
		}

		/// <summary>
		/// Limits controller discovery to the interview service's assembly.
		/// </summary>
		private sealed class ServiceAssemblies : IAssembliesResolver
		{
			public ICollection<Assembly> GetAssemblies() => new[] { typeof(InterviewController).Assembly };
		}

		/// <summary>The interview API (EvmeDex.Core.InterviewService) with its own routes, over the program's session manager, in memory.</summary>
		private static HttpClient InterviewApi(AssemblySessionManager<TestMainTemplatePath> sessions)
		{
			var container = new ContainerBuilder();
			// The manager is registered as IInterviewSessionManager, so the controllers resolve
			// this exact instance and see its sessions.
			container.RegisterInstance(sessions).As<IInterviewSessionManager>();
			return InterviewApi(container);
		}

		/// <summary>The interview API (EvmeDex.Core.InterviewService) as StartWebServices configures it (its routes, Autofac resolving the controllers), in memory.</summary>
		internal static HttpClient InterviewApi(ContainerBuilder container)
		{
			var configuration = new HttpConfiguration();
			// Adds the interview API's own routes, such as ipi/session/{id}/state, which the tests
			// below request.
			WebApiConfig.Register(configuration);
			// Only the service's assembly: the test domain also holds WPF assemblies Mono cannot load.
			configuration.Services.Replace(typeof(IAssembliesResolver), new ServiceAssemblies());
			// Registers the interview controllers so that Autofac can build them with the manager
			// registered by the caller.
			container.RegisterApiControllers(typeof(InterviewController).Assembly);
			configuration.DependencyResolver = new AutofacWebApiDependencyResolver(container.Build());
			// HttpServer acts as the client's handler, so requests go straight into the Web API
			// pipeline without a socket.
			return new HttpClient(new HttpServer(configuration)) { BaseAddress = BaseUrl };
		}

		[Fact]
		public async Task InterviewApi_ServesASessionsLinksStateAndInterview_UntilItIsDestroyed()
		{
			var sessions = Sessions();
			// Empty answers are enough because only session state and interview files are read.
			var session = await new TemplateService(sessions, BaseUrl).CreateAssemblySessionAsync(MakeWorkspaceWithTemplate(), "Lease.docx", "", true);
			string id = session.SessionID;

			using (var http = InterviewApi(sessions))
			{
				// The session resource returns links, such as State and RuntimeUrl, built on
				// BaseUrl.
				var links = JObject.Parse(await http.GetStringAsync($"ipi/session/{id}"));
				// The PUT sets the dialog and timezone offset with no answers; success is 204 No
				// Content.
				var put = await http.PutAsync($"ipi/session/{id}/state",
					new StringContent("{\"CurrentDialog\":\"Parties\",\"InterviewTimezoneOffset\":60,\"Answers\":[]}", Encoding.UTF8, "application/json"));
				// CurrentInterview is not in the PUT, yet the state reports Lease.docx, the
				// session's template.
				var state = JObject.Parse(await http.GetStringAsync($"ipi/session/{id}/state"));
				// idefs returns the interview file of the named template, here the script written
				// by MakeWorkspaceWithTemplate.
				var definition = await http.GetAsync($"ipi/session/{id}/idefs?templateName=Lease.docx");
				string script = await definition.Content.ReadAsStringAsync();
				// Destroyed directly on the manager, after which the same state request returns
				// 404.
				await sessions.DestroySessionAsync(id);
				var gone = await http.GetAsync($"ipi/session/{id}/state");

				Assert.Equal($"{BaseUrl}ipi/session/{id}/state", (string)links["State"]);
				Assert.Equal($"{BaseUrl}hd/scripts/", (string)links["RuntimeUrl"]);
				Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);
				Assert.Equal("Parties", (string)state["CurrentDialog"]);
				Assert.Equal(60, (int)state["InterviewTimezoneOffset"]);
				Assert.Equal("Lease.docx", (string)state["CurrentInterview"]);
				Assert.Equal(HttpStatusCode.OK, definition.StatusCode);
				Assert.Equal("HD$.interview('Lease');", script);
				Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
			}
		}

		[Fact]
		public async Task InterviewApi_KeepsAnUploadedImageForTheSession_AndRefusesOtherImageTypes()
		{
			var sessions = Sessions();
			var session = await new TemplateService(sessions, BaseUrl).CreateAssemblySessionAsync(MakeWorkspaceWithTemplate(), "Lease.docx", "", true);
			byte[] png;
			// A 4×3 bitmap saved as PNG gives a small valid image to upload.
			using (var bitmap = new System.Drawing.Bitmap(4, 3))
			using (var file = new MemoryStream())
			{
				bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
				png = file.ToArray();
			}
			// Builds content from the same PNG bytes with a chosen media type, so the two posts
			// below differ only in their declared type.
			ByteArrayContent Image(string type) { var c = new ByteArrayContent(png); c.Headers.ContentType = new MediaTypeHeaderValue(type); return c; }

			using (var http = InterviewApi(sessions))
			{
				var posted = await http.PostAsync($"ipi/session/{session.SessionID}/image", Image("image/png"));
				string body = await posted.Content.ReadAsStringAsync();
				// The response body is the assertion message, so a failure shows the server's
				// reason.
				Assert.True(posted.IsSuccessStatusCode, body);
				// The body is a JSON string token holding the image's GUID.
				var imageId = Guid.Parse(JToken.Parse(body).ToString());
				var stored = await http.GetByteArrayAsync($"ipi/session/{session.SessionID}/answers/images/{imageId}");
				// The same bytes declared as image/gif are refused with 415 Unsupported Media
				// Type.
				var gif = await http.PostAsync($"ipi/session/{session.SessionID}/image", Image("image/gif"));

				Assert.Equal(png, stored);
				Assert.Equal(HttpStatusCode.UnsupportedMediaType, gif.StatusCode);
			}
			await sessions.DestroySessionAsync(session.SessionID);
		}

		[Fact]
		public async Task OpenWorkspaceManager_AcceptsAWorkspace_AndRefusesOtherFolders_WithTheMessageTheCallerGets()
		{
			string workspace = MakeWorkspace("Sales");
			string plain = Path.Combine(_root, "plain");
			Directory.CreateDirectory(plain);

			// A folder with a config file is accepted; the returned manager is not needed.
			await WorkspaceLocator.CreateWorkspaceManager(workspace);
			var invalid = await Assert.ThrowsAsync<ArgumentException>(() => WorkspaceLocator.CreateWorkspaceManager(plain));
			// A whitespace-only path gets its own message, distinct from the one for a plain
			// folder.
			var empty = await Assert.ThrowsAsync<ArgumentException>(() => WorkspaceLocator.CreateWorkspaceManager(" "));

			Assert.StartsWith($"The selected folder \"{plain}\" does not exist or is not configured as a workspace.", invalid.Message);
			Assert.StartsWith("No templates were found in the selected workspace.", empty.Message);
			// WorkspaceLocator holds its managers across tests, so they are all closed before this
			// test ends.
			await WorkspaceLocator.CloseAllWorkspacesAsync();
		}

		[Fact]
		public async Task Exit_WaitsForTheWorkInProgress_ThenAForcedCloseCancelsWhatRemains()
		{
			var finishing = await WorkspaceLocator.GetWorkspaceManagerAsync(MakeWorkspace("Sales"));
			var release = new TaskCompletionSource<bool>();
			// The tracked work finishes only when release is set, which keeps the close waiting.
			Task work = finishing.TrackTask(_ => release.Task);

			Task closing = WorkspaceLocator.CloseAllWorkspacesAsync();
			// 100 ms gives the close time to finish if it did not wait; it must still be pending.
			await Task.Delay(100);
			Assert.False(closing.IsCompleted);
			release.SetResult(true);
			await closing;
			Assert.True(work.IsCompleted);
			// After the close, tracking new work throws ObjectDisposedException.
			Action lateWork = () => finishing.TrackTask(_ => Task.CompletedTask);
			Assert.Throws<ObjectDisposedException>(lateWork);

			var abandoned = await WorkspaceLocator.GetWorkspaceManagerAsync(MakeWorkspace("Contracts"));
			// The infinite delay can only end through its token, so it ends only if the force
			// close cancels the token.
			Task endless = abandoned.TrackTask(token => Task.Delay(Timeout.Infinite, token));
			WorkspaceLocator.ForceCloseAllWorkspaces();
			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => endless);
		}

		[Fact]
		public async Task PackageDependencies_VisitEachReferencedTemplateOnce()
		{
			string workspace = MakeWorkspace("Sales");
			var visited = new ConcurrentBag<string>();
			// Builds metadata with id "id-" plus the file name, the component file "Sales.cmp",
			// and each insert as a TemplateInsert dependency.
			PackageCreationMetadata Metadata(string path, params string[] inserts) => new PackageCreationMetadata("id-" + Path.GetFileName(path), false, path,
				Path.GetFileNameWithoutExtension(path), "", "Sales.cmp", inserts.Select(i => new FileDependency(i, FileDependencyType.TemplateInsert)), new string[0], false);
			// The loader records each path it is asked for; this count shows how many loads took
			// place.
			var visitor = new DependencyVisitor((path, token) =>
			{
				visited.Add(Path.GetFileName(path));
				switch (Path.GetFileName(path))
				{
					// Lease inserts Schedule and Terms, and Schedule inserts Terms again, so Terms
					// is referenced twice; a visit count of 3 shows it was loaded once.
					case "Lease.docx": return Task.FromResult(Metadata(path, "Schedule.docx", "Terms.docx"));
					case "Schedule.docx": return Task.FromResult(Metadata(path, "Terms.docx"));
					default: return Task.FromResult(Metadata(path));
				}
			});

			var all = await visitor.VisitDependenciesAsync(Path.Combine(workspace, "Lease.docx"), CancellationToken.None);

			Assert.Equal(new[] { "Lease.docx", "Schedule.docx", "Terms.docx" }, all.Select(m => m.TemplateFileName).OrderBy(n => n));
			Assert.Equal(3, visited.Count);
			var info = all.Single(m => m.TemplateFileName == "Lease.docx").ToTemplateInfo();
			// The template info lists the generated interview and manifest files, named after the
			// template file: Lease.docx.js and Lease.docx.manifest.xml.
			Assert.Equal(new[] { "Lease.docx.js", "Lease.docx.manifest.xml" }, info.GeneratedHDFiles.Select(f => f.FileName));
		}

		/// <summary>A DOCX template with one paragraph as the workspace holds it, with its component and configuration files.</summary>
		internal static string MakeTemplate(string workspace, string name, string text, params Component[] components)
		{
			string path = Path.Combine(workspace, name);
			// Writes the template with the given text as its one paragraph.
			EvmeDex.Tests.Core.AssemblyWorkerTests.WriteDocxTemplate(path, text);
			var collection = new ComponentCollection();
			foreach (var component in components)
				collection.AddComponent(component);
			// The component file takes the template's name with .cmp, e.g. Lease.docx gives
			// Lease.cmp.
			ComponentXmlSerializer.SerializeComponentCollection(Path.ChangeExtension(path, ".cmp"), collection);
			using (var content = new FileSystemContentRepository())
				content.SaveTemplateProperties(path, new TemplateProperties { PointedToCmp = Path.GetFileNameWithoutExtension(name), TemplateId = Guid.NewGuid().ToString("D") });
			return path;
		}

		[Fact]
		public async Task Package_OfATemplateWithAnInsert_HoldsBothTemplatesWithTheirFilesAndManifests()
		{
			string workspace = MakeWorkspace("Sales");
			string lease = MakeTemplate(workspace, "Lease.docx", "\u00ABTenant\u00BB", new TextVariable("Tenant"));
			MakeTemplate(workspace, "Schedule.docx", "\u00ABRent\u00BB", new NumberVariable("Rent"));
			// The interview and manifest writes below expect this folder to exist.
			Directory.CreateDirectory(AuthorWorkspaceUtilities.GetGeneratedFilesPath(workspace));
			foreach (string name in new[] { "Lease.docx", "Schedule.docx" })
			{
				File.WriteAllText(AuthorWorkspaceUtilities.GetTemplateInterviewFilePath(workspace, name), "HD$.interview();");
				File.WriteAllText(AuthorWorkspaceUtilities.GetTemplateManifestFilePath(workspace, name), "<manifest/>");
			}
			// Only Lease lists an insert, Schedule.docx, so the visit returns the two templates,
			// with the main template first, as templates[0] is used below.
			var visitor = new DependencyVisitor((path, token) => Task.FromResult(new PackageCreationMetadata(Guid.NewGuid().ToString("D"), false, path,
				Path.GetFileNameWithoutExtension(path), "", Path.ChangeExtension(Path.GetFileName(path), ".cmp"),
				path == lease ? new[] { new FileDependency("Schedule.docx", FileDependencyType.TemplateInsert) } : new FileDependency[0], new string[0], false)));
			var templates = await visitor.VisitDependenciesAsync(lease, CancellationToken.None);

			// The package is written under the workspace's local packages folder as the main
			// template's name plus .hdpkg.
			string packagePath = await PackageBuilder.WritePackageAsync(workspace, templates, CancellationToken.None);

			Assert.Equal(Path.Combine(AuthorWorkspaceUtilities.GetLocalTemplatePackagesPath(workspace), "Lease.docx.hdpkg"), packagePath);
			using (var package = new TemplatePackage())
			{
				await package.OpenAsync(packagePath, string.Empty);
				Assert.Equal(templates[0].TemplateId, package.Manifest.MainTemplate.TemplateId);
				Assert.Equal("Schedule.docx", package.Manifest.OtherTemplates.Single().FileName);
				Assert.False(string.IsNullOrEmpty(package.Manifest.Signature));
				var variables = JObject.Parse(package.VariableManifest);
				Assert.Equal("Lease.docx", (string)variables["FileName"]);
				// The variable manifest merges both templates' variables: Tenant as Text from
				// Lease and Rent as Number from Schedule.
				Assert.Equal(new[] { "Rent:Number", "Tenant:Text" }, variables["Variables"].Select(v => $"{v["Name"]}:{v["Type"]}").OrderBy(v => v));
			}
			// With the Templates/ prefix removed and an ordinal sort, the package holds five files
			// per template plus the two JSON manifests, twelve entries in all.
			using (var archive = new ZipArchive(File.OpenRead(packagePath)))
				Assert.Equal(new[] { "Lease.cmp", "Lease.docx", "Lease.docx.config", "Lease.docx.js", "Lease.docx.manifest.xml", "PackageManifest.json",
					"Schedule.cmp", "Schedule.docx", "Schedule.docx.config", "Schedule.docx.js", "Schedule.docx.manifest.xml", "VariableManifest.json" },
					archive.Entries.Select(e => e.FullName.Replace("Templates/", "")).OrderBy(n => n, StringComparer.Ordinal));
		}

		[Fact]
		public async Task Package_WithAFileMissing_FailsWithItsError_AndIsNotWritten()
		{
			string workspace = MakeWorkspace("Sales");
			string lease = MakeTemplate(workspace, "Lease.docx", "\u00ABTenant\u00BB", new TextVariable("Tenant"));
			// No interview or manifest file was written for this template, so both generated files
			// are missing.
			var metadata = new PackageCreationMetadata(Guid.NewGuid().ToString("D"), false, lease, "Lease", "", "Lease.cmp", new FileDependency[0], new string[0], false);

			var error = await Assert.ThrowsAsync<PackageBuilderException>(() => PackageBuilder.WritePackageAsync(workspace, new[] { metadata }, CancellationToken.None));

			// Each missing file gives its own error, so both are reported instead of only the
			// first.
			Assert.Equal(new[] { "Lease.docx: the file 'Lease.docx.js' is missing.", "Lease.docx: the file 'Lease.docx.manifest.xml' is missing." }, error.Errors);
			// The packages folder is not even created when writing fails.
			Assert.False(Directory.Exists(AuthorWorkspaceUtilities.GetLocalTemplatePackagesPath(workspace)));
		}

		[Fact]
		public void WorkspaceFiles_TemplatesCountOnlyWithTheirConfigFile_AndTemporaryCopiesNever()
		{
			string workspace = MakeWorkspace("Sales");
			string lease = Path.Combine(workspace, "Lease.docx");
			string notes = Path.Combine(workspace, "Notes.ttx");
			string temporary = Path.Combine(workspace, "~TMP~Sales.cmp");
			// Only Lease.docx gets a config file; the other paths do not exist on disk.
			File.WriteAllText(lease + ".config", "");

			// The template counts because its .config file exists.
			Assert.True(WorkspaceUtilities.IsEvmeDexFile(lease));
			Assert.False(WorkspaceUtilities.IsEvmeDexFile(notes));
			// The component file counts although it does not exist on disk.
			Assert.True(WorkspaceUtilities.IsEvmeDexFile(Path.Combine(workspace, "Sales.cmp")));
			// The ~TMP~ prefix marks a temporary copy, which never counts, even with a .cmp
			// extension.
			Assert.False(WorkspaceUtilities.IsEvmeDexFile(temporary));
			Assert.False(WorkspaceUtilities.IsEvmeDexTemplate(Path.Combine(workspace, "Report.dot")));
			// A whitespace-only path is refused with ArgumentException instead of returning false.
			Assert.Throws<ArgumentException>(() => WorkspaceUtilities.IsEvmeDexFile(" "));
		}
	}
}
