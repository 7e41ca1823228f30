/*
 * Builds real workspace folders under a temp root that each test instance owns, opens them through
 * Author's non-public model factory by reflection, and makes the same model calls that the
 * workspace and publish screens make. NewWorkspaceAsync lays out a folder, OpenAsync turns it into
 * an IWorkspaceModel, and most tests then act on that model or on the serializers for the .config
 * and .hdw files. Uploads are checked against TestHub, an HttpListener on a free loopback port
 * that logs every request. The packager and the comment dialog are replaced by small classes that
 * answer at once. Dispose deletes the whole root, taking every file a test made with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform;
using EvmeDex.Platform.Author;
using EvmeDex.Platform.Author.Files;
using EvmeDex.Platform.Author.Models;
using EvmeDex.Platform.Author.Views.Import;
using EvmeDex.Platform.Author.Views.Publishing;
using EvmeDex.Platform.Author.Views.Workspace;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using Xunit;

namespace EvmeDex.Tests.Author
{
	/// <summary>
	/// Author's workspace jobs below its view models: WorkspaceViewModel builds a WPF collection view
	/// (System.Windows.Data) and can't be made under Mono, so the tests take the steps its commands take,
	/// on the model App.CreateWorkspaceWindow makes (WorkspaceModel.CreateModelAsync with the App's
	/// FileSystemContentRepository) and on the classes the view model hands on to. Author's internal
	/// classes are reached by reflection: Author.exe carries a WPF assembly attribute, so Mono can't read
	/// an InternalsVisibleTo from it.
	/// </summary>
	public class AuthorWorkspaceTests : IDisposable
	{
		/// <summary>
		/// Opening a workspace needs an IOpenFileService; this one never opens a window and returns
		/// a completed task whose result is null.
		/// </summary>
		private sealed class NoWindows : IOpenFileService
		{
			public Task<ITopLevelWindow> OpenFileAsync(CommandSwitchParser commandLine, bool openInNewWindow) => Task.FromResult<ITopLevelWindow>(null);
		}

		/// <summary>
		/// Report may be called from the rename or upload code on other threads, so each add is
		/// locked; the tests read Items only after the awaited call has finished.
		/// </summary>
		private sealed class Reports<T> : IProgress<T>
		{
			public readonly List<T> Items = new List<T>();
			public void Report(T value) { lock (Items) Items.Add(value); }
		}

		/// <summary>
		/// The root is named from a Guid without dashes, so tests running at the same time never
		/// share folders.
		/// </summary>
		private readonly string _root = Path.Combine(Path.GetTempPath(), "author-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(_root))
				Directory.Delete(_root, true);
		}

		/// <summary>What WorkspaceViewModel.NewWorkspace does once "NewWorkspaceView" is confirmed.</summary>
		private async Task<string> NewWorkspaceAsync(string name)
		{
			// The folder's name becomes the workspace name, as the first test checks with
			// "Contracts".
			var folder = Path.Combine(_root, name);
			Directory.CreateDirectory(folder);
			await WorkspacePropertiesFile.CreateWorkspacePropertiesFile(Path.Combine(folder, "AuthorWorkspace.hdw"));
			// CreateDirectory returns a DirectoryInfo, and setting its Attributes with Hidden
			// OR-ed in marks the folder itself as hidden on disk.
			Directory.CreateDirectory(AuthorWorkspaceUtilities.GetEvmeDexSubFolder(folder)).Attributes |= FileAttributes.Hidden;
			Directory.CreateDirectory(AuthorWorkspaceUtilities.GetGeneratedFilesPath(folder));
			Directory.CreateDirectory(AuthorWorkspaceUtilities.GetDatabasePath(folder));
			Directory.CreateDirectory(AuthorWorkspaceUtilities.GetRemovedTemplatesPath(folder));
			Directory.CreateDirectory(AuthorWorkspaceUtilities.GetLocalTemplatePackagesPath(folder));
			return folder;
		}

		/// <summary>
		/// Any public type from Author's assembly leads to the Assembly; non-public types are then
		/// looked up in it by full name.
		/// </summary>
		private static readonly Assembly Author = typeof(IWorkspaceModel).Assembly;

		private static async Task<IWorkspaceModel> OpenAsync(string folder)
		{
			var create = Author.GetType("EvmeDex.Platform.Author.Models.WorkspaceModel").GetMethod("CreateModelAsync", BindingFlags.Static | BindingFlags.NonPublic);
			var task = (Task)create.Invoke(null, new object[] { folder, new FileSystemContentRepository(), new NoWindows() });
			// Invoke returns the task only as Task, so it is awaited first and Result is read by
			// reflection afterwards. Awaiting rethrows a failure inside the task unwrapped, which
			// is how the missing-file test sees FileNotFoundException itself.
			await task;
			return (IWorkspaceModel)task.GetType().GetProperty("Result").GetValue(task);
		}

		private static void WriteTemplate(string folder, string fileName, string pointedToCmp, params string[] additionalTemplates)
		{
			// The tests that use this helper never read the template's content; only the file's
			// existence and the .config beside it matter.
			File.WriteAllText(Path.Combine(folder, fileName), "«template»");
			var properties = new TemplateProperties { TemplateTitle = fileName, PointedToCmp = pointedToCmp };
			// AdditionalTemplates is set only when names are passed, so a template without them
			// keeps the default from TemplateProperties.
			if (additionalTemplates.Length > 0)
				properties.AdditionalTemplates = additionalTemplates;
			// The properties go to the template's full file name with ".config" added, for example
			// Lease.docx.config.
			TemplatePropertiesXmlSerializer.SerializeTemplateProperties(Path.Combine(folder, fileName) + ".config", properties);
		}

		[Fact]
		public async Task NewWorkspace_IsMadeInTheFolder_AndOpensAsTheAppOpensIt()
		{
			var folder = await NewWorkspaceAsync("Contracts");

			Assert.True(AuthorWorkspaceUtilities.WorkspaceConfigExists(folder));
			Assert.True(AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(folder, out _));
			using (var model = await OpenAsync(folder))
			{
				Assert.Equal("Contracts", model.WorkspaceName);
				Assert.Empty(model.WorkspaceProperties.UploadDestinations);
				// A new workspace file must already carry a generated workspace id and no upload
				// destinations.
				Assert.False(string.IsNullOrEmpty(model.WorkspaceProperties.AuthorWorkspaceId));
			}
		}

		[Fact]
		public async Task AFolderWithoutItsWorkspaceFile_DoesNotOpen()
		{
			var folder = Directory.CreateDirectory(Path.Combine(_root, "Empty")).FullName;

			// The lambda returns the task from OpenAsync, so the exception is checked after it
			// surfaces from the awaited factory.
			await Assert.ThrowsAsync<FileNotFoundException>(() => OpenAsync(folder));
		}

		[Fact]
		public async Task AClosedWorkspace_NoLongerHearsPackageMessages()
		{
			// Closing a workspace window disposes its model; WorkspaceServices' package status and progress
			// messages reach the open models through static events.
			var model = await OpenAsync(await NewWorkspaceAsync("Closed"));
			model.Dispose();

			foreach (var name in new[] { "IPCPackageCreationStatusChangedEvent", "IPCPackageCreationProgressEvent" })
			{
				// Reads the static event's backing field by name; a null delegate means no
				// handlers at all, and that case is turned into an empty array below.
				var handlers = (Delegate)model.GetType().GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				// Passes if no remaining handler's Target is the disposed model, even when other
				// models' handlers are still attached.
				Assert.DoesNotContain(model, (handlers?.GetInvocationList() ?? new Delegate[0]).Select(h => h.Target));
			}
		}

		[Fact]
		public async Task ImportingATemplateWhoseComponentFileIsInTheWorkspace_ImportsItWithAWarning()
		{
			// ImportFilesAsync's step for each file (ImportFileAsync, which ImportIfNotProcessedAsync runs); the steps around it block
			// and refresh translation in WorkspaceServices over WCF net.pipe, which fails under Mono.
			var folder = await NewWorkspaceAsync("Imports");
			// A component file already in the workspace under the same name as the one the
			// imported template brings along.
			File.WriteAllText(Path.Combine(folder, "Letter.cmp"), "<shared/>");
			var source = Directory.CreateDirectory(Path.Combine(_root, "Source")).FullName;
			// Uses the docx writer from the assembly worker tests, so the imported template is a
			// real Word file.
			EvmeDex.Tests.Core.AssemblyWorkerTests.WriteDocxTemplate(Path.Combine(source, "Letter.docx"), "Dear client,");
			ComponentXmlSerializer.SerializeComponentCollection(Path.Combine(source, "Letter.cmp"), new ComponentCollection());
			var properties = new TemplateProperties { TemplateTitle = "Letter", PointedToCmp = "Letter" };
			// The template gets an id before its properties are written, so the import sees a
			// configured template.
			properties.GenerateNewTemplateId();
			TemplatePropertiesXmlSerializer.SerializeTemplateProperties(Path.Combine(source, "Letter.docx.config"), properties);

			var log = new ImportReportLog();
			var report = log.GetOrAddConversionReport("Letter.docx");
			using (var model = await OpenAsync(folder))
			{
				var import = model.GetType().GetMethod("ImportFileAsync", BindingFlags.Instance | BindingFlags.NonPublic);
				// The source path, the log and this file's report come first; two empty sets fill
				// the method's remaining parameters.
				await (Task)import.Invoke(model, new object[] { Path.Combine(source, "Letter.docx"), log, report, new HashSet<FileDependency>(), new HashSet<string>() });
			}

			// The report's errors are joined into the failure message, so a failing run shows why.
			Assert.False(report.HasErrors(), string.Join("\n", report.GetErrors()));
			Assert.True(File.Exists(Path.Combine(folder, "Letter.docx")));
			// The workspace's own component file keeps its content, so the one brought in did not
			// replace it.
			Assert.Equal("<shared/>", File.ReadAllText(Path.Combine(folder, "Letter.cmp")));
			var html = Path.Combine(_root, "ImportLog.html");
			log.WriteReportFile(html);
			// The warning shows only in the HTML report, so the report is written out and searched
			// for a Warning cell followed by a message whose pre text names Letter.cmp.
			Assert.Matches(">Warning</td><td class=\"entryMessage\"><pre [^>]*>[^<]*Letter\\.cmp", File.ReadAllText(html));
		}

		[Fact]
		public async Task CopyTemplate_TheCopyHasItsOwnIdAndComponentFile()
		{
			// WorkspaceViewModel.CopyTemplate's steps once "CopyTemplateView" is confirmed with "copy the component file".
			var folder = await NewWorkspaceAsync("Copies");
			WriteTemplate(folder, "Lease.docx", "Lease");
			File.WriteAllText(Path.Combine(folder, "Lease.cmp"), "<cmp/>");
			var original = TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(Path.Combine(folder, "Lease.docx.config"));
			// The original is given an id and saved, so the copy read below starts from a config
			// that already has one.
			original.GenerateNewTemplateId();
			TemplatePropertiesXmlSerializer.SerializeTemplateProperties(Path.Combine(folder, "Lease.docx.config"), original);

			var copy = TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(Path.Combine(folder, "Lease.docx.config"));
			// Reading the same config again and generating anew gives the copy an id different
			// from the one just saved for the original.
			copy.GenerateNewTemplateId();
			copy.PointedToCmp = "Rental";
			// For "copy the component file", the component is copied under the new name and the
			// copy's PointedToCmp names it.
			File.Copy(Path.Combine(folder, "Lease.cmp"), Path.Combine(folder, "Rental.cmp"));
			TemplatePropertiesXmlSerializer.SerializeTemplateProperties(Path.Combine(folder, "Rental.docx.config"), copy);
			File.Copy(Path.Combine(folder, "Lease.docx"), Path.Combine(folder, "Rental.docx"));

			var stored = TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(Path.Combine(folder, "Rental.docx.config"));
			Assert.False(string.IsNullOrEmpty(stored.TemplateId));
			Assert.NotEqual(original.TemplateId, stored.TemplateId);
			Assert.Equal("Rental", stored.PointedToCmp);
			// IsValidPointedToCmp turns the stored name into the component file name it refers to;
			// that file must exist in the workspace.
			Assert.True(Util.IsValidPointedToCmp(stored.PointedToCmp, out var cmpFileName, out _));
			Assert.True(File.Exists(Path.Combine(folder, cmpFileName)));
			// The original template's config still points at its own component.
			Assert.Equal("Lease", TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(Path.Combine(folder, "Lease.docx.config")).PointedToCmp);
		}

		/// <summary>WorkspaceViewModel.RenameTemplateInternal's first step: FileReferenceUpdater.UpdateAsync.</summary>
		private static async Task<bool> UpdateReferencesAsync(string folder, TemplateProperties renamed, Reports<RenameComponentsProgressReport> reports, params Tuple<string, string>[] renames)
		{
			// RenameFileProgress is non-public, so it is built by reflection with the collecting
			// reporter as its constructor argument.
			var progress = Activator.CreateInstance(Author.GetType("EvmeDex.Platform.Author.Views.Workspace.RenameFileProgress"), new object[] { reports });
			// Passing true lets Activator use a non-public constructor.
			var updater = Activator.CreateInstance(Author.GetType("EvmeDex.Platform.Author.FileReferenceUpdater"), true);
			var update = updater.GetType().GetMethod("UpdateAsync", BindingFlags.Instance | BindingFlags.NonPublic);
			// The old config path comes from the first rename's source, so the renamed template
			// must come first: .../Lease.docx gives .../Lease.docx.config.
			var oldConfig = renames[0].Item1 + ".config";
			// The bool result is true when every reference was updated; the broken-config test
			// shows false when the update stops.
			return await (Task<bool>)update.Invoke(updater, new object[] { folder, renames.ToList(), oldConfig, renamed, progress, CancellationToken.None });
		}

		[Fact]
		public async Task RenameTemplate_PointsTheOtherTemplatesAtTheNewNames()
		{
			var folder = await NewWorkspaceAsync("Leases");
			WriteTemplate(folder, "Lease.docx", "Lease");
			File.WriteAllText(Path.Combine(folder, "Lease.cmp"), "<cmp/>");
			// Cover points at Lease's component and lists Lease.docx and Other.docx as additional
			// templates, so both kinds of reference should follow the rename.
			WriteTemplate(folder, "Cover.docx", "Lease", "Lease.docx", "Other.docx");
			WriteTemplate(folder, "Other.docx", "Other");
			// Other's config is kept as text, so the test can later show that the file was not
			// rewritten at all.
			var otherConfig = File.ReadAllText(Path.Combine(folder, "Other.docx.config"));
			var renamed = TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(Path.Combine(folder, "Lease.docx.config"));
			var reports = new Reports<RenameComponentsProgressReport>();

			Assert.True(await UpdateReferencesAsync(folder, renamed, reports,
				Tuple.Create(Path.Combine(folder, "Lease.docx"), Path.Combine(folder, "Rental.docx")),
				Tuple.Create(Path.Combine(folder, "Lease.cmp"), Path.Combine(folder, "Rental.cmp"))));

			var cover = TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(Path.Combine(folder, "Cover.docx.config"));
			// Only the renamed entry changes, and the list keeps its order.
			Assert.Equal(new[] { "Rental.docx", "Other.docx" }, cover.AdditionalTemplates);
			Assert.Equal("Rental", cover.PointedToCmp);
			// The properties object passed in is updated as well as the files.
			Assert.Equal("Rental", renamed.PointedToCmp);
			Assert.Equal(otherConfig, File.ReadAllText(Path.Combine(folder, "Other.docx.config")));
			Assert.Contains(reports.Items, r => r.Message.Contains("Rental.docx") && !r.HasError);
		}

		[Fact]
		public async Task RenameTemplate_StopsAtAConfigurationItCannotRead()
		{
			var folder = await NewWorkspaceAsync("Broken");
			WriteTemplate(folder, "Lease.docx", "Lease");
			// A config that is not XML, sitting among the workspace's templates.
			File.WriteAllText(Path.Combine(folder, "Cover.docx.config"), "not xml");
			var reports = new Reports<RenameComponentsProgressReport>();

			Assert.False(await UpdateReferencesAsync(folder, new TemplateProperties(), reports,
				Tuple.Create(Path.Combine(folder, "Lease.docx"), Path.Combine(folder, "Rental.docx"))));
			// The report names the file and carries the reader's reason.
			var reason = (await Record.ExceptionAsync(() => TemplatePropertiesXmlSerializer.DeserializeTemplatePropertiesAsync(Path.Combine(folder, "Cover.docx.config")))).Message;
			// The error report must end with the quoted file name, a period, a space and that
			// reason.
			Assert.Contains(reports.Items, r => r.HasError && r.Message.EndsWith("'Cover.docx.config'. " + reason));
		}

		[Fact]
		public async Task RemoveTemplate_TakesTheFileOutOfTheWorkspace()
		{
			var folder = await NewWorkspaceAsync("Removals");
			WriteTemplate(folder, "Lease.docx", "Lease");
			// notes.txt is neither a template nor a component file.
			File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
			// Not disposed: its tracking client (EvmeDex.Platform.WorkspaceServices over WCF net.pipe) can't be made under Mono, and Dispose aborts it.
			var model = await OpenAsync(folder);

			// A file that is no template or component file is refused before anything is removed.
			await Assert.ThrowsAsync<InvalidOperationException>(() => model.RemoveWorkspaceFilesAsync(new[] { "notes.txt" }));

			// The file goes first; then the tracking service is told, which fails here (no EvmeDex.Platform.WorkspaceServices, no net.pipe client).
			await Assert.ThrowsAnyAsync<Exception>(() => model.RemoveWorkspaceFilesAsync(new[] { "Lease.docx" }));

			// Lease.docx is gone even though the call threw, because the file is removed before
			// the service is told; notes.txt is untouched, since the first call was refused before
			// any removal.
			Assert.False(File.Exists(Path.Combine(folder, "Lease.docx")));
			Assert.True(File.Exists(Path.Combine(folder, "notes.txt")));
		}

		/// <summary>WorkspaceViewModel.ManageUploadDestinations once "UploadDestinationsView" is confirmed.</summary>
		private static async Task AddDestinationAsync(IWorkspaceModel model, UploadDestination destination)
		{
			// The same order the screen uses: take the editable properties file, which must not be
			// read-only, add the destination, write, release the file, then refresh the model so
			// it reloads.
			var file = await model.EditWorkspacePropertiesAsync();
			Assert.False(file.IsReadOnly);
			file.Properties.UploadDestinations.Add(destination);
			await file.WriteChangesAsync();
			file.Dispose();
			await model.RefreshWorkspacePropertiesAsync();
		}

		[Fact]
		public async Task UploadDestinations_AreWrittenToTheWorkspaceFile_AndTheCurrentOneIsRemembered()
		{
			var folder = await NewWorkspaceAsync("Destinations");
			var model = await OpenAsync(folder);
			// Counts WorkspacePropertiesChanged; each refresh after a write is expected to raise
			// it once.
			var changed = 0;
			model.WorkspacePropertiesChanged += (s, e) => changed++;

			// Nothing contacts these addresses here; they are only stored and read back.
			await AddDestinationAsync(model, new UploadDestination { Name = "Office hub", UploadUrl = "http://127.0.0.1:1/", ClientId = "author" });
			await AddDestinationAsync(model, new UploadDestination { Name = "Branch hub", UploadUrl = "http://127.0.0.1:2/" });

			// Two writes followed by two refreshes raise the event twice.
			Assert.Equal(2, changed);
			// Read straight from the .hdw file, so the check does not rely on the model's copy.
			var stored = (await WorkspacePropertiesFile.ReadPropertiesAsync(Path.Combine(folder, "AuthorWorkspace.hdw"))).UploadDestinations;
			Assert.Equal(new[] { "Office hub", "Branch hub" }, stored.Select(d => d.Name));
			Assert.Equal("author", stored[0].ClientId);
			Assert.Equal(stored.Select(d => d.Name), model.WorkspaceProperties.UploadDestinations.Select(d => d.Name));

			// Job 25: the chosen destination is kept per workspace folder (registry "UploadDestinations").
			model.SetCurrentUploadDestination("Branch hub");
			// A second model opened on the same folder reads the remembered choice, so the choice
			// is kept outside the model instance.
			Assert.Equal("Branch hub", (await OpenAsync(folder)).GetCurrentUploadDestination());
		}

		[Fact]
		public async Task UploadDestinationsFile_FromTheCommandLine_IsReadIntoADestinationOfTheWorkspace()
		{
			// /hdrepoconfig=FILE (App.GetCommandLineRepoConfiguration) and the Import button of "UploadDestinationsView" read it alike.
			var folder = await NewWorkspaceAsync("Imported");
			var file = Path.Combine(_root, "site.hdrepoconfig");
			// The configuration file is plain lines, which the reader takes by position.
			File.WriteAllLines(file, new[] { "Office hub", "https://hub.example/api/uploads/sessions/", "https://hub.example/api/uploads/",
				"https://hub.example/review/", "true", "https://id.example/", "author" });
			var destination = HdRepoConfigReader.Read(file);
			var model = await OpenAsync(folder);

			await AddDestinationAsync(model, destination);

			var stored = (await OpenAsync(folder)).WorkspaceProperties.UploadDestinations.Single();
			// The reader sets the hub type, and the stored upload URL is the common root of the
			// session and upload addresses, not either one of them.
			Assert.Equal(TemplateHubType.EvmeDexClassic, stored.HubProductType);
			Assert.Equal("https://hub.example/", stored.UploadUrl);
			Assert.Equal("https://id.example/", stored.IdentityServer);
			Assert.Equal("author", stored.ClientId);

			// Session and upload addresses on different hubs are refused.
			File.WriteAllLines(file, new[] { "Office hub", "https://hub.example/api/uploads/sessions/", "https://other.example/api/uploads/", "https://hub.example/review/", "false" });
			// This file has five lines, and its session and upload addresses name different hosts,
			// so the reader throws InvalidDataException.
			Assert.Throws<InvalidDataException>(() => HdRepoConfigReader.Read(file));
		}

		/// <summary>A small hub on 127.0.0.1 made in the test: an identity server and the upload API.</summary>
		private sealed class TestHub : IDisposable
		{
			private readonly HttpListener _listener = new HttpListener();
			public readonly List<string> Requests = new List<string>();
			public readonly Guid SessionId = Guid.NewGuid();

			public TestHub(bool refuseUploads)
			{
				// Port 0 makes the system choose a free port; its number is read and the
				// TcpListener stopped, so HttpListener can take that port.
				var free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
				free.Stop();
				_listener.Prefixes.Add(Url);
				_listener.Start();
				// A background thread does not keep the test process alive; the loop ends when
				// Answer returns false after the listener is closed.
				new Thread(() => { while (Answer(refuseUploads)) { } }) { IsBackground = true }.Start();
			}

			public string Url { get; }

			private bool Answer(bool refuseUploads)
			{
				HttpListenerContext call;
				// Closing the listener makes GetContext throw, which ends the serving loop.
				try { call = _listener.GetContext(); } catch (Exception) { return false; }
				var path = call.Request.Url.AbsolutePath;
				var body = new StreamReader(call.Request.InputStream).ReadToEnd();
				// Each request is logged as method, path, Authorization header and body, so tests
				// can check the order of requests and the credentials each one carried.
				lock (Requests) Requests.Add(call.Request.HttpMethod + " " + path + " " + call.Request.Headers["Authorization"] + " " + body);
				string reply = null;
				// The token path returns a bearer token, the sessions path returns SessionId as a
				// JSON string, and the uploads path returns an item tied to that session unless
				// uploads are refused.
				if (path == "/connect/token") reply = "{\"access_token\":\"tok-7\",\"token_type\":\"Bearer\",\"expires_in\":3600}";
				else if (path == "/api/uploads/sessions") reply = "\"" + SessionId + "\"";
				else if (path == "/api/uploads" && !refuseUploads) reply = "{\"Id\":\"" + Guid.NewGuid() + "\",\"UploadSessionId\":\"" + SessionId + "\"}";
				// Any other path, or an upload while refusing, gets status 500 with a body naming
				// the refusal.
				call.Response.StatusCode = reply == null ? 500 : 200;
				call.Response.ContentType = "application/json";
				var bytes = Encoding.UTF8.GetBytes(reply ?? "{\"message\":\"refused\"}");
				call.Response.OutputStream.Write(bytes, 0, bytes.Length);
				call.Response.Close();
				return true;
			}

			public void Dispose() => _listener.Close();
		}

		/// <summary>A package as EvmeDex.Platform.WorkspaceServices leaves it in the workspace's local packages folder.</summary>
		private static void WritePackage(string folder, string templateFileName)
		{
			// The package is named after the template file with .hdpkg added, for example
			// Lease.docx.hdpkg, in the workspace's local packages folder.
			var path = Path.Combine(AuthorWorkspaceUtilities.GetLocalTemplatePackagesPath(folder), templateFileName + ".hdpkg");
			// A zip with a single manifest entry; its title, "Lease title", is what the upload
			// test later finds in the upload request body.
			using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
			using (var writer = new StreamWriter(zip.CreateEntry("PackageManifest.json").Open()))
				writer.Write($"{{\"EvmeDexVersion\":\"6.0\",\"MainTemplate\":{{\"TemplateId\":\"{Guid.NewGuid()}\",\"FileName\":\"{templateFileName}\",\"Title\":\"Lease title\"}}}}");
		}

		/// <summary>
		/// What PublishTemplatesViewModel does for a classic hub after the packages are made: the destination
		/// comes from the workspace file and names the test hub; the model asks for a token, opens a session
		/// and sends each package.
		/// </summary>
		private async Task<(IWorkspaceModel model, List<string> packages, UploadDestination destination)> PublishSetupAsync(TestHub hub)
		{
			var folder = await NewWorkspaceAsync("Publish");
			var model = await OpenAsync(folder);
			// Both the upload and the identity addresses point at the test hub; the secret is
			// stored encrypted with AesUtil.
			await AddDestinationAsync(model, new UploadDestination
			{
				Name = "Test hub", HubProductType = TemplateHubType.EvmeDexClassic, UploadUrl = hub.Url, IdentityServer = hub.Url,
				ClientId = "author", Secret = AesUtil.Encrypt("secret"), RedirectUrl = hub.Url + "review/"
			});
			WritePackage(folder, "Lease.docx");
			var packages = new List<string> { Path.Combine(AuthorWorkspaceUtilities.GetLocalTemplatePackagesPath(folder), "Lease.docx.hdpkg") };
			// Returns the destination as the model read it back from the workspace file, not the
			// object built above.
			return (model, packages, model.WorkspaceProperties.UploadDestinations.Single());
		}

		[Fact]
		public async Task Publish_SendsThePackageToTheHubTheDestinationNames()
		{
			using (var hub = new TestHub(refuseUploads: false))
			{
				var (model, packages, destination) = await PublishSetupAsync(hub);
				var progress = new Reports<UploadProgressReport>();

				var redirect = await model.UploadPackagesAsync(packages, destination, progress, CancellationToken.None);

				// The redirect is the destination's review address followed by the session id the
				// hub handed out.
				Assert.Equal(hub.Url + "review/" + hub.SessionId, redirect);
				// Exactly three requests, in order: a token request with Basic credentials, then a
				// session request and one upload, each sent with the bearer token.
				Assert.Equal(3, hub.Requests.Count);
				Assert.StartsWith("POST /connect/token Basic ", hub.Requests[0]);
				Assert.StartsWith("POST /api/uploads/sessions Bearer tok-7", hub.Requests[1]);
				Assert.StartsWith("POST /api/uploads Bearer tok-7", hub.Requests[2]);
				Assert.Contains("Lease title", hub.Requests[2]);
				Assert.DoesNotContain(progress.Items, r => r.HasError);
				Assert.Equal(2, progress.Items.Last().Count);
			}
		}

		[Fact]
		public async Task Publish_ARefusedUploadIsReportedAndThrown()
		{
			using (var hub = new TestHub(refuseUploads: true))
			{
				var (model, packages, destination) = await PublishSetupAsync(hub);
				var progress = new Reports<UploadProgressReport>();

				// The refused upload is the third request; the model both reports the failure and
				// throws.
				await Assert.ThrowsAnyAsync<Exception>(() => model.UploadPackagesAsync(packages, destination, progress, CancellationToken.None));

				Assert.Equal(3, hub.Requests.Count);
				Assert.True(progress.Items.Last().HasError);
				// The failing report names the package file that was refused.
				Assert.Contains("Lease.docx.hdpkg", progress.Items.Last().Message);
			}
		}

		/// <summary>Packs at once and records what is uploaded, with which comment.</summary>
		private sealed class Packager : IPackageTemplatesModel
		{
			/// <summary>
			/// Records each comment passed to the Advance upload; every other member completes at
			/// once or does nothing.
			/// </summary>
			public readonly List<string> Comments = new List<string>();
			public string WorkspaceFolderPath => Path.GetTempPath();
			public event EventHandler<PackageCreationStatus> PackageCreationStatusUpdate { add { } remove { } }
			public event EventHandler<PackageCreationProgress> PackageCreationProgressUpdate { add { } remove { } }
			/// <summary>
			/// Packing finishes at once in the Completed state, so the publish flow goes straight
			/// on to the upload step.
			/// </summary>
			public Task<PackageCreationStatus> PackageTemplatesAsync(IEnumerable<string> templateFileNames) =>
				Task.FromResult(new PackageCreationStatus { CurrentState = PackageCreationState.Completed });
			public Task CancelTemplatePackagingAsync(string jobId) => Task.CompletedTask;
			public Task<string> UploadPackagesAsync(IEnumerable<string> packageFilePaths, UploadDestination destination, IProgress<UploadProgressReport> progress, CancellationToken cancellationToken) => Task.FromResult(string.Empty);
			public Task<string> UploadPackagesToAdvanceAsync(IEnumerable<string> packageFilePaths, UploadDestination destination, IProgress<UploadProgressReport> progress, IAdvanceAuthorization advanceAuthorization, string comment, CancellationToken cancellationToken)
			{
				Comments.Add(comment);
				return Task.FromResult(string.Empty);
			}
		}

		/// <summary>Answers the comment prompt ("PublishCommentView") as the user does: a comment and OK, or Cancel.</summary>
		private sealed class CommentPrompt : Prism.Services.Dialogs.IDialogService, IAdvanceAuthorization
		{
			private readonly string _comment;
			public CommentPrompt(string comment) => _comment = comment;
			/// <summary>
			/// The class also serves as IAdvanceAuthorization, with a fixed token and an
			/// authorization dialog that does nothing.
			/// </summary>
			public string LastToken => "token";
			public void ShowAuthorizationDialog() { }
			/// <summary>
			/// Only the modal ShowDialog is answered; a call to the non-modal Show throws and fails
			/// the test.
			/// </summary>
			public void Show(string name, Prism.Services.Dialogs.IDialogParameters parameters, Action<Prism.Services.Dialogs.IDialogResult> callback) => throw new NotSupportedException();
			public void Show(string name, Prism.Services.Dialogs.IDialogParameters parameters, Action<Prism.Services.Dialogs.IDialogResult> callback, string windowName) => throw new NotSupportedException();
			public void ShowDialog(string name, Prism.Services.Dialogs.IDialogParameters parameters, Action<Prism.Services.Dialogs.IDialogResult> callback, string windowName) => ShowDialog(name, parameters, callback);
			public void ShowDialog(string name, Prism.Services.Dialogs.IDialogParameters parameters, Action<Prism.Services.Dialogs.IDialogResult> callback)
			{
				// Runs the real PublishCommentViewModel with the parameters it was given, enters
				// the comment, then runs OK, or Cancel when the comment is null.
				var prompt = new PublishCommentViewModel();
				prompt.OnDialogOpened(parameters);
				prompt.Comment = _comment;
				(_comment == null ? prompt.CancelCommand : prompt.OkCommand).Execute();
				// The callback gets a new DialogResult whichever command ran.
				callback(new Prism.Services.Dialogs.DialogResult());
			}
		}

		[Fact]
		public void Publish_ToAnAdvanceHub_UploadsWithTheComment_AndNothingOnceThePromptIsCancelled()
		{
			// Two passes: a comment that is confirmed, then null for a cancelled prompt.
			foreach (var comment in new[] { "First release", null })
			{
				var packager = new Packager();
				var prompt = new CommentPrompt(comment);
				var destination = new UploadDestination { Name = "Hub", HubProductType = TemplateHubType.EvmeDexAdvance };
				var publish = new PublishTemplatesViewModel(prompt);

				// No await follows opening the dialog with its context, because every task the
				// packager returns is already complete when the assertion runs.
				publish.OnDialogOpened(new Prism.Services.Dialogs.DialogParameters { { "Context", new PublishTemplatesRequestContext("Upload", new[] { "Lease.docx" }, packager, destination, prompt) } });

				// One comment is uploaded when the prompt is confirmed, and nothing at all when it
				// is cancelled.
				Assert.Equal(comment == null ? new string[0] : new[] { comment }, packager.Comments);
			}
		}
	}
}
